public static class StringExtensions {
	// interned: names used as animation, sound and data keys
	public static string i (this string text) {
		return string.Intern(text);
	}
}
