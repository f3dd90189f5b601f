/// <summary>
/// Couples predefined event data with a Point position and a Point size.
/// </summary>
public struct PredefinedEventDefinition
{
	public PredefinedEventData data;
	public Point position;
	public Point size;
}
