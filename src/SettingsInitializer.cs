public static class SettingsInitializer {
	// dedicated server: the command line names it (e.g. #dedserver), read as UIManager reads it
	public static bool server = System.Environment.CommandLine.Contains("server");
}
