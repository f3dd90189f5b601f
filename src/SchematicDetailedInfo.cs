/// <summary>
/// Schematic name, max count, science XP cost, station and result layouts, and requirements.
/// </summary>
public struct SchematicDetailedInfo
{
	public string name;
	public int maxCount;
	public int scienceXPCost;

	public ElementLayoutInfo requiredStationInfo;
	public ElementLayoutInfo resultItemInfo;
	public CraftRequirement[] requirements;
}
