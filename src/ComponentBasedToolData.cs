using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

//generate random weapons without having to manually figure out attributes
[Factory("Tangibles", "componentBasedTool")]
public class ComponentBasedToolData : ToolData
{
	public string shellEmitter = string.Empty; // the emitter to use for the shells, "" means no shells
	public string shellEjection = string.Empty;	// when the ammo should be shelled out (string for name of behaviour to call)

	public ComponentBasedToolData(JsonData json) : base(json)
	{
		if(!(TangibleData.getString(rootJson, "shellEmitter", out shellEmitter)))
		{
			shellEmitter = string.Empty;
		}

		if(!(TangibleData.getString(rootJson, "shellEjection", out shellEjection)))
		{
			shellEjection = string.Empty;
		}
	}

	private static System.Random craftRandom = new System.Random();
	/// <summary>
	/// Generates a ComponentBasedTool
	/// </summary>
	public override Item craftItem(int count, SchematicData data, Sack resources)
	{
				//get item
		Item item = base.craftItem(count, data, resources);

		int numComponents = 0;
		// The crafting budget scales with schematic rank. Rank 3 gives usedRank 300 and a floor of
		// 100. variableCost is then drawn from 100 to 299, since Next excludes its upper bound.
		int usedRank = data.rank * 100;
		int requiredCostForBase = usedRank / 3;
		int variableCost = craftRandom.Next(requiredCostForBase, usedRank);

		if(EGame.i.puppetError)
		{
			variableCost = 1;
		}

		//get chassis, check
		string chassiGUID = data.chassis.Get();
		ChassisData chassi = EGame.i.getDatabase().getTangible<ChassisData>(chassiGUID);
		// A schematic whose chassis is not in the database produces no item, and the caller gets
		// null.
		if(chassi == null)
		{
			Debug.LogError("null chassi " + chassiGUID);
			return null;
		}


		//make placeholder lists
		List<string> nameList = new List<string>();
		List<float> costPerPointList = new List<float>();
		List<float> baseValuesList = new List<float>();
		List<float> pointValuesList = new List<float>();
			
		//iterate through tags, add base ones but save limited ones for use in pools
		for(int i = 0; i < chassi.costs.Length; i++)
		{
			//do nothing if its not relevant to this chassi
			if(chassi.costs[i] == -1)
			{
				continue;
			}

			//if its a just a boolean then it should be added here, no further processing is needed
			if(chassi.costs[i] == -2)
			{
				item.customData.add(ChassisField.tags[i], chassi.baseValue[i]);
				continue;
			}

			// A cost of -1 skips the field and -2 copies baseValue as-is. Any other cost is a
			// price per point, so the field joins the random split below.
			nameList.Add(ChassisField.tags[i]);
			costPerPointList.Add(chassi.costs[i]);
			baseValuesList.Add(chassi.baseValue[i]);
			pointValuesList.Add(chassi.valuePerRank[i]);
		}
			
		//do setup for loop with thic sheeit
		float sum = 0;

		// Each remaining field gets a random weight from 1 to 999, so sum is never zero when at
		// least one field is present.
		float[] weights = new float[nameList.Count];
		for(int i =0; i < weights.Length; i++)
		{
			weights[i] = craftRandom.Next(1, 1000);
			sum += weights[i];
		}
			
		// The weights array is reused to hold final field values. For example, variableCost 200
		// with fraction 0.25 gives 50 points. At 10 per point that is rank 5, so base 2 with 0.5
		// per rank yields 4.5.
		for(int i = 0; i < weights.Length; i++)
		{
			float fraction = weights[i] / sum;
			float totalPointsForThisField = (int)(variableCost * fraction);

			float rankToUse = Mathf.RoundToInt(totalPointsForThisField / costPerPointList[i]);

			weights[i] = baseValuesList[i] + rankToUse * pointValuesList[i];
		}

		float valueOfClip = 0;
		float valueOfMag = 0;
		for(int i = 0; i < nameList.Count; i++)
		{
			item.customData.add(nameList[i], weights[i]);

			if(nameList[i] == "DamageTypePierce")
			{
				valueOfClip = weights[i];
			}

			if(nameList[i] == "DamageTypeBuff")
			{
				valueOfMag = weights[i];
			}
		}

		if(valueOfMag > valueOfClip - 1)
		{
			valueOfMag = valueOfClip - 1;
		}

		float value = 0;
		// value is the item's cost field and serves as the budget that component picks spend down.
		item.customData.get<float>(ChassisField.cost, out value);

		int maxRank = int.MaxValue;
		int ranksUsed = 0;
		WeightedTable<ChassisComponentData> table = new WeightedTable<ChassisComponentData>(chassi.components.Length);
			
		for(int i = 0; i < chassi.components.Length; i++)
		{
			// Every component is entered, but those whose baseline rank is unaffordable start at
			// weight 0.
			if((chassi.components[i].cost * chassi.components[i].baseLineRank) <= value)
			{
				table.AddEntry(chassi.components[i], 100);
			}
			else
			{
				table.AddEntry(chassi.components[i], 0);
			}

			// maxRank ends up as the lowest per-rank cost among components. The loop below stops
			// once value falls under it.
			if(chassi.components[i].cost < maxRank)
			{
				maxRank = chassi.components[i].cost;
			}
		}

		//add automatic components first, to make things easier
		int outIndex = 0;
		// Automatic components take indices from 0 onward at their baseline rank and do not spend
		// the budget.
		if(chassi.autoComponents != null)
		{
			foreach(ChassisComponentData comp in chassi.autoComponents)
			{
				item.customData.add(outIndex + "_behave", comp.behaviour);
				item.customData.add(outIndex + "_rank", comp.baseLineRank);
				outIndex++;
				numComponents++;
			}
		}

		//get list of everything stackable and ammoClass in a chassi and save it
		List<ChassisComponentData> stackable = new List<ChassisComponentData>();

		while(value > 0)
		{
			// Once maxUniqueComponents is reached (0 means no limit), only components already
			// picked keep their weight. From then on, spending can only raise ranks.
			if(numComponents >= chassi.maxUniqueComponents && chassi.maxUniqueComponents != 0)
			{
				//set all weights to 0 except for what we've used
				foreach(ChassisComponentData data1 in table.values)
				{
					if(!(stackable.Contains(data1)))
					{	
						table.SetEntryWeight(data1, 0);
					}
				}					
			}

			if(value < maxRank)
			{
				break;
			}
				
			float totalWeight = 0;
			foreach(ChassisComponentData entry in table.values)
			{
				totalWeight += table.GetEntryWeight(entry);
			}
			// Stop when every weight is zero, so table.Get is never called with nothing left to
			// pick.
			if(totalWeight <= 0)
			{
				break;
			}

			ChassisComponentData thisPick = table.Get();

			// A component whose single rank is unaffordable is dropped from further draws rather
			// than ending the loop.
			if(thisPick.cost > value)
			{
				table.SetEntryWeight(thisPick, 0);
				continue;
			}

			// The search covers automatic components too, so drawing one of their behaviours
			// raises its rank instead of adding a duplicate.
			int componentIndex = -1;
			//check to see if chassi already has this component, increase rank if so
			for(int i = 0; i < numComponents; i++)
			{
				string pickedBehaviour = string.Empty;
				if(item.customData.get<string>(i + "_behave", out pickedBehaviour))
				{
					if(pickedBehaviour == thisPick.behaviour)
					{
						componentIndex = i;
						break;
					}
				}
			}

			ranksUsed = 0;
			if(componentIndex == -1)
			{
				//create a new entry
				int cost = thisPick.cost * thisPick.baseLineRank;
				// A new component costs its per-rank cost times its baseline rank. A baseline of 0
				// is free but is still recorded as rank 1.
				if(cost > value)
				{
					table.SetEntryWeight(thisPick, 0);
					continue;
				}
				//change rank
				value -= cost;

				if(thisPick.baseLineRank != 0)
				{
					ranksUsed = thisPick.baseLineRank;
				}
				else
				{
					ranksUsed = 1;
				}

				//add this later if we are here
				item.customData.add(numComponents + "_behave", thisPick.behaviour);
				item.customData.add(numComponents + "_rank", ranksUsed);
				numComponents++;

				//add to the list of no-repeat
				stackable.Add(thisPick);


				//deal with blackList
				ToolComponent comp = EGame.i.getToolComponentFactory()[thisPick.behaviour];
				// Behaviours on the new component's blacklist get weight 0, so they cannot join
				// this item afterwards.
				if(comp != null)
				{
					string[] tempList = comp.BlackList;
					for(int i = 0; i < tempList.Length; i++)
					{
						for(int j = 0; j < table.values.Length; j++)
						{
							if(table.values[j].behaviour == tempList[i])
							{
								table.SetEntryWeight(table.values[j], 0);
							}
						}
					}
				}
				outIndex++;
			}
			else
			{
				//just up the rank
				value -= thisPick.cost;

				//get rank from customData
				item.customData.get<int>(componentIndex + "_rank", out ranksUsed);
				// Each extra rank costs exactly one per-rank cost.
				ranksUsed++;

				//set rank in customData
				item.customData.set(componentIndex + "_rank", ranksUsed);
			}

			//see if this component has gone beyond any limits
			if((thisPick.cost > value) || (ranksUsed == thisPick.maxRank && thisPick.maxRank != 0))
			{
				// A pick is retired when its next rank is unaffordable or it has reached its
				// maxRank (0 means uncapped). Otherwise a newly added component has its weight
				// multiplied by 30, e.g. 100 becomes 3000, which favours rank-ups over new
				// components.
				table.SetEntryWeight(thisPick, 0);
			}
			else if(componentIndex == -1)
			{
				//see if we should add a multiple costs of this pick
				//if we are still alive, up the pick's likelihood of use in other weapons of type less
				//must use -1 because componentIndex can be less than one otherwise
				table.SetEntryWeight(thisPick, table.GetEntryWeight(thisPick) * 30);
			}
			
		}

		// numComponents counts automatic and picked components together; the tooltip reads indices
		// 0 to numComponents - 1.
		item.customData.add("numComponents", numComponents);
		//get data into a form readable in inspector - speeds up things substantially
		ranksUsed = 0;
		for(int i = 0; i < numComponents; i ++)
		{
			string name = string.Empty;
			if(item.customData.get<string>(i + "_behave", out name))
			{
				item.customData.get<int>(i + "_rank", out ranksUsed);
			}
		}

		//set a serial ID
		item.serialID = gc.system.Get64BitRandom();

		//set a random hue for this item
		item.color = new Color(craftRandom.Range(0f, 1f), craftRandom.Range(6f, 9f), craftRandom.Range(6f, 9f));

		//set a projectile
		if(chassi.projectileGUIDs != null)
		{
			item.customData.add(ChassisField.projectileGUID, chassi.projectileGUIDs[craftRandom.Next(0, chassi.projectileGUIDs.Length)]);
		}

		//set a seed for how this item will be displayed
		int seed = craftRandom.Next(int.MinValue, int.MaxValue);
		item.customData.add("iconSeed", seed);

		//ouch my head, need to blow smoke from ears now
		variableCost -= requiredCostForBase;
		usedRank -= requiredCostForBase;
		float itemRank = (float)variableCost / (float)usedRank;
		item.customData.add("itemRank", itemRank);
		item.customData.add("skillFromBaseItem", variableCost);

		return item;
	}

