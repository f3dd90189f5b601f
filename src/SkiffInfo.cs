/// <summary>
/// Holds a float lifetime plus name and description strings.
/// </summary>
public struct SkiffInfo
{
	public float lifeTime;
	public string name;
	public string desc;
}
