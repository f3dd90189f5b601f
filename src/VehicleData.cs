/// <summary>
/// Builds a vehicle definition from a JSON object on top of the fields the SpritedData base
/// constructor reads. Tuning values, sound names, passenger seats and lights are each read through
/// the TangibleData getters. Where a getter reports failure, the constructor substitutes a default,
/// so a definition that omits a key still gets usable numbers. Keys read without that check keep
/// whatever the getter writes to the out parameter. Passenger slots and lights come from JSON
/// arrays of sub-objects and are rebuilt element by element.
/// </summary>
[Factory("Tangibles", "vehicle")]
public class VehicleData : SpritedData
{

	public float jumpAccel;
	public float jetPackAccel;
	public int maxJetPackCharges;
	public int maxHealth;
	public int maxEnergy;
	public int runningFuelCost;
	public int jetPackFuelCost;
	public float gravityFactor;
	public int vehicleSlots;
	public float leftXOffset;
	public float rightXOffset;
	public int damage;
	public string startSound;
	public string loopSound;
	public string endSound;
	public string jumpSound;
	public string landSound;
	public string deathSound;
	public string impactSound;
	public string jetPackSound;
	public bool doNotSave;
	/// <summary>
	/// Starts empty rather than null, so the seat array exists even when the JSON has no
	/// passengerSlots array.
	/// </summary>
	public PassengerSlot[] passengerSlots = new PassengerSlot[0];
	public string pilotAnimation = string.Empty;
	public UnityEngine.Vector2 pilotOffset = UnityEngine.Vector2.zero;
	public string info = string.Empty;
	public UnityEngine.Vector2 vehicleAccel = UnityEngine.Vector2.zero;
	public UnityEngine.Vector2 vehicleFriction = UnityEngine.Vector2.zero;
	public UnityEngine.Vector2 vehicleMaxVel = UnityEngine.Vector2.zero;
	public string fuelGUID = string.Empty;
	public UnityEngine.Vector2 size = UnityEngine.Vector2.zero;
	/// <summary>
	/// The constructor falls back to the same 10 when decayRate can't be read.
	/// </summary>
	public int decayRate = 10;
	public VehicleLight[] vehicleLights = new VehicleLight[0];