	protected override ItemIconInfo _GetItemIconInfo(Item item)
	{
		ToolData td = (ToolData)item.getTangibleData();

		//if item has an icon specified or it has no part set, use default
		if(td != null)
		{
			// A set icon or an empty partGroup means the item uses the default icon path.
			if(td.icon != string.Empty || td.partGroup == string.Empty)
			{
				return base._GetItemIconInfo(item);
			}

			ToolGroupData groupData = EGame.i.getDatabase().getTangible<ToolGroupData>(td.partGroup);
			string icon = "Images/Parts/" + groupData.tag;

			int seed = 0;
			item.customData.get<int>("iconSeed", out seed);
			// Seeding with iconSeed makes the layers repeatable per item. The Next calls must stay
			// in this order: each advances the sequence, and reordering them would change every
			// existing item's icon.
			System.Random iconGenerator = new System.Random(seed);
			string[] finalIcon = new string[7]; 
			
			finalIcon[0] = icon + "_frame" + iconGenerator.Next(1, groupData.frames);
			finalIcon[1] = icon + "_sets_set" + iconGenerator.Next(1, groupData.sets) + "_outline";
			finalIcon[2] = icon + "_sets_set" + iconGenerator.Next(1, groupData.sets) + "_polish";
			finalIcon[3] = icon + "_sets_set" + iconGenerator.Next(1, groupData.sets) + "_shadow";
			finalIcon[4] = icon + "_sets_set" + iconGenerator.Next(1, groupData.sets) + "_darkest";
			finalIcon[5] = icon + "_sets_set" + iconGenerator.Next(1, groupData.sets) + "_dark";
			finalIcon[6] = icon + "_sets_set" + iconGenerator.Next(1, groupData.sets) + "_color";

			return new ItemIconInfo()
			{
				name = item.Name,
				icons = finalIcon,
				width = 32,
				height = 16,
				top = 8,
				hue = item.color.r/255f,
				sat = item.color.g/255f,
				val = item.color.b/255f
			};
		}

		return base._GetItemIconInfo(item);
	}

