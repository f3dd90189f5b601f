/// <summary>
/// Struct giving an amount together with type and flavor strings for a crafting need.
/// </summary>
public struct CraftRequirement
{
	public int amount;

	public string type;

	public string flavor;
}
