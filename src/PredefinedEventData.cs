/*
 * Builds a predefined event's definition from its JSON entry: size, placement, depth range,
 * outposts, biome rules and an ordered list of stages. The constructor reads the top-level keys
 * first, then turns each element of the stages array into a PredefinedEventStage and calls
 * LoadConditional for each stage's conditional block. Several keys accept either one value or an
 * array, so content can list one item or many; a single value is wrapped into a one-element array.
 * Each stage keeps a reference to its raw JSON and to this object, so later code can read stage
 * keys that aren't parsed here.
 */
using System;
using UnityEngine;
using LitJson;

[FactoryAttribute("Tangibles", "predefinedEvent")]
public class PredefinedEventData : TangibleData {
	public WorldPlacementRule placement;							// the rule that governs where it is initially placed in the dungeon
	public int width;												// the width in tiles
	public int height;												// the height			""			""
	public string[] outpostFiles;									// the outpost files
	public int[] outpostDepthOffsets;								// the outpost file depth offsets
	public string eventGenerator;									// the predefined event generator
	public Biome requiredBiome;										// biome required
	/// <summary>
	/// Read from the abandon_after_generate key, not from a key named unique.
	/// </summary>
	public bool unique;
	public Biome biomeOverride;
	public bool lockedTillComplete;
	public Vector2 depthRangeRatio = Vector2.zero;					// the allowed generation depth ratio
	/// <summary>
	/// Starts empty so an entry with no stages array yields zero stages rather than null.
	/// </summary>
	public PredefinedEventStage[] stages = new PredefinedEventStage[0];
	public string completeStat = string.Empty;

