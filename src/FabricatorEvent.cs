/// <summary>
/// Fabricator events Open, AddOutputItem and TakeItems, numbered 0 to 2.
/// </summary>
public enum FabricatorEvent
{
	Open,
	AddOutputItem,
	TakeItems
}
