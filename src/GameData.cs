// custom data keys of the dungeon placeables
public static class GameData
{
	public const string TagKey     = "tag";
	public const string VehicleKey = "vehicle";
}
