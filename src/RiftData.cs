/*
 * Database entry describing a rift type, loaded from JSON: spawn rules, lifetime, chaining to
 * follow-up rifts, placeable requirements and two loot sources. Most optional keys fall back to
 * constructor defaults, so the listed spawn flags default to true and the string fields to empty
 * rather than null. Flat loot tables are resolved only on the first getLoot call, which builds a
 * purchase table and spends a random buying power on it. The nested loot list is read by the rift
 * itself when it is won.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LitJson;
using UnityEngine;

[Factory("Tangibles", "rift")]
public class RiftData : TangibleData
{
	/// <summary>
	/// Shared by all rift types for buying-power rolls.
	/// </summary>
	private static System.Random random = new System.Random();
	public Biome spawnBiome;		//filters differ from filters in rift manager
	public int spawnCost;			//used to determine if we can spawn this rift or not
	public int spawnSize;			//range that a rift spawns at
	public bool spawnOverworld;
	public bool spawnTop;
	public bool spawnBottom;
	public bool spawnCave;
	public bool spawnSky;
	public bool spawnDay;
	public bool spawnNight;
	public float maxLifetime;		//max amount of time this rift may grow, seconds
	public string chainSuccess;
	public string chainFailure;

	public string npcGUID;
	public string globalSchematic;

	public PlaceableRequirement[] placeableRequirements;

	private string[] lootTablesGUIDs;			//not interested in having ranges for this yet
	private LootTableData[] lootTables;
	public Vector2 lootBuyingPower;				//random range for buying power
	public int lootMaxBuys;						//max entries
	private PurchaseTable<string> lootStore;	//constructed at runtime

	public NestedLootTable[] nestedLootList;

	public RiftData(JsonData json) : base(json)
	{
        if (json.Contains("placeableRequirements") && json["placeableRequirements"].IsArray)
        {
            placeableRequirements = new PlaceableRequirement[json["placeableRequirements"].Count];
            for (int i = 0; i < placeableRequirements.Length; i++)
            {
                JsonData requirement = json["placeableRequirements"][i];
                placeableRequirements[i].placeableGUID = (string)requirement["placeable"];
                placeableRequirements[i].min = (int)requirement["min"];
                placeableRequirements[i].max = (int)requirement["max"];
            }
        }
        else
        {
            // Left as an empty array when the key is missing, so callers can iterate without a
            // null check.
            placeableRequirements = new PlaceableRequirement[0];
        }

		getEnum(json, "biome", out spawnBiome);
		getInt(json, "spawnCost", out spawnCost);

		if (!getBoolean(json, "spawnOverworld", out spawnOverworld))
		{
			spawnOverworld = true;
		}

		// Defaults: lifetime 360 seconds, spawn size 40, 20 purchases.
		if(!getFloat(json, "maxLifetime", out maxLifetime))
		{
			maxLifetime = 360;
		}

		if(!getInt(json, "spawnSize", out spawnSize))
		{
			spawnSize = 40;
		}

		if(!getBoolean(json, "spawnTop", out spawnTop))
		{
			spawnTop = true;
		}

		if (!getBoolean(json, "spawnBottom", out spawnBottom))
		{
			spawnBottom = true;
		}
		
		if (!getBoolean(json, "spawnCave", out spawnCave))
		{
			spawnCave = true;
		}

		if (!getBoolean(json, "spawnSky", out spawnSky))
		{
			spawnSky = true;
		}

		if (!getBoolean(json, "spawnDay", out spawnDay))
		{
			spawnDay = true;
		}

		if (!getBoolean(json, "spawnNight", out spawnNight))
		{
			spawnNight = true;
		}

		// Empty chain GUIDs mean no follow-up rift is created.
		if(!getString(json, "chainSuccess", out chainSuccess))
		{
			chainSuccess = string.Empty;
		}

		if (!getString(json, "chainFailure", out chainFailure))
		{
			chainFailure = string.Empty;
		}

		if (!getString(json, "npc", out npcGUID))
		{
			npcGUID = string.Empty;
		}

		if (!getString(json, "globalSchematic", out globalSchematic))
		{

			globalSchematic = string.Empty;
		}

		if (!getInt(json, "purchaseCount", out lootMaxBuys))
		{
			lootMaxBuys = 20;
		}

		// x and y are the lower and upper bounds for the buying-power roll in getLoot.
		getVector2(json, "purchaseRange", out lootBuyingPower);

		// Without this key, lootTablesGUIDs stays null and getLoot returns an empty list.
		if (json.Contains("lootTables") && json["lootTables"].IsArray)
		{
			lootTablesGUIDs = new string[json["lootTables"].Count];
			for (int i = 0; i < lootTablesGUIDs.Length; ++i)
			{
				lootTablesGUIDs[i] = (string)json["lootTables"][i];
			}
		}

		/*
		 * nested loot setup here
		 */
		if (json.Contains("nestedLootLists") && json["nestedLootLists"].IsArray)
		{
			// Without this key, nestedLootList stays null, which Rift.Removing checks before
			// rewarding.
			nestedLootList = new NestedLootTable[json["nestedLootLists"].Count];

			for(int j = 0; j < nestedLootList.Length; ++j)
			{
				JsonData lootListJson = json["nestedLootLists"][j];
				nestedLootList[j].tableGUID = (string)lootListJson["guid"];
				// A missing quantity means one draw from that table.
				if(lootListJson.Contains("quantity"))
				{
					nestedLootList[j].quantity = (int)lootListJson["quantity"];
				}
				else
				{
					nestedLootList[j].quantity = 1;
				}
			}
		}

	}

	/// <summary>
	/// Sums the entry counts of all tables to size the purchase table, then lets each table add its
	/// entries. It expects every GUID to resolve in the database.
	/// </summary>
	private void SetupStore()
	{
		int tableCounts = 0;

		lootTables = new LootTableData[lootTablesGUIDs.Length];
		for (int i = 0; i < lootTables.Length; ++i)
		{
			lootTables[i] = EGame.i.getDatabase().getTangible<LootTableData>(lootTablesGUIDs[i]);
			tableCounts += lootTables[i].GetCount();
		}

		lootStore = new PurchaseTable<string>(tableCounts);

		for (int i = 0; i < lootTables.Length; ++i)
		{
			lootTables[i].AddLoot(ref lootStore);
		}
	}

	public List<Item> getLoot()
	{
		if (lootTablesGUIDs == null)
		{
			return new List<Item>();
		}

		// The store is built once and reused by later calls.
		if (lootStore == null)
		{
			SetupStore();
		}

		// Random.Next excludes its upper bound, so a range of (10, 20) yields 10 to 19.
		int bp = random.Next((int)lootBuyingPower.x, (int)lootBuyingPower.y);
		List<string> purchases = lootStore.Buy(bp, lootMaxBuys, true);
		List<Item> items = new List<Item>();

		foreach (string purchase in purchases)
		{
			Item existingItem = null;
			// Purchases of the same GUID are merged into an item still below its maxStack. With
			// maxStack 2, three identical purchases give items with 2 and 1 charges.
			foreach (Item i in items)
			{
				if (i.TangibleGUID == purchase)
				{
					if (i.Charges < i.getTangibleData().maxStack)
					{
						existingItem = i;
						break;
					}
				}
			}
			if (existingItem == null)
			{
				Item item = new Item { TangibleGUID = purchase, Charges = 1 };
				items.Add(item);
			}
			else
			{
				existingItem.Charges++;
			}
		}
		return items;
	}
}
