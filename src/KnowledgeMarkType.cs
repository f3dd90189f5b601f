/// <summary>
/// Marker states Unmarked, MarkedNoDesc, MarkWithDesc and RankUp, numbered 0 to 3.
/// </summary>
public enum KnowledgeMarkType
{
	Unmarked,
	MarkedNoDesc,
	MarkWithDesc,
	RankUp
}
