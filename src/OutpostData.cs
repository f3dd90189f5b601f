/*
 * Tangible data for an outpost, read from JSON under the "outpost" factory key. It holds the world
 * file name, loot table name, biome, outpost type, depth offset and a uniqueness flag.
 */
using UnityEngine;
using LitJson;

[Factory("Tangibles", "outpost")]
public class OutpostData : TangibleData {
	public OutpostType outpostType;
	public int depthOffset;
	
	public bool unique;
	
	public string worldFileName = string.Empty;
	public Biome biome = Biome.None;
	public string lootTableData = string.Empty;
	

	// Constructors
	public OutpostData( JsonData data ) : base( data )
	{
		// Each getter fills its field through an out parameter, so every field is assigned here.
		TangibleData.getString( data, "worldFile", out worldFileName );
		TangibleData.getString(data, "lootTable", out lootTableData);
		TangibleData.getEnum<Biome>( data, "biome", out biome );
		TangibleData.getEnum<OutpostType>( data, "outpostType", out outpostType );
		TangibleData.getInt( data, "depthOffset", out depthOffset );
		TangibleData.getBoolean(data, "unique", out unique);
	}
}
