/// <summary>
/// Shared keys for the tangible icon directory and the ammo type.
/// </summary>
public static class ResourceGUIDs
{
	public static class Directories
	{
		public const string AllTangibles = "icons/";
	}

	public static class TangibleTypes
	{
		public const string Ammo = "ammo";
	}
}
