/*
 * A one-way dungeon lever. The host switches it on, tells clients with a one-byte message, and
 * asks the dungeon manager to pass an OpenGates message up from the lever's room. Clients only
 * record the switch and show it.
 */
using System;
using Lidgren.Network;

[Factory("Placeables", "DungeonLever")]
public class DungeonLever : PlaceableScript
{
    private bool activated = false;

    public override bool CanActivate()
    {
        return true;
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        msg.ReadByte(); //Activator Connection
        // Nothing resets this flag, so once on, the lever stays on.
        activated = true;
    }

    public override void OnVisibleUpdate()
    {
        // The animation check keeps the on animation from rewinding every frame.
        if (activated && placeable.currentAnimation != placeable.animations["on"])
        {
            placeable.currentAnimation = placeable.animations["on"];
            placeable.currentAnimation.rewind();
        }
    }

    public override void OnActivate(PlayerEntity activator)
    {
        if (gc.net.IsClient) return;

        EdgeAlternateWorld world = placeable.world as EdgeAlternateWorld;
        if (world == null)
        {
            return;
        }

        placeable.currentAnimation = placeable.animations["on"];
        placeable.currentAnimation.rewind();

        if (gc.net.IsServer)
        {
            NetOutgoingMessage toAll = gc.net.CreateMessage(1);
            toAll.Write((byte)0);   //Activator connection (for future use)
            placeable.SendMessage(toAll, false);
        }

        //Open all gates in the world
        EGame.i.getOverworld().dungeonManager.SendRoomMessageUpwards(world.dungeonID, world.roomID, "OpenGates");
    }
}
