public static class Anchor
{
	public const string CENTER = "center";
}
