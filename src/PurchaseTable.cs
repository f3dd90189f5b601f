/*
 * Implements a randomized shop. Three parallel lists hold each product's cost, value and duplicate
 * flag, all kept aligned by index. Buy repeatedly picks a random affordable product, subtracts its
 * cost and adds it to the result. It stops when nothing affordable remains or maxBuys is reached.
 * Products are matched by GetHashCode, and the first match wins. A cached lowest cost lets Buy
 * return an empty list early.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PurchaseTable<T>
{
	List<int> costs;
	List<T> products;
	List<Boolean> duplcateables;
	int capacity;
	
	System.Random randomizer = new System.Random();

	/// <summary>
	/// Stays at Int32.MaxValue while the table is empty. Add and SetCost only ever lower it;
	/// RemoveProduct recomputes it from scratch.
	/// </summary>
	int lowestCost = Int32.MaxValue;

	public PurchaseTable(int capacity)
	{
		this.capacity = capacity;
		costs = new List<int>(capacity);
		products = new List<T>(capacity);
		duplcateables = new List<bool>(capacity);
	}

	public ProductData<T> getProductData(int index)
	{
		ProductData<T> data = new ProductData<T>();
		
		data.cost = costs[index];
		data.product = products[index];
		data.duplcatable = duplcateables[index];

		return data;
	}

	public int getCount()
	{
		return products.Count;
	}

	public void Add(int cost, bool duplcateable, T product)
	{
		costs.Add(cost);
		products.Add(product);
		duplcateables.Add(duplcateable);

		if (cost < lowestCost)
		{
			lowestCost = cost;
		}
	}

	public void SetCost(T product, int cost)
	{
		for (int i = 0; i < products.Count; i++)
		{
			if (products[i].GetHashCode() == product.GetHashCode())
			{
				costs[i] = cost;

				if (cost < lowestCost)
				{
					lowestCost = cost;
				}
				break;
			}

		}
	}

	public void SetDuplcateable(T product, bool duplcateable)
	{
		for (int i = 0; i < products.Count; i++)
		{
			if (products[i].GetHashCode() == product.GetHashCode())
			{
				duplcateables[i] = duplcateable;
				break;
			}
		}
	}

	public void RemoveProduct(T product)
	{
		int index = -1;
		for (int i = 0; i < products.Count; i++)
		{
			if (products[i].GetHashCode() == product.GetHashCode())
			{
				index = i;
				break;
			}
		}
		
		if (index == -1)
			return;

		products.RemoveAt(index);
		costs.RemoveAt(index);
		duplcateables.RemoveAt(index);

		// The removed product may have been the cheapest, so the minimum is rebuilt from the
		// remaining costs.
		lowestCost = int.MaxValue;

		for (int i = 0; i < costs.Count; i++)
		{
			if (costs[i] < lowestCost)
			{
				lowestCost = costs[i];
			}
		}
	}


	List<int> getPurchaseable(int buyingPower, HashSet<int> excludedIndexes)
	{
		List<int> purchaseableIndexes = new List<int>(capacity);

		for (int i = 0; i < products.Count; i++)
		{
			if (excludedIndexes.Contains(i))
				continue;

			// Affordability is strict: with buying power 10, a product costing 10 is not
			// affordable.
			if (costs[i] < buyingPower)
			{
				purchaseableIndexes.Add(i);
			}
		}

		return purchaseableIndexes;
	}

	public List<T> Buy(int buyingPower, int maxBuys, bool allowDuplcates)
	{
		List<T> productsBought = new List<T>(maxBuys);
		HashSet<int> allreadyBoughtIndexes = new HashSet<int>();

		if (buyingPower < lowestCost)
		{
			return productsBought;
		}

		int leftOverBuyingPower = buyingPower;

		while (true)
		{
			List<int> purchaseableProducts = getPurchaseable(leftOverBuyingPower, allreadyBoughtIndexes);

			if (purchaseableProducts.Count == 0)
				break;

			// The pick is uniform among affordable, non-excluded indexes; cost does not weight the
			// choice.
			int index = purchaseableProducts[randomizer.Next(0, purchaseableProducts.Count)];

			int productBoughtCost = costs[index];
			T productBought = products[index];
			bool productBoughtDupes = duplcateables[index];

			//Prep next cycle
			if (!(allowDuplcates && productBoughtDupes))
			{
				allreadyBoughtIndexes.Add(index);
			}

			leftOverBuyingPower -= productBoughtCost;
			productsBought.Add(productBought);

			if (productsBought.Count == maxBuys)
				break;

		}


		return productsBought;


	}
}
