public static class Categories
{
	public const string Deployables = "Deployables";
}
