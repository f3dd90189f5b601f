/*
 * Fixed-size item container. The constructor creates every slot Item once and subscribes to it, so
 * slots are filled and emptied in place and each slot change is re-raised as changeEvent with its
 * slot index. activeCount limits searches, inserts and removals to the visible slots, while Count,
 * GetItemSlot, Load and Flush span every slot. Insert merges into matching stacks before using an
 * empty slot, and the removal methods drain stacks in slot order.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class Sack
{
	public event OnInventoryChange changeEvent;

	protected Item[] items;
	private int itemCount;

	/// <summary>
	/// Number of slots used by most searches; starts at the full count and SetVisibleSlots may
	/// lower it.
	/// </summary>
	public int activeCount = -1;

	public Sack(int itemCount)
	{
		this.itemCount = itemCount;
		this.activeCount = itemCount;
		this.items = new Item[itemCount];
		for (int i = 0; i < itemCount; i++)
		{
			this.items[i] = new Item();
			this.items[i].changeEvent += this.OnItemChange;
		}
	}

	public Item this[int index]
	{
		get
		{
			return this.items[index];
		}
		set
		{
			// Writes through the existing slot Item's Set rather than replacing the array entry,
			// so the slot keeps its event subscription.
			this.items[index].Set(value, false);
		}
	}

	public virtual InventoryType Type
	{
		get
		{
			return InventoryType.Sack;
		}
	}

	public int Count
	{
		get
		{
			return this.itemCount;
		}
	}

	public bool HasEmptySlot()
	{
		for (int i = 0; i < activeCount; i++)
		{
			if (this.items[i].isEmpty())
			{
				return true;
			}
		}
		return false;
	}

	public void SetVisibleSlots(int visible)
	{
		this.activeCount = visible;
	}

	public int GetItemSlot(Item item)
	{
		for (int i = 0; i < this.itemCount; i++)
		{
			if (this.items[i] == item)
			{
				return i;
			}
		}
		return -1;
	}

	private void OnItemChange(ItemChangeEvent evt, Item beforeCopy, Item after)
	{
		// Changes from Items not found in this sack by reference are dropped.
		int itemSlot = this.GetItemSlot(after);
		if (itemSlot == -1)
		{
			return;
		}
		if (this.changeEvent != null)
		{
			this.changeEvent(this, itemSlot, evt, beforeCopy, after);
		}
	}

	public bool CanReceive(Item item)
	{
		if (item.Charges == 0)
		{
			return false;
		}
		TangibleData tangibleData = item.getTangibleData();
		for (int i = 0; i < activeCount; i++)
		{
			if (this.items[i].isEmpty())
			{
				return true;
			}
			// A partial stack qualifies only if the sum stays under maxStack: with maxStack 10, a
			// slot holding 6 cannot take 4.
			if (this.items[i].Equals(item) && this.items[i].Charges + item.Charges < tangibleData.maxStack)
			{
				return true;
			}
		}
		return false;
	}

	public bool CanReceive(List<Item> checkItems)
	{
		// Each list item that finds a mergeable stack needs no empty slot; the rest must fit in
		// the empty visible slots.
		int slotsNeeded = checkItems.Count;
		for (int i = 0; i < checkItems.Count; i++)
		{
			Item item = checkItems[i];
			TangibleData tangibleData = item.getTangibleData();
			for (int k = 0; k < activeCount; k++)
			{
				if (this.items[k].Equals(item) && this.items[k].Charges + item.Charges < tangibleData.maxStack)
				{
					slotsNeeded--;
					break;
				}
			}
		}
		int emptySlots = 0;
		for (int j = 0; j < activeCount; j++)
		{
			if (this.items[j].isEmpty())
			{
				emptySlots++;
			}
		}
		return slotsNeeded <= emptySlots;
	}

	public bool Insert(Item item, bool doMerge = true, bool doEvent = true)
	{
		if (item.Charges == 0)
		{
			return false;
		}
		if (doMerge)
		{
			TangibleData tangibleData = item.getTangibleData();
			for (int i = 0; i < activeCount; i++)
			{
				if (!this.items[i].isEmpty())
				{
					// Merge pass; a maxStack of 0 disables merging. Stacks are topped up in order,
					// and the passed item loses what was moved. Example, maxStack 20 with slots
					// 15, 18 and empty, inserting 10: slot 0 takes 5, slot 1 takes 2, and the 3
					// left go into the empty slot.
					if (item.Equals(this.items[i]) && tangibleData.maxStack != 0 && this.items[i].Charges < tangibleData.maxStack)
					{
						if (item.Charges + this.items[i].Charges > tangibleData.maxStack)
						{
							int room = tangibleData.maxStack - this.items[i].Charges;
							this.items[i].Charges += room;
							item.Charges -= room;
						}
						else
						{
							this.items[i].Charges += item.Charges;
							item.Charges = 0;
							break;
						}
					}
				}
			}
		}
		if (item.Charges != 0)
		{
			for (int j = 0; j < activeCount; j++)
			{
				if (this.items[j].isEmpty())
				{
					// If no empty slot is found, false is returned even though merged charges have
					// already moved.
					this.items[j].Set(item, !doEvent);
					return true;
				}
			}
		}
		else
		{
			return true;
		}
		return false;
	}

	public int getTotal(string itemGUID)
	{
		int total = 0;
		for (int i = 0; i < activeCount; i++)
		{
			if (!this.items[i].isEmpty())
			{
				if (this.items[i].TangibleGUID == itemGUID)
				{
					total += this.items[i].Charges;
				}
			}
		}
		return total;
	}

	public int getTotal(Item item)
	{
		int total = 0;
		for (int i = 0; i < activeCount; i++)
		{
			if (this.items[i].isEmpty() && !item.isEmpty())
			{
				continue;
			}
			if (this.items[i].isEmpty() && item.isEmpty())
			{
				total++;
			}
			else if (item.Equals(this.items[i]))
			{
				total += this.items[i].Charges;
			}
		}
		return total;
	}

	public virtual bool ReduceCharges(int index)
	{
		return false;
	}

	public bool HasCharges(string tangibleGUID)
	{
		// Looks only for the GUID, not at the charge count.
		for (int i = 0; i < activeCount; i++)
		{
			if (this.items[i].TangibleGUID == tangibleGUID)
			{
				return true;
			}
		}
		return false;
	}

	public bool RemoveCharge(string tangibleGUID, int amount = 1)
	{
		// Drains matching slots in order and empties each one used up. Returns false if the
		// visible slots hold too little, with drained slots left empty. Example, amount 5 over
		// stacks of 3 and 4: the first is emptied and the second keeps 2.
		for (int i = 0; i < activeCount; i++)
		{
			if (this.items[i].TangibleGUID == tangibleGUID)
			{
				if (this.items[i].Charges > amount)
				{
					this.items[i].Charges -= amount;
					amount = 0;
					if (this.items[i].Charges == 0)
					{
						this.items[i].Empty(true);
					}
				}
				else
				{
					amount -= this.items[i].Charges;
					this.items[i].Empty(true);
				}
			}
			if (amount <= 0)
			{
				return true;
			}
		}
		return false;
	}

	public bool RemoveCraftingItems(Item item, int number)
	{
		// Same draining as RemoveCharge, but items match by Equals and the loop stops once number
		// reaches 0.
		for (int i = 0; i < activeCount && number > 0; i++)
		{
			if (this.items[i].Equals(item))
			{
				if (this.items[i].Charges > number)
				{
					this.items[i].Charges -= number;
					return true;
				}
				number -= this.items[i].Charges;
				this.items[i].Empty(true);
			}
		}
		return number <= 0;
	}

	public void Load(BinaryReader reader)
	{
		// Reads every slot, visible or not, as one empty flag followed by item data; an item whose
		// tangible data no longer resolves is emptied.
		for (int i = 0; i < itemCount; i++)
		{
			bool empty = reader.ReadBoolean();
			if (!empty)
			{
				this.items[i].Load(reader);
				if (this.items[i].getTangibleData() == null)
				{
					this.items[i].Empty(true);
				}
			}
			else
			{
				this.items[i].Empty(true);
			}
		}
	}

	public void Flush(BinaryWriter writer)
	{
		for (int i = 0; i < itemCount; i++)
		{
			writer.Write(this.items[i].isEmpty());
			if (!this.items[i].isEmpty())
			{
				this.items[i].Flush(writer);
			}
		}
	}

	public int getTotalResources(string resource)
	{
		int result = 0;
		for (int i = 0; i < activeCount; i++)
		{
			if (items[i] != null && !items[i].isEmpty())
			{
				if (items[i].getTangibleData() == null)
				{
					Debug.LogError("missing tangible has water: " + items[i].TangibleGUID);
				}
				else
				{
					// Joins the types with trailing commas, so Ore and Metal give "Ore,Metal,".
					// The match is by prefix, so in effect the first type decides.
					string typeList = string.Empty;
					string[] resourceTypes = items[i].getTangibleData().resourceTypes;
					if (resourceTypes == null)
					{
						continue;
					}
					for (int j = 0; j < resourceTypes.Length; j++)
					{
						typeList = typeList + resourceTypes[j] + ",";
					}
					if (typeList.StartsWith(resource))
					{
						result += items[i].Charges;
					}
				}
			}
		}
		return result;
	}

	public int getHighestCountOfResource(string resource)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		for (int i = 0; i < activeCount; i++)
		{
			if (items[i] != null && !items[i].isEmpty())
			{
				if (items[i].getTangibleData() == null)
				{
					Debug.LogError("missing tangible has water: " + items[i].TangibleGUID);
				}
				else
				{
					string typeList = string.Empty;
					string[] resourceTypes = items[i].getTangibleData().resourceTypes;
					if (resourceTypes == null)
					{
						continue;
					}
					for (int j = 0; j < resourceTypes.Length; j++)
					{
						typeList = typeList + resourceTypes[j] + ",";
					}
					// Charges are summed per joined type list, and the largest group is returned,
					// or 0 when none match.
					if (typeList.StartsWith(resource))
					{
						if (!dictionary.ContainsKey(typeList))
						{
							dictionary.Add(typeList, items[i].Charges);
						}
						else
						{
							dictionary[typeList] += items[i].Charges;
						}
					}
				}
			}
		}
		int highest = 0;
		foreach (int current in dictionary.Values)
		{
			if (current > highest)
			{
				highest = current;
			}
		}
		return highest;
	}
}
