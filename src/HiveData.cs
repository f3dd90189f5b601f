/*
 * Reads hive settings from the tangible JSON: up to five creature GUIDs, a spawn count, a check
 * interval, a range and a default spawn point.
 */
using UnityEngine;

/// <summary>
/// Hive data.
/// </summary>
[Factory("Tangibles", "Hive")]
public class HiveData : PlaceableData
{
	public string[] CreatureGUIDs = new string[5];
	public int NumberToSpawn;
	public float SpawnTimeCheck;
	public float RangeToSpawn;
    public Vector2 DefaultSpawnPoint;

	public HiveData(LitJson.JsonData data) : base(data)
	{
		// Each missing key leaves its slot null, so the array always has five entries, some of
		// which may be null.
		if (!TangibleData.getString(rootJson, "FirstCreatureGUID", out CreatureGUIDs[0]))
			CreatureGUIDs[0] = null;
		if (!TangibleData.getString(rootJson, "SecondCreatureGUID", out CreatureGUIDs[1]))
			CreatureGUIDs[1] = null;
		if (!TangibleData.getString(rootJson, "ThirdCreatureGUID", out CreatureGUIDs[2]))
			CreatureGUIDs[2] = null;
		if (!TangibleData.getString(rootJson, "FourthCreatureGUID", out CreatureGUIDs[3]))
			CreatureGUIDs[3] = null;
		if (!TangibleData.getString(rootJson, "FifthCreatureGUID", out CreatureGUIDs[4]))
			CreatureGUIDs[4] = null;


        // Missing keys fall back to 0 creatures, a 0 check time, range 10 and spawn point (0, 0).
        if (!TangibleData.getInt(rootJson, "NumberToSpawn", out NumberToSpawn))
            NumberToSpawn = 0;

        if (!TangibleData.getFloat(rootJson, "SpawnTimeCheck", out SpawnTimeCheck))
            SpawnTimeCheck = 0.0f;



        if (!TangibleData.getFloat(rootJson, "RangeToSpawn", out RangeToSpawn))
            RangeToSpawn = 10.0f;



        if (!TangibleData.getVector2(rootJson, "DefaultSpawn", out DefaultSpawnPoint))
            DefaultSpawnPoint = new Vector2(0f, 0f);



	}
}
