/// <summary>
/// Struct holding a behaviour string plus baseline rank, cost and maximum rank integers.
/// </summary>
public struct ChassisComponentData
{
	public string behaviour;

	public int baseLineRank;

	public int cost;

	public int maxRank;
}
