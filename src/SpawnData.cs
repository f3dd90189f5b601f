using UnityEngine;

/// <summary>
/// Determines when this creature will spawn by checking the percentage of the time a set of rules will be fulfilled
/// </summary>
[FactoryAttribute("Tangibles", "spawner")]
public class SpawnData : TangibleData
{
    public Biome spawnBiome;
    public int spawnCost;
    public int spawnSize;
    public SpawnFrequency spawnFrequency;

    /// <summary>
    /// Does this creature spawn at the top of the terrain?
    /// </summary>
    public bool spawnTop;

    /// <summary>
    /// Does this creature spawn at the bottom of the terrain?
    /// </summary>
    public bool spawnBottom;

    /// <summary>
    /// Does this creature spawn in the caves?
    /// </summary>
    public bool spawnCave;

    /// <summary>
    /// Does this creature spawn in the air / sky?
    /// </summary>
    public bool spawnSky;

    /// <summary>
    /// This creature spawns in the day?
    /// </summary>
    public bool spawnDay;

    /// <summary>
    /// This creature spawns in the night?
    /// </summary>
    public bool spawnNight;

    /// <summary>
    /// Does this creature spawn on tiles with FLOORS as the terraintype
    /// </summary>
    public bool spawnFloor;

    /// <summary>
    /// Does this creature spawn on COMMON tiles as the terraintype
    /// </summary>
    public bool spawnCommon;

    public Vector2 spawnRange;

    //Used only on spawns
    public string creatureGUID;
    public string spawnTag;
    public bool docile;
    //This is set by GetSpawnType in spawning
    public SpawnRule rules;

    public SpawnData(LitJson.JsonData json)
        : base(json)
    {
        getString(json, "creatureGUID", out creatureGUID);

        // Short-circuit means the empty-string check runs only after a successful parse. A failed
        // parse or an empty value gives Biome.None.
        if (!getEnum<Biome>(json, "spawnBiome", out spawnBiome) || (string)json["spawnBiome"] == string.Empty)
        {
            spawnBiome = Biome.None;
        }

        getInt(json, "spawnCost", out spawnCost);

        if (!getEnum<SpawnFrequency>(json, "spawnFrequency", out spawnFrequency))
        {
            // A missing or unparsable frequency is treated as Common.
            spawnFrequency = SpawnFrequency.Common;
        }

        getString(json, "spawnTag", out spawnTag);
        getBoolean(json, "docile", out docile);

        // Missing size means a single creature.
        if (!getInt(json, "spawnSize", out spawnSize)) spawnSize = 1;

        // Every missing flag defaults to true, so a spawner with no flags spawns everywhere, day
        // and night.
        if (!getBoolean(json, "spawnTop", out spawnTop)) spawnTop = true;
        if (!getBoolean(json, "spawnBottom", out spawnBottom)) spawnBottom = true;
        if (!getBoolean(json, "spawnCave", out spawnCave)) spawnCave = true;
        if (!getBoolean(json, "spawnSky", out spawnSky)) spawnSky = true;
        if (!getBoolean(json, "spawnDay", out spawnDay)) spawnDay = true;
        if (!getBoolean(json, "spawnNight", out spawnNight)) spawnNight = true;

        if (!getBoolean(json, "spawnFloor", out spawnFloor)) spawnFloor = true;
        if (!getBoolean(json, "spawnCommon", out spawnCommon)) spawnCommon = true;

        // Default range is (0, 1).
        if (!getVector2(json, "spawnRange", out spawnRange)) spawnRange = new Vector2(0, 1);

        // rules starts at zero, and only the location and time flags feed into it. spawnFloor and
        // spawnCommon do not.
        if (spawnTop) rules = rules | SpawnRule.Top;

        if (spawnBottom) rules = rules | SpawnRule.Bottom;

        if (spawnCave) rules = rules | SpawnRule.Cave;

        if (spawnSky) rules = rules | SpawnRule.Sky;

        if (spawnDay) rules = rules | SpawnRule.Day;

        if (spawnNight) rules = rules | SpawnRule.Night;
    }
}
