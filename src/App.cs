public static class App
{
	/// <summary>
	/// Ends with a slash, so a name appended to it forms a path directly.
	/// </summary>
	public const string RESOURCES = "Formations/";
}
