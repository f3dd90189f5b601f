public static class SystemConfiguration {
	// the slash data paths are joined with on this system
	public static readonly string dataSlash = System.IO.Path.DirectorySeparatorChar.ToString();
}
