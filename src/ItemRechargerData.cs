/*
 * Reads an item recharger's amount, time, range and item GUID from JSON on top of the shared
 * placeable data; the GUID comes from the key itemGuid.
 */
using UnityEngine;
using LitJson;

[Factory("Tangibles", "itemrecharger")]
public class ItemRechargerData : PlaceableData {

	public int rechargeAmount;
	public float rechargeTime;
	public float rechargeRange;
	public string itemGUID;
	
	public ItemRechargerData(JsonData json) : base(json) {
		getInt(json, "rechargeAmount", out rechargeAmount);
		getFloat(json, "rechargeTime", out rechargeTime);
		getFloat(json, "rechargeRange", out rechargeRange);
		getString(json, "itemGuid", out itemGUID);
	}
}
