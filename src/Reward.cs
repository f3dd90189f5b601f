/// <summary>
/// Pairs a guid string with an integer count.
/// </summary>
public struct Reward
{
	public string guid;
	public int count;
}
