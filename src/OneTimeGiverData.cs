/*
 * Parses three optional string lists from a placeable's JSON definition: schematics to give, items
 * to give and items to generate. A list is filled only when its key exists and holds an array, so
 * the fields are never null.
 */
using System;
using LitJson;

[Factory("Tangibles", "OneTimeGiver")]
public class OneTimeGiverData : PlaceableData {

	public string[] frogSchematicToGive;
	public string[] frogitemsToGive;
	
	public string[] frogitemsToGenerate;

	public OneTimeGiverData( JsonData data ) : base( data )
	{
		// The key must both exist and be an array. A scalar under the same key gives an empty
		// array.
		if(rootJson.Contains("frogSchematicToGive") && rootJson["frogSchematicToGive"].IsArray) {
			JsonData getElement = rootJson["frogSchematicToGive"];
			// The array takes its size from the JSON array, so an empty JSON array gives a
			// zero-length array.
			frogSchematicToGive = new string[getElement.Count];
			for(int j = 0; j < getElement.Count; j++) {
				// Each element is read by index straight into its slot, so array order is kept.
				TangibleData.getString(getElement, j, out frogSchematicToGive[j]);
			}
		} else {
			frogSchematicToGive = new string[0];
		}
		
		if(rootJson.Contains("frogitemsToGive") && rootJson["frogitemsToGive"].IsArray) {
			JsonData getElement = rootJson["frogitemsToGive"];
			frogitemsToGive = new string[getElement.Count];
			for(int j = 0; j < getElement.Count; j++) {
				TangibleData.getString(getElement, j, out frogitemsToGive[j]);
			}
		} else {
			frogitemsToGive = new string[0];
		}
		
		if(rootJson.Contains("frogitemsToGenerate") && rootJson["frogitemsToGenerate"].IsArray) {
			JsonData getElement = rootJson["frogitemsToGenerate"];
			frogitemsToGenerate = new string[getElement.Count];
			for(int j = 0; j < getElement.Count; j++) {
				TangibleData.getString(getElement, j, out frogitemsToGenerate[j]);
			}
		} else {
			frogitemsToGenerate = new string[0];
		}
		
	}
}
