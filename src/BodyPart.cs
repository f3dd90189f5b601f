/// <summary>
/// Byte-backed body parts from Back to Arm; Count equals 8, the number of parts.
/// </summary>
public enum BodyPart : byte
{
	Back,
	Head,
	Hair,
	Accessory,
	Legs,
	Helmet,
	Chest,
	Arm,
	Count
}
