/// <summary>
/// Struct holding a category's rank, last, next and current XP, a tooltip, and an array of markers.
/// </summary>
public struct KnowledgeInfo
{
	public string category;

	public int rank;

	public int lastXP;

	public int nextXP;

	public int currentXP;

	public ElementLayoutInfo tooltip;

	public KnowledgeMarkerInfo[] markers;
}
