/// <summary>
/// Pairs an integer ID with an element layout tooltip.
/// </summary>
public struct ToolTipHash
{
	public int ID;
	public ElementLayoutInfo tooltip;
}
