/// <summary>
/// Keeps its player and, in Update, returns early until the one-second timer expires, then re-arms
/// it.
/// </summary>
public class PlayerEventManager
{
    PlayerEntity playerEntity;
    Timer updateTick = new Timer(1);    //1 second

    public PlayerEventManager(PlayerEntity player)
    {
        playerEntity = player;
    }

    public void Update()
    {
        if (!updateTick.expired())
            return;

        updateTick.reset();
    }

}
