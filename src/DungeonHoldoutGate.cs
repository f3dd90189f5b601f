using Lidgren.Network;

[Factory("Placebles", "DungeonHoldoutGate")]
public class DungeonHoldoutGate : PlaceableScript
{
}
