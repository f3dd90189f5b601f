// the placeables world generation puts in by reference (WorldAssetReferences)
public class EnvironmentalAssets
{
	public static EnvironmentalAssets i = new EnvironmentalAssets();

	public string Of(string reference)
	{
		return reference;
	}
}
