public enum BodyPart : byte
{
	Arm,
	Back,
	Head,
	Hair,
	Accessory,
	Legs,
	Helmet,
	Chest,
	Count
}
