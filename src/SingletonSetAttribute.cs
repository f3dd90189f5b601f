/// <summary>
/// Marks a class for the SingletonSet whose set name matches, under the given key.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class)]
public class SingletonSetAttribute : System.Attribute {
	public readonly string setName;
	public readonly object key;

	public SingletonSetAttribute (string setName, object key) {
		this.setName = setName;
		this.key = key;
	}
}
