/// <summary>
/// Carries the PawnData that Pawn.LoadSettings reads when a pawn spawns.
/// </summary>
public class PawnSettings : EntitySettings {
    public PawnData pawnData;
}