	public VehicleData(LitJson.JsonData data) : base(data)
	{
		TangibleData.getString(data, "info", out info);
		// Only a real JSON array replaces the empty default; a missing key or a non-array value
		// leaves the vehicle with zero seats.
		if (data.Contains("passengerSlots") && data["passengerSlots"].IsArray)
		{
			LitJson.JsonData passengerArray = data["passengerSlots"];
			int cnt = passengerArray.Count;
			passengerSlots = new PassengerSlot[cnt];
			for (int i = 0; i < cnt; ++i)
			{
				// Each slot is filled field by field on the array element. Only animation has a
				// fallback ("Idle"), applied when the getter reports the key unreadable.
				TangibleData.getBoolean(passengerArray[i], "allowTools", out passengerSlots[i].allowTools);
				TangibleData.getVector2(passengerArray[i], "offset", out passengerSlots[i].offset);
				if (!TangibleData.getString(passengerArray[i], "animation", out passengerSlots[i].animation))
					passengerSlots[i].animation = "Idle";
			}
		}
		if (!TangibleData.getString(data, "pilotAnimation", out pilotAnimation))
			pilotAnimation = "Idle";
		TangibleData.getVector2(data, "pilotOffset", out pilotOffset);
		TangibleData.getString(data, "fuelGUID", out fuelGUID);
		// Movement vectors fall back per axis when unreadable: acceleration 5, friction 25 and
		// maximum velocity 30 on both x and y.
		if (!TangibleData.getVector2(data, "vehicleAccel", out vehicleAccel))
		{
			vehicleAccel.x = 5f;
			vehicleAccel.y = 5f;
		}
		if (!TangibleData.getVector2(data, "vehicleFriction", out vehicleFriction))
		{
			vehicleFriction.x = 25f;
			vehicleFriction.y = 25f;
		}
		if (!TangibleData.getVector2(data, "vehicleMaxVel", out vehicleMaxVel))
		{
			vehicleMaxVel.x = 30f;
			vehicleMaxVel.y = 30f;
		}
		// Scalar fallbacks: jump, jet pack, jet pack charges, gravity factor and both x offsets
		// become 0. Health and energy become 100, running fuel cost 10 and jet pack cost 50. There
		// is one vehicle slot, decay rate 10 and damage 200.
		if (!TangibleData.getFloat(data, "jumpAccel", out jumpAccel))
			jumpAccel = 0f;
		if (!TangibleData.getFloat(data, "jetPackAccel", out jetPackAccel))
			jetPackAccel = 0f;
		if (!TangibleData.getInt(data, "maxJetPackCharges", out maxJetPackCharges))
			maxJetPackCharges = 0;
		if (!TangibleData.getInt(data, "maxHealth", out maxHealth))
			maxHealth = 100;
		if (!TangibleData.getInt(data, "maxEnergy", out maxEnergy))
			maxEnergy = 100;
		if (!TangibleData.getInt(data, "runningFuelCost", out runningFuelCost))
			runningFuelCost = 10;
		if (!TangibleData.getInt(data, "jetPackFuelCost", out jetPackFuelCost))
			jetPackFuelCost = 50;
		if (!TangibleData.getVector2(data, "size", out size))
			size = UnityEngine.Vector2.zero;
		if (!TangibleData.getFloat(data, "gravityFactor", out gravityFactor))
			gravityFactor = 0f;
		if (!TangibleData.getInt(data, "vehicleSlots", out vehicleSlots))
			vehicleSlots = 1;
		if (!TangibleData.getInt(data, "decayRate", out decayRate))
			decayRate = 10;
		if (!TangibleData.getFloat(data, "leftXOffset", out leftXOffset))
			leftXOffset = 0f;
		if (!TangibleData.getFloat(data, "rightXOffset", out rightXOffset))
			rightXOffset = 0f;
		if (!TangibleData.getInt(data, "damage", out damage))
			damage = 200;
		// doNotSave and the eight sound names have no fallback and keep whatever the getter
		// writes.
		TangibleData.getBoolean(data, "doNotSave", out doNotSave);

		TangibleData.getString(data, "startSound", out startSound);
		TangibleData.getString(data, "loopSound", out loopSound);
		TangibleData.getString(data, "endSound", out endSound);
		TangibleData.getString(data, "jumpSound", out jumpSound);
		TangibleData.getString(data, "landSound", out landSound);
		TangibleData.getString(data, "deathSound", out deathSound);
		TangibleData.getString(data, "impactSound", out impactSound);
		TangibleData.getString(data, "jetPackSound", out jetPackSound);

		// Same gate as the passenger slots: only an array replaces the empty default.
		if (data.Contains("vehicleLights") && data["vehicleLights"].IsArray)
		{
			LitJson.JsonData lightsArray = data["vehicleLights"];
			int cnt = lightsArray.Count;
			vehicleLights = new VehicleLight[cnt];
			for (int i = 0; i < cnt; ++i)
			{
				// Per light: brightness 1 and radius 5 when unreadable, with start and end at the
				// origin.
				if (!TangibleData.getFloat(lightsArray[i], "brightness", out vehicleLights[i].brightness))
					vehicleLights[i].brightness = 1f;
				if (!TangibleData.getFloat(lightsArray[i], "radius", out vehicleLights[i].radius))
					vehicleLights[i].radius = 5f;
				if (!TangibleData.getVector2(lightsArray[i], "start", out vehicleLights[i].start))
					vehicleLights[i].start = UnityEngine.Vector2.zero;
				if (!TangibleData.getVector2(lightsArray[i], "end", out vehicleLights[i].end))
					vehicleLights[i].end = UnityEngine.Vector2.zero;
				string colorStr = string.Empty;
				TangibleData.getString(lightsArray[i], "color", out colorStr);
				// An empty color string gives a white light, and continue skips the hex parsing
				// below.
				if (colorStr == string.Empty)
				{
					vehicleLights[i].color = UnityEngine.Color.white;
					continue;
				}
				// The color is read as six hex digits, two per channel in red, green, blue order,
				// with alpha fixed at 255; for example "FF8000" gives 255, 128, 0. A string
				// shorter than six characters or with non-hex digits throws from Substring or
				// Byte.Parse.
				System.Byte r = System.Byte.Parse(colorStr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
				System.Byte g = System.Byte.Parse(colorStr.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
				System.Byte b = System.Byte.Parse(colorStr.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
				vehicleLights[i].color = new UnityEngine.Color32(r, g, b, 255);
			}
		}
	}
}
