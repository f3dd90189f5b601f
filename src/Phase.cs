// rift phases: a rift starts in phase 1 (Rift.cs)
public enum Phase
{
	Opening = 1,
	Stable,
	Removed
}
