/// <summary>
/// Link state changes, with Unchanged as the last value, 4.
/// </summary>
public enum LinkStateChange
{
	Linked,
	Unlinked,
	Powered,
	Unpowered,
	Unchanged
}
