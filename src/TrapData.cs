/*
 * Fills a trap definition from its JSON in one constructor pass, after the base PlaceableData
 * constructor has read the same object; every field except the loot tables is read by an inherited
 * helper, under a key spelled like the field.
 */
using LitJson;
using UnityEngine;

/// <summary>
/// A trap placeable (the Trap script): what sets it off, what it does when it fires, and the loot it may drop
/// </summary>
[Factory("Tangibles", "trap")]
public class TrapData : PlaceableData
{
    public TrapType trapType;
    public float activationRange;
    public Vector2 checkOffset;
    public bool playerOnly;
    public float fireTime;
    public float resetTime;

    public DamageType damageType;
    public int trapDamage;
    public int trapDamageRange;
    public float knockbackForce;

    public string projectileGUID;
    public float projectileSpeed;
    public Vector2 projectileStartOffset;

    public float lootChance;
    public NestedLootTable[] nestedLootList;

    public TrapData(JsonData json) : base(json)
    {
        getEnum(json, "trapType", out trapType);
        getFloat(json, "activationRange", out activationRange);
        getVector2(json, "checkOffset", out checkOffset);
        getBoolean(json, "playerOnly", out playerOnly);
        getFloat(json, "fireTime", out fireTime);
        getFloat(json, "resetTime", out resetTime);

        getEnum(json, "damageType", out damageType);
        getInt(json, "trapDamage", out trapDamage);
        getInt(json, "trapDamageRange", out trapDamageRange);
        getFloat(json, "knockbackForce", out knockbackForce);

        getString(json, "projectileGUID", out projectileGUID);
        getFloat(json, "projectileSpeed", out projectileSpeed);
        getVector2(json, "projectileStartOffset", out projectileStartOffset);

        getFloat(json, "lootChance", out lootChance);
        // Loot tables come from the key nestedLootLists, plural unlike the field. Without that
        // key, or when it is not an array, nestedLootList stays null, so code that uses it must
        // allow for null. An empty array gives a zero-length array.
        if (json.Contains("nestedLootLists") && json["nestedLootLists"].IsArray)
        {
            nestedLootList = new NestedLootTable[json["nestedLootLists"].Count];
            for (int i = 0; i < nestedLootList.Length; i++)
            {
                // Each array element is read as an object with guid and quantity keys and written
                // directly into its slot of the new array.
                getString(json["nestedLootLists"][i], "guid", out nestedLootList[i].tableGUID);
                getInt(json["nestedLootLists"][i], "quantity", out nestedLootList[i].quantity, 1);
            }
        }
    }
}