	protected override ElementLayout _GetToolTip(Item item, bool addIcon)
	{
		ElementLayout layout = base._GetToolTip(item, addIcon);

		// Stats are listed only for items whose customData holds the first chassis tag.
		if(item.customData._data.ContainsKey(ChassisField.tags[0]))
		{
			layout.AddParagraph("Ammo type: " + (item.getTangibleData() as ToolData).ammoType, "ItemText");
		
			//get all relevant stats, make string
			//getting all stats here instead of in a saperate adjustment method threatens mod compatibility
				//but will increase performance

			//check for number of shots allowed per round, adjust description accoring to this
			//iterate through buffs that are relevant to displayed stats
			for(int i = 0; i < ChassisField.tags.Length; i++)
			{
				string tag = ChassisField.tags[i];

				float baseValue = 0;

				//there seem to be some issues with this later one, check for a stack overload or something like this
				if(item.customData.get<float>(tag, out baseValue))
				{
					switch(tag)
					{
						// Shown as base minus buff, then the sum: pierce 10 with buff 3 reads "7
						// (+13)".
						case "DamageTypePierce":
							float buffValue = 0;
							item.customData.get<float>("DamageTypeBuff", out buffValue);
							if(baseValue != 0 || buffValue != 0)
							{
								layout.AddParagraph((baseValue - buffValue) + " (+" + (buffValue + baseValue) + ") " + ChassisField.names[i], "Damage");
							}
							continue;
						case "range":
						case "width":
						case "accuracy":
						case "tracerRate":
							layout.AddParagraph(baseValue + " " + ChassisField.names[i], "StatText");
							continue;
						case "projectileCount":
							layout.AddParagraph(Mathf.FloorToInt(baseValue) + " " + ChassisField.names[i], "StatText");
							continue;
					}
				}
			}

			// Entries with a missing behaviour, a missing rank or an unknown component are
			// skipped, so a gap does not end the list.
			int numComponents = 0;
			item.customData.get<int>("numComponents", out numComponents);
			for(int i = 0; i < numComponents; i++)
			{
				//if any of these data points don't exist move along
				string behaviour = null;
				int rank = 0;

				if(!(item.customData.get<string>(i + "_behave", out behaviour)))
				{
					continue;
				}

				if(!(item.customData.get<int>(i + "_rank", out rank)))
				{
					continue;
				}

				ToolComponent comp = EGame.i.getToolComponentFactory()[behaviour];
				if(comp == null)
				{
					continue;
				}
				layout.AddLineBreak();
				layout.AddParagraph(comp.GetName(rank) + ", Rank: " + comp.GetDescription(rank), "tooltipModifier");
				

			}
		}

		return layout;
	}
}