	public PredefinedEventData(JsonData data) : base(data) {
		getString (data, "completeStat", out completeStat);
		getInt (data, "width", out width);
		getInt (data, "height", out height);
		// Only y is set when the key is missing; x keeps whatever getVector2 wrote, so an absent
		// key always gives an upper ratio of 1.
		if (!getVector2(data, "depthRangeRatio", out depthRangeRatio)) {
			depthRangeRatio.y = 1.0f;
		}
		getEnum<WorldPlacementRule> (data, "placement", out placement);
		// Starts empty so an entry with neither key has no outposts; the single outpost key is
		// checked first and wins when both are present, e.g. outpost "a" gives ["a"].
		outpostFiles = new string[0];
		if (data.Contains ("outpost")) {
			outpostFiles = new string[1];
			getString (data, "outpost", out outpostFiles[0]);
		} else if (data.Contains ("outposts") && data["outposts"].IsArray) {
			getStringArray (data, "outposts", out outpostFiles);
		}
		// Uses the same precedence as the outpost files: a single outpostDepthOffset of 3 gives
		// [3] and overrides any outpostDepthOffsets array. The two arrays are filled
		// independently, so their lengths need not match.
		outpostDepthOffsets = new int[0];
		if (data.Contains ("outpostDepthOffset")) {
			outpostDepthOffsets = new int[1];
			getInt (data, "outpostDepthOffset", out outpostDepthOffsets[0]);
		} else if (data.Contains ("outpostDepthOffsets") && data["outpostDepthOffsets"].IsArray) {
			getIntArray (data, "outpostDepthOffsets", out outpostDepthOffsets);
		}
		// A missing key leaves the biome as None, which the manager's GetBiomeOverride treats as
		// no override.
		if (!getEnum<Biome>(data, "requiredBiome", out requiredBiome))
			requiredBiome = Biome.None;
		if (!getEnum<Biome>(data, "biomeOverride", out biomeOverride))
			biomeOverride = Biome.None;
		getBoolean (data, "abandon_after_generate", out unique);
		getBoolean (data, "lockedTillComplete", out lockedTillComplete);

		// A stages key that isn't an array is ignored, and the empty default stays.
		if (data.Contains ("stages") && data["stages"].IsArray) {
			stages = new PredefinedEventStage[data["stages"].Count];

			for (int i=0; i<stages.Length; i++) {
				PredefinedEventStage stage = new PredefinedEventStage ();
				// The raw JSON is kept so PredefinedEventStage's field getters can read keys that
				// are parsed nowhere here.
				stage.jsonRef = data ["stages"] [i];
				stage.parent = this;

				getFloat (data ["stages"] [i], "shakePower", out stage.shakePower);
				getString (data ["stages"] [i], "script", out stage.script);
				// Always gives the stage a conditional object, even when the stage has no
				// conditional block.
				LoadConditional (stage, data ["stages"] [i]);
				getString (data ["stages"] [i], "playSound", out stage.playSound);
				getString (data ["stages"] [i], "startBannerText", out stage.startBannerText);
				// The emitter object exists only when this key is present, so a stage without the
				// key keeps a null unityParticleEmitter.
				if (data ["stages"] [i].Contains ("unityParticleEmitter")) {
					stage.unityParticleEmitter = new UnityParticleEmitter();
					getString(data ["stages"] [i]["unityParticleEmitter"], "name", out stage.unityParticleEmitter.uniqueName);
					getString(data ["stages"] [i]["unityParticleEmitter"], "placeableNameTag", out stage.unityParticleEmitter.placeableNameTag);
					getString(data ["stages"] [i]["unityParticleEmitter"], "path", out stage.unityParticleEmitter.unityParticleEmitterPath);
				}
				// Each name list accepts a single string or an array: "door" becomes ["door"],
				// while ["a", "b"] is read as is. An absent key takes the array branch, so its
				// result is whatever getStringArray gives for a missing key.
				if (data ["stages"] [i].Contains ("hiddenPlaceableName") && !data ["stages"] [i] ["hiddenPlaceableName"].IsArray) {
					string hiddenPlaceableName = string.Empty;
					getString(data ["stages"] [i], "hiddenPlaceableName", out hiddenPlaceableName);
					stage.hiddenPlaceableName = new string[] {hiddenPlaceableName};
				} else {
					getStringArray (data ["stages"] [i], "hiddenPlaceableName", out stage.hiddenPlaceableName);
				}
				if (data ["stages"] [i].Contains ("shownPlaceableName") && !data ["stages"] [i] ["shownPlaceableName"].IsArray) {
					string shownPlaceableName = string.Empty;
					getString(data ["stages"] [i], "shownPlaceableName", out shownPlaceableName);
					stage.shownPlaceableName = new string[] {shownPlaceableName};
				} else {
					getStringArray (data ["stages"] [i], "shownPlaceableName", out stage.shownPlaceableName);
				}

				if (data ["stages"] [i].Contains ("activatePlaceableName") && !data ["stages"] [i] ["activatePlaceableName"].IsArray) {
					string activatePlaceableName = string.Empty;
					getString(data ["stages"] [i], "activatePlaceableName", out activatePlaceableName);
					stage.activatePlaceableName = new string[] {activatePlaceableName};
				} else {
					getStringArray (data ["stages"] [i], "activatePlaceableName", out stage.activatePlaceableName);
				}

				if (data ["stages"] [i].Contains ("deactivatePlaceableName") && !data ["stages"] [i] ["deactivatePlaceableName"].IsArray) {
					string deactivatePlaceableName = string.Empty;
					getString(data ["stages"] [i], "deactivatePlaceableName", out deactivatePlaceableName);
					stage.deactivatePlaceableName = new string[] {deactivatePlaceableName};
				} else {
					getStringArray (data ["stages"] [i], "deactivatePlaceableName", out stage.deactivatePlaceableName);
				}

				if (data ["stages"] [i].Contains ("destroyPlaceableName") && !data ["stages"] [i] ["destroyPlaceableName"].IsArray) {
					string destroyPlaceableName = string.Empty;
					getString(data ["stages"] [i], "destroyPlaceableName", out destroyPlaceableName);
					stage.destroyPlaceableName = new string[] {destroyPlaceableName};
				} else {
					getStringArray (data ["stages"] [i], "destroyPlaceableName", out stage.destroyPlaceableName);
				}

				if (data ["stages"] [i].Contains ("destroyUnityEmitters") && !data ["stages"] [i] ["destroyUnityEmitters"].IsArray) {
					string destroyUnityEmitters = string.Empty;
					getString(data ["stages"] [i], "destroyUnityEmitters", out destroyUnityEmitters);
					stage.destroyUnityEmitters = new string[] {destroyUnityEmitters};
				} else {
					getStringArray (data ["stages"] [i], "destroyUnityEmitters", out stage.destroyUnityEmitters);
				}

				stages[i] = stage;
			}
		}
	}
	
