public static class ExposureIds
{
	/// <summary>
	/// The lore id contains a space and the achievement id is upper case; compare both verbatim.
	/// </summary>
	public const string LoreExposure = "Lore Exposure";
	public const string AchievementExposed = "ACH_EXPOSED";
}
