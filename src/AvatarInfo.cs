/// <summary>
/// Plain struct of avatar appearance: a name, a male flag, strings for each body part and gear
/// piece, hue, sat and val floats, and a completed string.
/// </summary>
public struct AvatarInfo
{
	public string name;

	public bool isMale;

	public string head;

	public string accessory;

	public string hair;

	public string hairColor;

	public string helmet;

	public string back;

	public string chest;

	public string legs;

	public float hue;

	public float sat;

	public float val;

	public string completed;
}
