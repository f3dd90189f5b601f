/*
 * Holds a world event's definition read from JSON. This covers its cost, lifetime, time-of-day and
 * active-structure conditions, player-count and planetoid-size ranges, allowed biomes, and lists
 * of GUID and custom world requirements. The constructor sets every field and uses a fixed default
 * when a key is missing. Absent lists become empty arrays, so later code can read them without
 * null checks.
 */
using Lidgren.Network;
using LitJson;
using System;
using UnityEngine;

public class EventData : TangibleData
{
    public int cost;

    /// <summary>
    /// Stays -1 both here and when the JSON has no lifeTime.
    /// </summary>
    public float lifeTime = -1;
    public bool allowDuplicate;
    public bool requireNight;
    public bool requireDay;
    public bool requireTeleporterActive;
    public bool requireTerraformerActive;
    public bool requireStoreActive;
    public bool requirePlanetoidActive;
    public Vector2 occupingPlayersRange;
    public Vector2 planetoidSizeRange;

    public GUIDRequirement[] petRequirements;
    public GUIDRequirement[] itemRequirements;
    public GUIDRequirement[] placeableRequirements;
    public GUIDRequirement[] creatureRequirements;

    public CustomWorldCheck[] customWorldChecks;
    public Biome[] validBiomes;

    public EventData(JsonData data)
        : base(data)
    {
        if (!getFloat(data, "lifeTime", out lifeTime))
            lifeTime = -1;

        if (!getInt(data, "cost", out cost))
            cost = 10;

        if (!getBoolean(data, "allowDuplicate", out allowDuplicate))
            allowDuplicate = false;

        if (!getBoolean(data, "requireNight", out requireNight))
            requireNight = false;

        if (!getBoolean(data, "requireDay", out requireDay))
            requireDay = false;

        if (!getBoolean(data, "requireTeleporterActive", out requireTeleporterActive))
            requireTeleporterActive = false;
        if (!getBoolean(data, "requireTerraformerActive", out requireTerraformerActive))
            requireTerraformerActive = false;
        if (!getBoolean(data, "requireStoreActive", out requireStoreActive))
            requireStoreActive = false;
        if (!getBoolean(data, "requirePlanetoidActive", out requirePlanetoidActive))
            requirePlanetoidActive = false;

        // Missing ranges default to (0, 1000), both for player count and for planetoid size.
        if (!getVector2(data, "occupingPlayersRange", out occupingPlayersRange))
            occupingPlayersRange = new Vector2(0, 1000);

        if (!getVector2(data, "planetoidSizeRange", out planetoidSizeRange))
            planetoidSizeRange = new Vector2(0, 1000);


        if (data.Contains("validBiomes") && data["validBiomes"].IsArray)
        {
            JsonData jBiomes = data["validBiomes"];
            validBiomes = new Biome[jBiomes.Count];
            for (int i = 0; i < jBiomes.Count; i++)
            {
                // Each entry must be a string naming a Biome member; Enum.Parse throws on a name
                // it does not recognise, so one bad entry stops construction.
                validBiomes[i] = (Biome)Enum.Parse(typeof(Biome), (string)jBiomes[i]);
            }
        }
        else
        {
            validBiomes = new Biome[0];
        }

        // The return values are ignored here; a missing or non-array key just leaves an empty
        // array.
        getGUIDRequirements(data, "petRequirements", out petRequirements);
        getGUIDRequirements(data, "itemRequirements", out itemRequirements);
        getGUIDRequirements(data, "placeableRequirements", out placeableRequirements);
        getGUIDRequirements(data, "creatureRequirements", out creatureRequirements);

        // Custom checks come from the JSON key customCheck, not customWorldChecks.
        getCustomRequirements(data, "customCheck", out customWorldChecks);
    }

    /// <summary>
    /// Reads an array of objects with guid and count properties into requirements, one entry per
    /// element; returns false with an empty array when the key is missing or not an array.
    /// </summary>
    bool getGUIDRequirements(JsonData data, string name, out GUIDRequirement[] requirements)
    {
        requirements = new GUIDRequirement[0];
        if (!data.Contains(name) || !data[name].IsArray)
        {
            return false;
        }

        JsonData array = data[name];
        requirements = new GUIDRequirement[array.Count];

        for (int i = 0; i < requirements.Length; i++)
        {
            getString(array[i], "guid", out requirements[i].guid);
            getInt(array[i], "count", out requirements[i].count);
        }

        return true;
    }

    /// <summary>
    /// Follows the same pattern as getGUIDRequirements. It maps each element's name, type and value
    /// properties onto a CustomWorldCheck, and type is parsed as a CheckType.
    /// </summary>
    bool getCustomRequirements(JsonData data, string name, out CustomWorldCheck[] checks)
    {
        checks = new CustomWorldCheck[0];
        if (!data.Contains(name) || !data[name].IsArray)
        {
            return false;
        }

        JsonData array = data[name];
        checks = new CustomWorldCheck[array.Count];

        for (int i = 0; i < checks.Length; i++)
        {
            getString(array[i], "name", out checks[i].checkName);
            getEnum<CheckType>(array[i], "type", out checks[i].checkType);
            getFloat(array[i], "value", out checks[i].checkValue);
        }

        return false;
    }
}
