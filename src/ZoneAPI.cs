// teleporter tags in the tutorial zones
public static class ZoneAPI
{
	public const string ZONE_TP_1_4         = "TP_1_4";
	public const string ZONE_TP_PROGRESSIVE = "TP_Progressive";
}
