/*
 * Crafts a randomized tool item from a schematic's rank and its chassis record. A random budget
 * between a third of rank*100 and rank*100 is split across the chassis attributes by random
 * weights and turned into per-attribute ranks. The attribute tagged ChassisField.cost then sets a
 * second budget, which buys components from a weighted table until it runs out or nothing can be
 * picked. Every result goes into item.customData, ending with a component count, a seed and a
 * quality ratio that shows where the budget fell within its random range.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[SingletonSet("ItemDefines","RandomTool")]
public class ExperimentalToolDefine : ItemDefine
{
	/// <summary>
	/// Static, so every craft by any instance draws from one shared sequence.
	/// </summary>
	static System.Random craftRandom = new System.Random();
	System.Random spriteRandom;
	public override Item craftItem(int count, SchematicData data, Sack resources)
	{
		Debug.LogError("I am an ExperimentalToolDefine and I should not be used, ever");
		
		Item item = base.craftItem(count, data, resources);
		
		int rank = 0;
	
		int totalCost = data.rank*100;
		int minCost = totalCost/3;//lowest the item can cost to craft
		// Example: rank 3 gives totalCost 300 and minCost 100, and maxCost is drawn from 100 to
		// 299 because Random.Next excludes its upper bound.
		int maxCost = craftRandom.Next(minCost, totalCost);
	
		// With puppetError set, each attribute's truncated share of a budget of 1 is 0 points, so
		// every attribute keeps its base value.
		if(EGame.i.puppetError == true)
			maxCost = 1;
	
		string chassisGUID = data.chassis.Get();
		ChassisData chassisData = EGame.i.getDatabase().getTangible<ChassisData>(chassisGUID);
		// An unknown chassis aborts the craft with null rather than a partly filled item.
		if(chassisData == null)
		{
			Debug.LogError("ERROR: invalid chassis: "+chassisGUID);
			return null;
		}
		
		//Create Attributes.
		List<string> attributeNames = new List<string>();
		List<float> attributeCosts = new List<float>();
		List<float> attributeBaseValue = new List<float>();
		List<float> attributeValuePerRank = new List<float>();
		
		// Each chassis field's cost marks how it is handled: -1 skips it, -2 writes its base value
		// straight to the item, and any other value makes it a budgeted attribute; the four lists
		// below stay index-aligned.
		for(int i=0;i<chassisData.costs.Length;i++)
		{
			if (chassisData.costs[i]==-1f) {
				continue;
			} else if (chassisData.costs[i] == -2f) {
				// -2 here, so it should be added now and not processed by the cost system
				item.customData.add(ChassisField.tags[i],chassisData.baseValue[i]);
			} else{
				attributeNames.Add(ChassisField.tags[i]);
				attributeCosts.Add(chassisData.costs[i]);
				attributeBaseValue.Add(chassisData.baseValue[i]);
				attributeValuePerRank.Add(chassisData.valuePerRank[i]);
			}
		}
		
		float totalRatio = 0;
		float[] attributeRelativeRatio = new float[attributeNames.Count];
		for(int i=0;i<attributeRelativeRatio.Length;i++)
		{
			// Each attribute gets a random weight from 1 to 999, later divided by the sum of all
			// weights.
			attributeRelativeRatio[i] = craftRandom.Next(1,1000);
			totalRatio+=attributeRelativeRatio[i];
		}
		// Craft Stats from Cost
		// Cost is by how powerful the tool is, not how hard it is to get.
		for(int i=0;i<attributeRelativeRatio.Length;i++)
		{
			//find out how many points this attribute gets.
			float attributeRatio = attributeRelativeRatio[i]/totalRatio;
			// Points are this attribute's share of maxCost truncated to an integer, and ranks are
			// points over cost rounded to the nearest integer. Example: maxCost 200, share 0.25
			// and cost 15 give 50 points and rank 3. The array is reused to hold the final value,
			// base + ranks*valuePerRank.
			float attributePoints = (int)((maxCost*attributeRatio));
			int attributeRanks = Mathf.RoundToInt((attributePoints/attributeCosts[i]));
			attributeRelativeRatio[i]=(attributeBaseValue[i] + attributeRanks*attributeValuePerRank[i]);
		}
		float actualRate = 0;
		float actualPowerRate = 0;
		// Writes every attribute to customData and picks out the rate and power values by tag.
		for(int i=0;i<attributeNames.Count;i++)
		{
			item.customData.add(attributeNames[i],attributeRelativeRatio[i]);
			if (attributeNames[i] == ChassisField.rate) {
				actualRate = attributeRelativeRatio[i];
			} else if (attributeNames[i] == ChassisField.pwr) {
				actualPowerRate = attributeRelativeRatio[i];
			}
		}
		
		if (actualPowerRate > actualRate-1) {
			actualPowerRate = actualRate-1;
		}
		
		float cost = 0;
		// This crafted cost attribute becomes the budget spent on components below.
		item.customData.get(ChassisField.cost, out cost);
		
		
		//Components
		
		int added = Int32.MaxValue;
		int maxAdded = 0;
		
		// Components whose baseline purchase (cost times baseLineRank) fits the budget start at
		// weight 100, others at 0. The same pass leaves added at the cheapest per-rank cost, and
		// the loop stops once the budget drops below it.
		WeightedTable<ChassisComponentData> componentTable = new WeightedTable<ChassisComponentData>(chassisData.components.Length);
		for(int j=0;j<chassisData.components.Length;j++)
		{
			if (chassisData.components[j].cost*chassisData.components[j].baseLineRank <= cost) {
				componentTable.AddEntry(chassisData.components[j],100);
			} else {
				componentTable.AddEntry(chassisData.components[j],0);
			}
			
			if (chassisData.components[j].cost < added) {
				added = chassisData.components[j].cost;
			}
		}
		
		int currentID = 0;
		// Auto components take the first slots without reducing cost, so bought components are
		// numbered after them.
		if (chassisData.autoComponents != null) {
			foreach (ChassisComponentData auto in chassisData.autoComponents) {
				item.customData.add(currentID+ChassisField.componentB,auto.behaviour);
				item.customData.add(currentID+ChassisField.componentR,auto.baseLineRank);
				currentID++;
				maxAdded++;
			}
		}
		
		List<ChassisComponentData> alreadyAdded = new List<ChassisComponentData>();
		
		while (cost > 0) {
			// Once maxUniqueComponents slots are filled (0 means no limit), only components
			// already bought keep weight, so further spending goes into upgrading them.
			if (currentID >= chassisData.maxUniqueComponents && chassisData.maxUniqueComponents != 0) {
				//zero out all incomplete components
				foreach (ChassisComponentData comp in componentTable.values) {
					if (!alreadyAdded.Contains(comp)) {
						componentTable.SetEntryWeight(comp,0);
					}
				}
			}
			
			if (cost < added) {
				break;
			}
		
			// Get is only called while at least one entry still has weight.
			bool anyWeight = false;
			foreach (ChassisComponentData entry in componentTable.values) {
				if (componentTable.GetEntryWeight(entry) > 0) {
					anyWeight = true;
					break;
				}
			}
			if (!anyWeight) {
				break;
			}
		
			ChassisComponentData component = componentTable.Get();
			
			if (component.cost > cost) {
				componentTable.SetEntryWeight(component,0);
				continue;
			}
			
			
			
			int existingIndex = -1;
			// Looks for a slot already holding this behaviour by reading the componentB keys
			// written so far.
			for(int j=0;j<currentID;j++)
			{
				string behaviourTag = string.Empty;
				if (item.customData.get(j+ChassisField.componentB, out behaviourTag) && behaviourTag == component.behaviour) {
					existingIndex = j;
					break;
				}
			}
			
			rank = 0;
			
			if (existingIndex == -1) {
				// A new component costs its whole baseline up front. With baseLineRank 0 that
				// costs nothing, yet it is still recorded at rank 1.
				int add = component.cost*component.baseLineRank;
				if (add > cost) {
					componentTable.SetEntryWeight(component,0);
					continue;
				}
				
				cost -= add;
				if (component.baseLineRank != 0) {
					rank = component.baseLineRank;
				} else {
					rank = 1;
				}
								
				item.customData.add(currentID+ChassisField.componentB, component.behaviour);
				item.customData.add(currentID+ChassisField.componentR, rank);
				maxAdded++;
				alreadyAdded.Add(component);
				// Behaviours on the chosen component's blacklist get weight 0, so they cannot be
				// picked later.
				ToolComponent los = EGame.i.getToolComponentFactory()[component.behaviour];
				if (los != null) {
					string[] blackBehaviour = los.BlackList;
					for (int i=0;i<blackBehaviour.Length;i++) {
						for (int j=0;j<componentTable.values.Length;j++) {
							if (componentTable.values[j].behaviour == blackBehaviour[i]) {
									componentTable.SetEntryWeight(componentTable.values[j],0);
							}
						}
					}
				}
				
				currentID++;
				
			} else {
				// A component that is already installed rises one rank for a single unit of its
				// cost.
				cost -= component.cost;
				item.customData.get(existingIndex+ChassisField.componentR,out rank);
				item.customData.set(existingIndex+ChassisField.componentR,rank+1);
			}
		
			// Drops a component that can no longer be afforded or has reached a nonzero maxRank. A
			// newly added one instead has its weight multiplied by 30, which favours upgrading
			// what is already installed.
			if (component.cost > cost || (rank == component.maxRank && component.maxRank != 0)) {
				componentTable.SetEntryWeight(component,0);
			} else if (existingIndex == -1) {
				componentTable.SetEntryWeight(component,componentTable.GetEntryWeight(component)*30);
			}
		}
	
		item.customData.add(ChassisField.compCount, currentID);
		rank = 0;
		
		for(int i=0;i<currentID;i++)
		{
			string behaviourTag = string.Empty;
			if (item.customData.get(i+ChassisField.componentB, out behaviourTag)) {
				item.customData.get(i+ChassisField.componentR,out rank);
			}
		}
	
		item.serialID = ItemDefine.Get64BitRandom();
		item.color = ((Color32)new Color(craftRandom.Range(0f,1f),craftRandom.Range(6f,9f),craftRandom.Range(6f,9f)));
		
		if (chassisData.projectileGUIDs != null) {
			// Picks one projectile at random; the exclusive upper bound keeps the index inside the
			// array.
			item.customData.add(ChassisField.projectileGUID,chassisData.projectileGUIDs[craftRandom.Next(0,chassisData.projectileGUIDs.Length)]);
		}
		int p_componentSeed = craftRandom.Next(Int32.MinValue,Int32.MaxValue);
		item.customData.add(ChassisField.componentSeed,p_componentSeed);
	
		
		// Example: totalCost 300, minCost 100 and maxCost 250 give 150/200, so qualityRatio is
		// 0.75 and qualityValue is 150.
		maxCost -= minCost;
		totalCost -= minCost;
		
		float qualityRatio = (float)maxCost/(float)totalCost;
		
		item.customData.add(ChassisField.qualityRatio,qualityRatio);
		item.customData.add(ChassisField.qualityValue,maxCost);
		
		return item;
	}
}
