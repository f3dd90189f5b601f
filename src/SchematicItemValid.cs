/// <summary>
/// Records an info string together with an integer slot and count.
/// </summary>
public struct SchematicItemValid
{
	public string info;

	public int slot;

	public int count;
}
