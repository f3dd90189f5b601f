/// <summary>
/// Node and link messages for adding, removing, linking, unlinking and power changes.
/// </summary>
public enum PIOSMessage
{
	AddNode,
	RemoveNode,
	Link,
	Unlink,
	NodePowered,
	NodeUnpowered,
	LinkPowered,
	LinkUnpowered
}
