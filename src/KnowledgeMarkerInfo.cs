/// <summary>
/// Struct pairing a percentage float with a tooltip layout.
/// </summary>
public struct KnowledgeMarkerInfo
{
	public float percentage;

	public ElementLayoutInfo tooltip;
}
