public static class jfbsdfgaa
{
	public const string gfdgfdkssddss31 = "Lore Exposure";
	public const string gfdgfdks30      = "ACH_EXPOSED";
}
