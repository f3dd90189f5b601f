/*
 * Registers a placeable type that uses the base script behaviour unchanged.
 */
using Lidgren.Network;

[Factory("Placeables", "DungeonHoldoutGate")]
public class DungeonHoldoutGate : PlaceableScript
{
}
