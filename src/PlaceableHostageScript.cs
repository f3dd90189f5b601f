// messages TowerHardpoint sends its placeable UI
public static class PlaceableHostageScript
{
	public const string UI_CLEAR   = "Clear";
	public const string UI_STATUS  = "Status";
	public const string UI_CREATED = "Created";
}
