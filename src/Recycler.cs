/// <summary>
/// Recycler placeable script; its activate and exit handlers return early unless the player is
/// local.
/// </summary>
[Factory("Placeables", "Recycler")]
public class Recycler : PlaceableScript {
    
    public override void OnActivate(PlayerEntity activator)
    {
        if (activator != EGame.i.getLocalPlayer()) return;
    }

    public override void OnPlayerExit(PlayerEntity player) {
        if (player != EGame.i.getLocalPlayer()) return;
    }
}
