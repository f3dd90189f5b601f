/*
 * Reads fabricator settings from a tangible's JSON, defaulting to 20 seconds per item and a hopper
 * of 50 when those keys are absent, and marks the placeable as updating with the Fabricator
 * script. It also limits placement to the listed biomes and shows them in the item tooltip.
 */
using UnityEngine;

using LitJson;
[Factory("Tangibles", "fabricator")]
public class FabricatorData : PlaceableData
{
	public bool requirePowered;
	public bool requireCommandCenter;
	public bool requirePressurization;
	public bool requireTerraformed;
	public string generatedItemGUID = string.Empty;
	public float timePerItem;
	public int maxHopperSize;
	
	public Biome[] allowedBiomes = new Biome[0];
	
	public FabricatorData (JsonData json) : base(json)
	{
		TangibleData.getBoolean(json,"requirePowered",out requirePowered);
		TangibleData.getBoolean(json,"requireCommandCenter",out requireCommandCenter);
		TangibleData.getBoolean(json,"requirePressurization",out requirePressurization);
		TangibleData.getBoolean(json,"requireTerraformed",out requireTerraformed);
		TangibleData.getString(json, "generatedItem", out generatedItemGUID);
		
		if (!TangibleData.getFloat(json,"timePerItem",out timePerItem)) {
			timePerItem = 20;
		}
		
		if (!TangibleData.getInt(json,"maxHopperSize",out maxHopperSize)) {
			maxHopperSize = 50;
		}
		
		// Without an allowedBiomes array the list stays empty, which CanPlace treats as allowed
		// anywhere.
		if (json.Contains("allowedBiomes") && json["allowedBiomes"].IsArray) {
			allowedBiomes = new Biome[json["allowedBiomes"].Count];
			for(int i=0;i<allowedBiomes.Length;i++) {
				TangibleData.getEnum<Biome>(json["allowedBiomes"],i,out allowedBiomes[i]);
			}
		}
		
		needUpdate = true;
		placeableScript = "Fabricator";
    }
	
	public override bool CanPlace(PlayerEntity placer, EdgeDynamicWorld world, int x, int y)
	{
		if (allowedBiomes.Length == 0) {
			return true;
		}
		// Compares the biome at the target cell with each allowed biome.
		Biome biome = world.GetBiome(x,y);
		
		foreach (Biome allowed in allowedBiomes) {
			if (allowed == biome) {
				return true;
			}
		}
		return false;
	}
	
	protected override ElementLayout _GetToolTip (Item item, bool addIcon)
	{
		ElementLayout toReturn = base._GetToolTip (item, addIcon);
		
		PlayerEntity player = EGame.i.getLocalPlayer();
		if (player == null) {
			return toReturn;
		}
		FabricatorData data = item.getTangibleData() as FabricatorData;
		if (data == null) {
			return toReturn;
		}
		
		string requiredBiomes = string.Empty;
		// Builds the text by appending each biome name followed by " & ".
		for(int i=0;i<data.allowedBiomes.Length;i++) {
			requiredBiomes+=data.allowedBiomes[i].ToString()+" & ";
		}
		
		toReturn.AddParagraph("Must be placed in: "+requiredBiomes,"Body Text");

		
		return toReturn;
	}
}
