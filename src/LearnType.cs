/// <summary>
/// Learning kinds SchematicItem, Upgrade and Research, numbered 0 to 2.
/// </summary>
public enum LearnType
{
	SchematicItem,
	Upgrade,
	Research
}
