/// <summary>
/// Four states, Silent, BuildUp, Attack and Dead, numbered 0 to 3.
/// </summary>
public enum DJPenStates
{
	Silent,
	BuildUp,
	Attack,
	Dead
}
