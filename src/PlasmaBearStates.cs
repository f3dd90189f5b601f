/// <summary>
/// Names of the plasma bear's move-loop and blast states.
/// </summary>
public static class PlasmaBearStates
{
	public const string Loop  = "PlasmaBearMoveLoop";
	public const string Blast = "PlasmaBearBlast";
}
