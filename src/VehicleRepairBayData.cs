/// <summary>
/// Reads a vehicle repair bay's settings from JSON on top of the PlaceableData fields: four
/// requirement flags, the vehicle data GUIDs the bay may repair, and its timing. repairTime falls
/// back to 30 and repairAmount to 5 when unreadable. repairList stays null unless the JSON holds an
/// array. The data then marks itself as needing updates and names the VehicleRepairBay script.
/// </summary>
[Factory("Tangibles", "vehiclerepairbay")]
	public class VehicleRepairBayData : PlaceableData
	{
		public bool requirePowered;
		public bool requireCommandCenter;
		public bool requirePressurization;
		public bool requireTerraformed;
		public string[] repairList;
		public Biome[] allowedBiomes;
		public float repairTime;
		public int repairAmount;

		public VehicleRepairBayData(LitJson.JsonData json) :
		base (json)
		{
			TangibleData.getBoolean(json, "requirePowered", out this.requirePowered);
			TangibleData.getBoolean(json, "requireCommandCenter", out this.requireCommandCenter);
			TangibleData.getBoolean(json, "requirePressurization", out this.requirePressurization);
			TangibleData.getBoolean(json, "requireTerraformed", out this.requireTerraformed);

			//Get Repair List:
			if (json.Contains("repairList") && json["repairList"].IsArray)
			{	
				repairList = new string[json["repairList"].Count];
				for (int i = 0; i < repairList.Length; i++)
				{
					TangibleData.getString(json["repairList"], i, out repairList[i]);
				}
			}

			if (!TangibleData.getFloat(json, "repairTime", out repairTime))	
			{
				repairTime = 30;
			}
			if (!TangibleData.getInt(json, "repairAmount", out repairAmount))
			{
				repairAmount = 5;
			}

			this.needUpdate = true;
			this.placeableScript = "VehicleRepairBay";

		}
	}
