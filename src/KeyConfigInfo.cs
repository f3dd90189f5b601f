/// <summary>
/// Key binding stored as strings, with a name plus main and alternate keys.
/// </summary>
public struct KeyConfigInfo
{
	public string keyName;

	public string mainKey;

	public string otherKey;
}
