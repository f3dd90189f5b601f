/// <summary>
/// Four states in declared order, Spawn at 0 through Exit at 3.
/// </summary>
public enum SkiffState {
	Spawn,
	HoverDown,
	Idle,
	Exit
}
