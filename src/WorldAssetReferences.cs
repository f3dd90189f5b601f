/// <summary>
/// Holds a single asset key as a compile-time string constant.
/// </summary>
public static class WorldAssetReferences
{
	public const string farmerAntHome = "farmerAntHome";
}
