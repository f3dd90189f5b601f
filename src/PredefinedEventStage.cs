/*
 * Holds one parsed stage of a predefined event, filled in by PredefinedEventData. The getters read
 * keys by name from jsonRef, the stage's raw JSON, through TangibleData's parsers, so scripts can
 * use stage keys the data class never parses; HasField tells whether a key exists at all.
 */
using UnityEngine;
using System;
using Lidgren.Network;
using LitJson;

public class PredefinedEventStage {
	public PredefinedEventData parent;
	public JsonData jsonRef;
	public string script;
	public PredefinedEventConditional conditional;
	public string startBannerText;
	public string[] hiddenPlaceableName;
	public string[] shownPlaceableName;
	public string[] activatePlaceableName;
	public string[] deactivatePlaceableName;
	public string[] destroyPlaceableName;
	public UnityParticleEmitter unityParticleEmitter;
	public string[] destroyUnityEmitters;
	public string playSound;
	public float shakePower;

	public PredefinedEventStage () {
		// do nothing
	}

	public bool HasField (string field) {
		return jsonRef.Contains (field);
	}

	public string GetStringField (string field) {
		string value = string.Empty;
		TangibleData.getString (jsonRef, field, out value);
		return value;
	}
	
	public int GetIntField (string field) {
		int value = 0;
		TangibleData.getInt (jsonRef, field, out value);
		return value;
	}
	
	public float GetFloatField (string field) {
		float value = 0;
		TangibleData.getFloat (jsonRef, field, out value);
		return value;
	}
	
	public bool getBoolField (string field) {
		bool value = false;
		TangibleData.getBoolean (jsonRef, field, out value);
		return value;
	}
}
