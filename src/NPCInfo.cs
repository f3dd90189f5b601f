/// <summary>
/// Struct combining NPCData, an int state and a CustomData value.
/// </summary>
public struct NPCInfo
{
	public NPCData data;

	public int state;

	public CustomData customData;
}
