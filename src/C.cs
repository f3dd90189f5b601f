public static class C
{
	public static class GUI
	{
		public const string C_RED = "#FF0000";

		public static string ColorString(byte r, byte g, byte b)
		{
			return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
		}
	}
}
