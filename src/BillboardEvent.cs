/// <summary>
/// Billboard events with explicit values: Added 0, Remove 1, Accept 2.
/// </summary>
public enum BillboardEvent
{
	Added = 0,
	Remove = 1,
	Accept = 2
}
