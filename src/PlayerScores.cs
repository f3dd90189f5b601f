/// <summary>
/// Pairs a player with an integer score.
/// </summary>
class PlayerScores
{
    public PlayerEntity player;
    public int score;
}
