/// <summary>
/// Item processor events: Open, Close, AddOutputItem and NewOutput.
/// </summary>
public enum ItemProcessorEvent
{
	Open,
	Close,
	AddOutputItem,
	NewOutput
}
