/*
 * Loads an item processor's placeable settings from JSON and decides where it may be placed. The
 * constructor reads requirement flags, up to three input resources with per-input ratios, an
 * output GUID, timing, hopper size, a sound and a codex entry. When those keys are not read,
 * timePerItem falls back to 20 and maxHopperSize to 50. An optional allowedBiomes array limits
 * placement in CanPlace, and the tooltip lists it.
 */
using UnityEngine;
using System;
using LitJson;

[Factory("Tangibles", "itemProcessor")]
public class ItemProcessorData : PlaceableData {
	
	public bool requirePowered;
	public bool requireCommandCenter;
	public bool requirePressurization;
	public bool requireTerraformed;
	/// <summary>
	/// Stays null when the JSON has no allowedBiomes array, and CanPlace then accepts any cell.
	/// </summary>
	public Biome[] allowedBiomes;
	public float timePerItem; 
	public int maxHopperSize;
	public string inputResource1 = string.Empty;
	public string inputResource2 = string.Empty;
	public string inputResource3 = string.Empty;
	public string outputGUID = string.Empty;
	public int inputRatio1 = 1;
	public int inputRatio2 = 1;
	public int inputRatio3 = 1;
	public string loopSound;
	public string codexBook;

	public ItemProcessorData(JsonData json) : base(json) {
		getBoolean(json, "requirePowered", out this.requirePowered);
		getBoolean(json, "requireCommandCenter", out this.requireCommandCenter);
		getBoolean(json, "requirePressurization", out this.requirePressurization);
		getBoolean(json, "requireTerraformed", out this.requireTerraformed);
		getString(json, "inputResource1", out inputResource1);
		getString(json, "inputResource2", out inputResource2);
		getString(json, "inputResource3", out inputResource3);
		getString(json, "outputGUID", out this.outputGUID);
		getInt(json, "inputRatio1", out inputRatio1);
		getInt(json, "inputRatio2", out inputRatio2);
		getInt(json, "inputRatio3", out inputRatio3);
		if(!getFloat(json, "timePerItem", out timePerItem)) {
			this.timePerItem = 20;
		}
		if(!getInt(json, "maxHopperSize", out maxHopperSize)) {
			this.maxHopperSize = 50;
		}
		// The JSON key read here is processingSound, not loopSound.
		getString(json, "processingSound", out loopSound);
		getString(json, "codexBook", out codexBook);
		// Each array element is read by index into the matching Biome entry, so the array keeps
		// the JSON order and length.
		if(json.Contains("allowedBiomes") && json["allowedBiomes"].IsArray) {
			allowedBiomes = new Biome[json["allowedBiomes"].Count];
			for(int i = 0; i < allowedBiomes.Length; i++) {
				getEnum(json["allowedBiomes"], i, out allowedBiomes[i]);
			}
		}
		needUpdate = true;
		placeableScript = "itemProcessor";
	}

	/// <summary>
	/// Accepts the placement when no biomes are listed. Otherwise the biome at (x, y) must equal
	/// one of the entries: with allowedBiomes {A, B}, a cell in B returns true and a cell in C
	/// returns false.
	/// </summary>
	public override bool CanPlace(PlayerEntity placer, EdgeDynamicWorld world, int x, int y) {
		if(allowedBiomes == null || allowedBiomes.Length == 0) {
			return true;
		}
		Biome cell = world.GetBiome(x, y);
		foreach(Biome biome in allowedBiomes) {
			if(biome == cell) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Describes the hovered item's own ItemProcessorData, read from item rather than from this
	/// instance. Without a local player or matching data, only the base tooltip is returned.
	/// </summary>
	protected override ElementLayout _GetToolTip(Item item, bool addIcon) {
		ElementLayout layout = base._GetToolTip(item, addIcon);
		if(EGame.i.getLocalPlayer() == null) {
			return layout;
		}

		ItemProcessorData placeData = item.getTangibleData() as ItemProcessorData;

		if(placeData == null) {
			return layout;
		}

		if(placeData.allowedBiomes == null) {
			layout.AddParagraph("ERROR", "There is no biomes listed as allowed.");
			return layout;
		}
		// Builds the text by appending each biome name followed by ", ".
		string allowedBiomes = string.Empty;
		for(int i = 0; i < placeData.allowedBiomes.Length; i++) {
			allowedBiomes += placeData.allowedBiomes[i].ToString() + ", ";
		}
		layout.AddParagraph("Biomes: " + allowedBiomes, "There is no biomes listed as allowed.");

		return layout;
	}
}
