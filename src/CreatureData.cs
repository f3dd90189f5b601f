/*
 * Holds a creature type's stats, combat, hate, leash, sound and loot settings, all read once from
 * a JSON definition in the constructor. When a key is missing, most fields fall back to a fixed
 * value there. For loot, the constructor stores only loot table GUIDs. The first getLoot call runs
 * SetupStore, which looks each GUID up in the game database and merges the tables into one cached
 * PurchaseTable. getLoot then spends a random buying power on that table, or on one passed in, and
 * groups the bought GUIDs into stacked Items. The random generator is static, so every instance
 * shares it.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

[FactoryAttribute("Tangibles", "creature")]
public class CreatureData : SpritedData
{
    public int attackDamage;
    public int attackDamageRangeMax;
    public DamageType attackDamageType;
    public bool tileResource;

    // Creature drain value vs player Shield on attack.
    // Shield drained into Energetics.
    public int attackDrain;

    // Contact Damage
    public int contactDamage;
    public int contactDamageRangeMax;
    /// <summary>
    /// This initializer does not survive construction. The constructor passes the field as an out
    /// argument, so the value always comes from the JSON or from the Kinetic fallback.
    /// </summary>
    public DamageType contactDamageType = DamageType.Kinetic;
    public int contactDrain; // creature drain value vs player Shield on attack. Shield drained into Energetics.
    public int contactPlaceableDamage; // amount to damage a placeable per second on contact
    public DamageType contactPlaceableDamageType;
    public int contactTileDamage;
    /// <summary>
    /// The constructor passes this field as an out argument with no fallback, so whatever getEnum
    /// writes replaces Blast.
    /// </summary>
    public TileDamageType contactTileDamageType = TileDamageType.Blast;

    // Combat Stats
    public int dodge;
    public int accuracy;
    // Critical Chance %
    public float critRate;

    // Core Stats
    public int Health;
    public int HealthRangeMax;

    public int Energy;
    public int KineticRes;
    public int ThermalRes;
    public int ExplosiveRes;
    public int ToxicRes;

    public Vector2 size;
    public Vector2 offset;

    public bool immuneKnockback;
    public float absorbKnockback = 1.0f; // 0 to 1 where 0 doesn't absorb and 1 nullifies all knockback
    public float maxSpeed = 2.0f;
    public float jumpPower;
    public float mass = 5.0f;
    /// <summary>
    /// Like the other movement fields, this initializer is replaced in the constructor. When the
    /// key is missing, maxVel becomes (8, 20), not zero.
    /// </summary>
    public Vector2 maxVel = Vector2.zero;

    // Leash stuff
    public bool leashHeal;

    public int scienceXP;

    // for death effect sprites
    public string gibSheet;
    public string gibEmitter;

    public string impactSound;
    public string deathSound;
    public string moveLoopSound;
    public string fireSound;
    public string landSound;

    /// <summary>
    /// Stays null unless the JSON holds this key as an array. getLoot treats null as "drops
    /// nothing".
    /// </summary>
    private string[] lootTablesGUIDs; // the data needs to link to the tangible ids
    /// <summary>
    /// SetupStore fills this in the same order as lootTablesGUIDs. An entry stays null when its
    /// GUID is not found in the database.
    /// </summary>
    private LootTableData[] lootTables = null; // the actual linked data
    public float lootChance; // 0 - 1 chance on death
    private Vector2 lootBuyingPower; // x being min, y being max buying power
    private int lootMaxBuys;

    public NestedLootTable[] nestedLootList;

    public int dungeonLootQuantity; // the number of things to buy when the creature comes from the dungeon

    /// <summary>
    /// Built on the first getLoot call and reused afterwards. Its capacity is the sum of GetCount
    /// over the tables that were found.
    /// </summary>
    private PurchaseTable<string> lootStore = null;

    /// <summary>
    /// These initializers are overwritten by the constructor's own fallbacks, which differ for some
    /// fields: hateDecay becomes 0.1 and aggroRange becomes 12.
    /// </summary>
    public float nearHate = 0.2f;
    public float damagedHate = 0.3f;
    public float drainEnergyHate = 0.3f;
    public float minHateRatio = 0.05f;
    public float hateDecay = 0.05f;
    public float nearPlaceableHate = 0.05f;
    public float aggroRange = 20.0f;

    /// <summary>
    /// With no key in the JSON, the constructor sets maxLeashRange to 0 and leashTime to 4, not
    /// these initial values.
    /// </summary>
    public float maxLeashRange = 25.0f;
    public float leashTime = 1.0f;
    public bool docile = false;

    public bool noDungeonLoot = false;

    /// <summary>
    /// Each field is passed to an inherited helper as out, so the helper always assigns it. Where
    /// the helper reports a missing key and the result is checked, a fixed fallback follows.
    /// </summary>
    public CreatureData(JsonData json) : base(json)
    {
        if (!getFloat(json, f.S.A.jn(-1639523918), out maxLeashRange))
            maxLeashRange = 0.0f;
        if (!getFloat(json, f.S.A.jn(-1639523922), out leashTime))
            leashTime = 4.0f;

        getBoolean(json, f.S.A.jn(-1639523938), out leashHeal);

        TangibleData.getInt(json, f.S.A.jn(-1639523954), out attackDamage);
        TangibleData.getInt(json, f.S.A.jn(-1639523843), out attackDamageRangeMax);
        if (!TangibleData.getEnum<DamageType>(json, f.S.A.jn(-1639523888), out attackDamageType))
            attackDamageType = DamageType.Kinetic;
        if (!TangibleData.getBoolean(json, f.S.A.jn(-1639523893), out tileResource))
            tileResource = false;

        TangibleData.getInt(json, f.S.A.jn(-1639522778), out attackDrain);

        TangibleData.getInt(json, f.S.A.jn(-1639522796), out Health);
        TangibleData.getInt(json, f.S.A.jn(-1639522791), out HealthRangeMax);
        TangibleData.getInt(json, f.S.A.jn(-1639522697), out Energy);
        TangibleData.getInt(json, f.S.A.jn(-1639522696), out KineticRes);
        TangibleData.getInt(json, f.S.A.jn(-1639522711), out ThermalRes);
        TangibleData.getInt(json, f.S.A.jn(-1639522746), out ExplosiveRes);
        TangibleData.getInt(json, f.S.A.jn(-1639522635), out ToxicRes);

        TangibleData.getInt(json, f.S.A.jn(-1639522652), out contactDamage);
        TangibleData.getInt(json, f.S.A.jn(-1639522672), out contactDamageRangeMax);
        if (!TangibleData.getEnum<DamageType>(json, f.S.A.jn(-1639522572), out contactDamageType))
            contactDamageType = DamageType.Kinetic;
        TangibleData.getInt(json, f.S.A.jn(-1639522580), out contactDrain);
        TangibleData.getInt(json, f.S.A.jn(-1639522597), out contactPlaceableDamage);
        TangibleData.getEnum<DamageType>(json, f.S.A.jn(-1639522500), out contactPlaceableDamageType);
        TangibleData.getInt(json, f.S.A.jn(-1639522531), out contactTileDamage);
        TangibleData.getEnum<TileDamageType>(json, f.S.A.jn(-1639522443), out contactTileDamageType);

        TangibleData.getFloat(json, f.S.A.jn(-1639522455), out jumpPower);

        if (!TangibleData.getFloat(json, f.S.A.jn(-1639522471), out mass))
            mass = 5.0f;

        if (!TangibleData.getFloat(json, f.S.A.jn(-1639522484), out maxSpeed))
            maxSpeed = 2.0f;


        if (!TangibleData.getVector2(json, f.S.A.jn(-1639522369), out maxVel))
            maxVel = new Vector2(8.0f, 20.0f);


        if (!TangibleData.getFloat(json, f.S.A.jn(-1639522400), out nearHate))
            nearHate = 0.2f;

        if (!TangibleData.getFloat(json, f.S.A.jn(-1639522413), out damagedHate))
            damagedHate = 0.3f;

        if (!TangibleData.getFloat(json, f.S.A.jn(-1639522431), out drainEnergyHate))
            drainEnergyHate = 0.3f;

        if (!TangibleData.getFloat(json, f.S.A.jn(-1639522309), out minHateRatio))
            minHateRatio = 0.05f;

        if (!TangibleData.getFloat(json, f.S.A.jn(-1639522346), out hateDecay))
            hateDecay = 0.1f;

        if (!TangibleData.getFloat(json, f.S.A.jn(-1639522362), out nearPlaceableHate))
            nearPlaceableHate = 0.05f;

        if (!TangibleData.getFloat(json, f.S.A.jn(-1639523266), out aggroRange))
            aggroRange = 12.0f;

        if (!TangibleData.getInt(json, f.S.A.jn(-1639523281), out scienceXP))
            scienceXP = ScienceXP.SCIENCE_PER_CREATURE;


        if (!TangibleData.getVector2(json, f.S.A.jn(-1639515847), out size))
            size = Vector2.one;
        // size is read first because the default offset is derived from it. For example, size (2,
        // 3) gives offset (-1, -1.5).
        if (!TangibleData.getVector2(json, f.S.A.jn(-1639523297), out offset))
            offset = -size / 2.0f; // keep center at default position


        if (!TangibleData.getFloat(json, f.S.A.jn(-1639529665), out critRate))
            critRate = 1.0f;
        if (!TangibleData.getInt(json, f.S.A.jn(-1639529748), out accuracy))
            accuracy = 5;
        if (!TangibleData.getInt(json, f.S.A.jn(-1639523328), out dodge))
            dodge = 5;


        if (!TangibleData.getFloat(json, f.S.A.jn(-1639523212), out absorbKnockback))
            absorbKnockback = 1.0f;
        if (!TangibleData.getBoolean(json, f.S.A.jn(-1639523218), out immuneKnockback))
            immuneKnockback = false;

        if (!TangibleData.getString(json, f.S.A.jn(-1639523240), out gibSheet))
            gibSheet = string.Empty;

        if (!TangibleData.getString(json, f.S.A.jn(-1639523253), out gibEmitter))
            gibEmitter = string.Empty;

        if (!TangibleData.getString(json, f.S.A.jn(-1639523144), out impactSound))
            impactSound = string.Empty;
        if (!getString(json, f.S.A.jn(-1639523144), out impactSound))
            impactSound = string.Empty;
        if (!getString(json, f.S.A.jn(-1639523178), out deathSound))
            deathSound = string.Empty;
        if (!getString(json, f.S.A.jn(-1639523193), out moveLoopSound))
            moveLoopSound = string.Empty;
        if (!getString(json, f.S.A.jn(-1639523085), out fireSound))
            fireSound = string.Empty;
        if (!getString(json, f.S.A.jn(-1639523101), out landSound))
            landSound = string.Empty;

        getBoolean(json, f.S.A.jn(-1639523117), out docile);

        getBoolean(json, f.S.A.jn(-1639523132), out noDungeonLoot);

        if (!getFloat(json, f.S.A.jn(-1639523024), out lootChance))
            lootChance = 1.0f;

        // Caps how many purchases a single getLoot call can make.
        if (!TangibleData.getInt(json, f.S.A.jn(-1639523039), out lootMaxBuys))
            lootMaxBuys = 20;

        // There is no fallback here. getLoot uses x as the inclusive minimum buying power and y as
        // the exclusive maximum.
        getVector2(json, f.S.A.jn(-1639523041), out lootBuyingPower);

        if (json.Contains(f.S.A.jn(-1639523063)) && json[f.S.A.jn(-1639523063)].IsArray)
        {
            lootTablesGUIDs = new string[json[f.S.A.jn(-1639523063)].Count];

            for (int i = 0; i < lootTablesGUIDs.Length; i++)
                lootTablesGUIDs[i] = (string)json[f.S.A.jn(-1639523063)][i];
        }

        // Every entry must carry the table GUID key. The quantity falls back to 1 when its key is
        // absent.
        if (json.Contains(f.S.A.jn(-1639522951)) && json[f.S.A.jn(-1639522951)].IsArray)
        {
            nestedLootList = new NestedLootTable[json[f.S.A.jn(-1639522951)].Count];

            for (int i = 0; i < nestedLootList.Length; i++)
            {
                JsonData itemData = json[f.S.A.jn(-1639522951)][i];
                nestedLootList[i].tableGUID = (string)itemData[f.S.A.jn(-1639525928)];

                if (itemData.Contains(f.S.A.jn(-1639522989)))                
                    nestedLootList[i].quantity = (int)itemData[f.S.A.jn(-1639522989)];
                else
                    nestedLootList[i].quantity = 1;
            }
        }

        if (!getInt(json, f.S.A.jn(-1639523006), out dungeonLootQuantity))
            dungeonLootQuantity = 1;
    }
    /// <summary>
    /// Shared by all creature types, so every getLoot call draws from one sequence.
    /// </summary>
    private static System.Random random = new System.Random();

    /// <summary>
    /// Works in two passes. The first resolves each GUID and sums the entry counts to size the
    /// store. The second adds each found table's loot into it. Without GUIDs it returns at once and
    /// lootStore stays null.
    /// </summary>
    private void SetupStore()
    {
        int count = 0;

        if (lootTablesGUIDs == null)
            return;

        lootTables = new LootTableData[lootTablesGUIDs.Length];

        for (int i = 0; i < lootTables.Length; i++)
        {
            lootTables[i] = EGame.i.getDatabase().getTangible<LootTableData>(lootTablesGUIDs[i]);

            // A missing table is logged with its GUID and this creature's guid. It is then skipped
            // in both passes, so one bad reference does not block the others.
            if (lootTables[i] == null)
            {
                Debug.LogError(f.S.A.jn(-1639522888) + lootTablesGUIDs[i] + f.S.A.jn(-1639522913) + guid);
                continue;
            }

            count += lootTables[i].GetCount();
        }

        lootStore = new PurchaseTable<string>(count);

        for (int i = 0; i < lootTables.Length; i++)
        {
            if (lootTables[i] == null)
                continue;

            lootTables[i].AddLoot(ref lootStore);
        }
    }

    /// <summary>
    /// Returns an empty list when the creature has no loot tables. Otherwise it builds the cached
    /// store on first use. A caller can pass its own PurchaseTable to buy from instead of the
    /// cached one.
    /// </summary>
    public List<Item> getLoot(PurchaseTable<string> loot=null)
    {
        if (lootTablesGUIDs == null)
            return new List<Item>();

        if (lootStore == null)
            SetupStore();

        if (loot == null)
            loot = lootStore;

        // System.Random.Next(min, max) excludes max. For example, buying power (5, 10) yields 5 to
        // 9. It throws when x is greater than y.
        int totalBuyingPower = random.Next((int)lootBuyingPower.x, (int)lootBuyingPower.y);
        List<string> loots = loot.Buy(totalBuyingPower, lootMaxBuys, true);
        List<Item> items = new List<Item>();

        // Bought GUIDs are merged into stacks. The list A, A, B becomes two items, and the A
        // item's Charges are incremented once for the second A.
        foreach (string lootGUID in loots)
        {
            Item item = null;
            foreach (Item i in items)
            {
                // An existing item only absorbs another copy while its Charges are below its
                // tangible's maxStack. A full stack makes the next copy start a new item.
                if (i.TangibleGUID == lootGUID && i.Charges < i.getTangibleData().maxStack)
                {
                    item = i;
                    break;
                }
            }

            if (item == null)
            {
                item = new Item();
                item.TangibleGUID = lootGUID;
                items.Add(item);
            }
            else
                item.Charges++;
        }

        return items;
    }
}
