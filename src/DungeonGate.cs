/*
 * Keeps a dungeon gate's open flag in custom data and broadcasts it from the server. On each
 * visible frame it makes the animation and solidity match the flag: open means passable, locked
 * means solid.
 */
using Lidgren.Network;

[Factory("Placeables", "DungeonGate")]
public class DungeonGate : PlaceableScript
{
    public bool Open
    {
        get
        {
            bool value = false;
            if (!placeable.customData.get<bool>("open", out value))
            {
                return false;
            }
            return value;
        }
        set
        {
            placeable.customData.set("open", value);
            if (gc.net.IsServer)
            {
                NetOutgoingMessage outMessage = gc.net.CreateMessage();
                outMessage.Write(value);
                placeable.SendMessage(outMessage, false);
            }
        }
    }

    public override void OnPostLoad()
    {
        // Starts solid so the gate blocks until the state below says otherwise.
        placeable.Solid = true;

        if (Open)
        {
            UnlockDoor();
        }
        else
        {
            LockDoor();
        }
    }

    public override void OnVisibleUpdate()
    {
        if (Open)
        {
            UnlockDoor();
        }
        if (!Open)
        {
            LockDoor();
        }
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        // Going through the setter stores the value in custom data, where the next OnVisibleUpdate
        // picks it up.
        Open = msg.ReadBoolean();
        msg.ReadPadBits();
    }

    private void LockDoor()
    {
        // Comparing with the current animation lets OnVisibleUpdate call this every frame without
        // rewinding the animation or resetting Solid each time.
        if (placeable.currentAnimation != placeable.animations["locked"])
        {
            placeable.Solid = true;
            placeable.currentAnimation = placeable.animations["locked"];
            placeable.currentAnimation.rewind();
        }
    }

    private void UnlockDoor()
    {
        if (placeable.currentAnimation != placeable.animations["open"])
        {
            placeable.Solid = false;
            placeable.currentAnimation = placeable.animations["open"];
            placeable.currentAnimation.rewind();
        }
    }
}