	/// <summary>
	/// Creates the conditional before checking for the key, so stage.conditional is non-null even
	/// with no conditional block; in that case its jsonRef and fields are left unset here.
	/// </summary>
	private void LoadConditional(PredefinedEventStage stage, JsonData stageData) {

		stage.conditional = new PredefinedEventConditional ();

		if (stageData.Contains ("conditional")) {
			JsonData conditional = stageData["conditional"];
			stage.conditional.jsonRef = conditional;

			getBoolean(conditional, "completePredefinedEvent", out stage.conditional.completePredefinedEvent);
			getString (conditional, "script", out stage.conditional.script);

			// Uses the same single-or-array handling as the stage lists; the conditional has no
			// destroyUnityEmitters list.
			if (conditional.Contains ("hiddenPlaceableName") && !conditional ["hiddenPlaceableName"].IsArray) {
				string hiddenPlaceableName = string.Empty;
				getString(conditional, "hiddenPlaceableName", out hiddenPlaceableName);
				stage.conditional.hiddenPlaceableName = new string[] {hiddenPlaceableName};
			} else {
				getStringArray (conditional, "hiddenPlaceableName", out stage.conditional.hiddenPlaceableName);
			}
			if (conditional.Contains ("shownPlaceableName") && !conditional ["shownPlaceableName"].IsArray) {
				string shownPlaceableName = string.Empty;
				getString(conditional, "shownPlaceableName", out shownPlaceableName);
				stage.conditional.shownPlaceableName = new string[] {shownPlaceableName};
			} else {
				getStringArray (conditional, "shownPlaceableName", out stage.conditional.shownPlaceableName);
			}
			
			if (conditional.Contains ("activatePlaceableName") && !conditional ["activatePlaceableName"].IsArray) {
				string activatePlaceableName = string.Empty;
				getString(conditional, "activatePlaceableName", out activatePlaceableName);
				stage.conditional.activatePlaceableName = new string[] {activatePlaceableName};
			} else {
				getStringArray (conditional, "activatePlaceableName", out stage.conditional.activatePlaceableName);
			}

			if (conditional.Contains ("deactivatePlaceableName") && !conditional ["deactivatePlaceableName"].IsArray) {
				string deactivatePlaceableName = string.Empty;
				getString(conditional, "deactivatePlaceableName", out deactivatePlaceableName);
				stage.conditional.deactivatePlaceableName = new string[] {deactivatePlaceableName};
			} else {
				getStringArray (conditional, "deactivatePlaceableName", out stage.conditional.deactivatePlaceableName);
			}

			if (conditional.Contains ("destroyPlaceableName") && !conditional ["destroyPlaceableName"].IsArray) {
				string destroyPlaceableName = string.Empty;
				getString(conditional, "destroyPlaceableName", out destroyPlaceableName);
				stage.conditional.destroyPlaceableName = new string[] {destroyPlaceableName};
			} else {
				getStringArray (conditional, "destroyPlaceableName", out stage.conditional.destroyPlaceableName);
			}
		}
	}
}
