/*
 * Reads a formation type's settings from JSON: sprite and animation data, per-part counts and
 * heights, growth timing, spawn rules and loot settings. Most fields fall back to defaults when
 * their key is absent. Loot is built lazily. The first getLoot call resolves the loot table GUIDs
 * into a store kept for later calls. Each call then buys items with a random budget taken from the
 * range for the requested index, and stacks duplicate results. Nested loot entries and per-stage
 * modifiers are only parsed here; FormationHost.SpawnLoot reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;

[Factory("Tangibles", "formation")]
public class FormationData : TangibleData
{
    /* GENERAL SPRITE PROPERTIES */
    public string sprite;
    public FormationType formationType;
    public int maxGrowth;

    //PROPERTIES RELATING TO STATIC_PLANT

    /* SAPLING PROPERTIES */
    public int          saplings;
    public int          tops;
    public int          branches;
    public int          logs;
    public int          stumps;

    public int          saplingHeight;
    public int          topHeight;
    public int          logHeight;
    public int          stumpHeight;

    public int          roots;
    public int          middles;
    public int          tips;

    public int          rootHeight;
    public int          middleHeight;
    public int          tipHeight;

    public Dictionary<string, AnimationData> animations;
    public AnimationInfo[] animInfo;
    public Vector2 animFrames;
    public Vector2 spriteOffset;

    public int staticHeight;

    public float timePerGrow;

    public Biome        biome;
    public float        spawnWeight;

    public Vector2 debrisFrames;
    public string debrisSprite;
    public float lootChance;
    public float swayPower = .05f;
    public float swayPowerMod = .02f;

    public bool spawnOutside = true;
    public bool spawnInside = true;
    public bool fragile = false;

    /// <summary>
    /// The loot fields start as empty arrays, so getLoot returns an empty list when the JSON lists
    /// no buy amounts.
    /// </summary>
    private string[] lootTablesGUIDs = new string[0];
    private LootTableData[] lootTables = new LootTableData[0];
    private Vector2[] lootBuyingPower = new Vector2[0];
    private int lootMaxBuys;
    /// <summary>
    /// Static, so every formation type shares one random generator.
    /// </summary>
    private static System.Random random = new System.Random();
    /// <summary>
    /// Built on the first getLoot call by SetupStore and reused afterwards.
    /// </summary>
    private PurchaseTable<string> lootStore;

    public NestedLootTable[] nestedLootList;
    public float[] nestedGrowthModifier;

    public int boneHealth;
    public int grantXP = 1;
    /* CONSTRUCTORS */
    public FormationData(JsonData data)
        : base(data)
    {
        // boneHealth defaults to 100.
        getInt(data, "boneHealth", out boneHealth, 100);

        getEnum(data, "biome", out biome);
        getFloat(data, "spawnWeight", out spawnWeight);
        getBoolean(data, "spawnOutside", out spawnOutside);
        getBoolean(data, "spawnInside", out spawnInside);
        getBoolean(data, "fragile", out fragile);
        getVector2(data, "debrisFrames", out debrisFrames);
        getString(data, "debrisSprite", out debrisSprite);
        getInt(data, "staticHeight", out staticHeight);
        // Part heights default to 2 for sapling, top, log and stump, and to 1 for root, middle and
        // tip. timePerGrow defaults to 120.
        if (!getInt(data, "saplingHeight", out saplingHeight)) { saplingHeight = 2; }
        if (!getInt(data, "topHeight", out topHeight)) { topHeight = 2; }
        if (!getInt(data, "logHeight", out logHeight)) { logHeight = 2; }
        if (!getInt(data, "stumpHeight", out stumpHeight)) { stumpHeight = 2; }
        if (!getInt(data, "rootHeight", out rootHeight)) { rootHeight = 1; }
        if (!getInt(data, "middleHeight", out middleHeight)) { middleHeight = 1; }
        if (!getInt(data, "tipHeight", out tipHeight)) { tipHeight = 1; }
        if (!getFloat(data, "timePerGrow", out timePerGrow)) { timePerGrow = 120; }
        getVector2(data, "spriteOffset", out spriteOffset);
        getFloat(data, "swayPower", out swayPower, .05f);
        getFloat(data, "swayPowerMod", out swayPowerMod, .02f);
        getString(data, "sprite", out sprite);
        // animFrames and animations are read from rootJson, not from data. A missing animFrames
        // becomes (1, 1).
        if (!getVector2(rootJson, "animFrames", out animFrames)) { animFrames = Vector2.one; }
        getAnimations(rootJson, "animations", out animInfo);
        if (animInfo != null)
        {
            // One entry per animation name. Each entry shares animFrames and a path built from
            // sprite, so sprite must already be read. A repeated name makes Dictionary.Add throw.
            animations = new Dictionary<string, AnimationData>(animInfo.Length);
            for (int i = 0; i < animInfo.Length; i++)
            {
                animations.Add(animInfo[i].name, new AnimationData()
                {
                    info = animInfo[i],
                    animFrames = animFrames,
                    path = "Placeables/" + sprite,
                });
            }
        }

        getEnum(data, "formationType", out formationType);
        getInt(data, "saplings", out saplings);
        getInt(data, "tops", out tops);
        getInt(data, "branches", out branches);
        getInt(data, "logs", out logs);
        getInt(data, "stumps", out stumps);
        getInt(data, "roots", out roots);
        getInt(data, "middles", out middles);
        getInt(data, "tips", out tips);
        getInt(data, "maxGrowth", out maxGrowth);
        if (!getInt(data, "grantXP", out grantXP)) { grantXP = 1; }

        if (!getFloat(data, "lootChance", out lootChance)) { lootChance = 1; }

        // Read from the key maxLineBuys and passed to Buy as its purchase limit; defaults to 20.
        if (!getInt(data, "maxLineBuys", out lootMaxBuys)) { lootMaxBuys = 20; }

        if (data.Contains("lootBuyAmounts") && data["lootBuyAmounts"].IsArray)
        {
            // Each entry is a minimum and maximum buying power, and getLoot picks the entry by
            // index.
            lootBuyingPower = new Vector2[data["lootBuyAmounts"].Count];
            for (int i = 0; i < lootBuyingPower.Length; i++ )
            {
                getVector2(data["lootBuyAmounts"], i, out lootBuyingPower[i]);
            }
        }

        if (data.Contains("lootTables") && data["lootTables"].IsArray)
        {
            lootTablesGUIDs = new string[data["lootTables"].Count];
            for (int i = 0; i < lootTablesGUIDs.Length; i++ )
            {
                lootTablesGUIDs[i] = (string)data["lootTables"][i];
            }
        }

        if (data.Contains("nestedLootList") && data["nestedLootList"].IsArray)
        {
            nestedLootList = new NestedLootTable[data["nestedLootList"].Count];
            for (int i = 0; i < nestedLootList.Length; i++)
            {
                JsonData jsonData = data["nestedLootList"][i];
                // Each entry needs a nestedLootTable string; Quantity defaults to 1.
                nestedLootList[i].tableGUID = (string)jsonData["nestedLootTable"];
                if (jsonData.Contains("Quantity"))
                {
                    nestedLootList[i].quantity = (int)jsonData["Quantity"];
                }
                else
                {
                    nestedLootList[i].quantity = 1;
                }
            }
        }

        if (data.Contains("nestedGrowthModifier") && data["nestedGrowthModifier"].IsArray)
        {
            nestedGrowthModifier = new float[data["nestedGrowthModifier"].Count];
            Double val = 0;
            for (int i = 0; i < nestedGrowthModifier.Length; i++)
            {
                // LitJson keeps whole-number values as ints, which the double cast would reject,
                // so both forms are read.
                if (data["nestedGrowthModifier"][i].IsInt)
                {
                    val = (int)data["nestedGrowthModifier"][i];
                    nestedGrowthModifier[i] = (float)val;
                }
                else
                {
                    nestedGrowthModifier[i] = (float)(Double)data["nestedGrowthModifier"][i];
                }
            }
        }
    }

    /* ACCESSORS */

    private void SetupStore()
    {
        // Capacity is the sum of every table's GetCount, so the purchase table is sized once
        // before each table adds its loot into it.
        int capacity = 0;

        lootTables = new LootTableData[lootTablesGUIDs.Length];

        for (int i = 0; i < lootTables.Length; i++ )
        {
            lootTables[i] = EGame.i.getDatabase().getTangible<LootTableData>(lootTablesGUIDs[i]);
            capacity += lootTables[i].GetCount();
        }

        lootStore = new PurchaseTable<string>(capacity);
        for (int i = 0; i < lootTables.Length; i++ )
        {
            lootTables[i].AddLoot(ref lootStore);
        }
    }

    public List<Item> getLoot(int index, int sawModifier, PurchaseTable<string> loot = null)
    {
        try
        {
            if (lootBuyingPower == null)
            {
                return new List<Item>();
            }
            if (lootBuyingPower.Length == 0)
            {
                return new List<Item>();
            }
            // An out-of-range index uses the nearest entry: with 3 ranges, index 7 reads entry 2
            // and -1 reads entry 0.
            index = Mathf.Clamp(index, 0, lootBuyingPower.Length - 1);
            if (lootTablesGUIDs == null)
            {
                return new List<Item>();
            }
            if (lootStore == null)
            {
                SetupStore();
            }
            if (loot == null)
            {
                // A table supplied by the caller replaces the stored one for this call only.
                loot = lootStore;
            }
            // System.Random.Next excludes the upper bound, so range (5, 10) with sawModifier 2
            // yields 7 to 11.
            int buyingPower = random.Next((int)lootBuyingPower[index].x + sawModifier, (int)lootBuyingPower[index].y + sawModifier);
            List<string> lootList = loot.Buy(buyingPower, lootMaxBuys, true);
            List<Item> returnList = new List<Item>();
            foreach (string str in lootList)
            {
                Item item = null;
                // An existing item with the same GUID absorbs the result while its Charges are
                // below the data's maxStack; otherwise a new item starts a fresh stack.
                foreach (Item loop in returnList)
                {
                    if (loop.TangibleGUID == str && loop.Charges < loop.getTangibleData().maxStack)
                    {
                        item = loop;
                        break;
                    }
                }
                if (item == null)
                {
                    item = new Item()
                    {
                        TangibleGUID = str
                    };
                    returnList.Add(item);
                }
                else
                {
                    item.Charges++;
                }
            }
            return returnList;
        }
        catch
        {
            // Any exception during lookup or purchase is logged with this data's guid and produces
            // an empty list.
            Debug.LogError("This data file failed to get loot: " + guid);
            return new List<Item>();
        }
        
    }
}
