/*
 * Builds a tangible definition whose hue, saturation and value come from same-named JSON keys
 * through the base class's getFloat helper.
 */
using LitJson;

[Factory("Tangibles", "hsvColor")]
public class HSVColorData : TangibleData {

	public float hue = 0.0f;
	public float saturation = 0.0f;
	public float value = 0.0f;

	public HSVColorData(JsonData json) : base(json) {
		getFloat(json, "hue", out this.hue);
		getFloat(json, "saturation", out this.saturation);
		getFloat(json, "value", out this.value);
		
	}

}
