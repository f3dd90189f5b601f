/*
 * Drives a door placed inside dungeon rooms. Its locked state lives in the placeable's custom data
 * and is broadcast by the server. When the door is unlocked, a trigger or activation on the host
 * side hands the player to the dungeon manager, which moves them through the door identified by
 * its name tag. Player enter and exit switch between open and locked animations with sounds for
 * the local player only, and door 0 shows an animated arrow marker.
 */
using System;
using Lidgren.Network;
using UnityEngine;

[Factory("Placeables", "DungeonDoor")]
public class DungeonDoor : PlaceableScript
{
    private AnimationEffect arrowIndicator;

    public override void OnPostLoad()
    {
        // The arrow animation is created once here and afterwards only has its visibility toggled,
        // by OnVisibleUpdate.
        arrowIndicator = new AnimationEffect(0.5f, -1, "Animation/Dungeon/dungeon_exit", 32, 32, 0.1f, new int[] { 0, 1, 2, 3 }, true);
        placeable.effects.addEffect(EffectDepth.Last, arrowIndicator);
    }

    public bool Locked
    {
        get
        {
            bool value = false;
            // A door with no "locked" entry counts as unlocked.
            if (!placeable.customData.get<bool>("locked", out value))
            {
                return false;
            }
            return value;
        }
        set
        {
            placeable.customData.set("locked", value);
            // Only the server broadcasts, so on any other peer the setter just stores the value.
            if (gc.net.IsServer)
            {
                NetOutgoingMessage outMessage = gc.net.CreateMessage();
                outMessage.Write(value);
                outMessage.WritePadBits();
                placeable.SendMessage(outMessage, false);
            }
        }
    }

    public byte DoorID
    {
        get
        {
            if (placeable.NameTag == null || placeable.NameTag == string.Empty)
            {
                return 0;
            }
            // The ID is the text after the first underscore; a name tag of door_3 gives 3, and an
            // empty or missing tag gives 0.
            byte value = byte.Parse(placeable.NameTag.Split('_')[1]);
            return value;
        }
    }

    public override void OnTrigger(PlayerEntity activator)
    {
        if (Locked) return;
        // Clients stop here, so only the host side moves the player through the dungeon manager.
        if (gc.net.IsClient) return;

        EdgeAlternateWorld world = placeable.world as EdgeAlternateWorld;
        if (world == null)
        {
            return;
        }

        EGame.i.getOverworld().dungeonManager.EnterDungeonRoomViaDoor(world.dungeonID, world.roomID, DoorID, activator);
    }

    public override bool CanActivate()
    {
        return !Locked;
    }

    public override void OnActivate(PlayerEntity activator)
    {
        if (Locked) return;
        if (gc.net.IsClient) return;

        EdgeAlternateWorld world = placeable.world as EdgeAlternateWorld;
        if (world == null)
        {
            return;
        }

        EGame.i.getOverworld().dungeonManager.EnterDungeonRoomViaDoor(world.dungeonID, world.roomID, DoorID, activator);
    }

    public override void OnPlayerEnter(PlayerEntity player)
    {
        if (Locked) return;

        // Only the local player's approach animates the door, and the check against the current
        // animation keeps it from rewinding and replaying the sound while already open.
        if (player == EGame.i.getLocalPlayer() && placeable.animations.ContainsKey("open") && placeable.currentAnimation != placeable.animations["open"])
        {
            placeable.currentAnimation = placeable.animations["open"];
            placeable.currentAnimation.rewind();
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("kr76vo5f"), true);
        }
    }

    public override void OnPlayerExit(PlayerEntity player)
    {
        if (player == EGame.i.getLocalPlayer() && placeable.animations.ContainsKey("locked") && placeable.currentAnimation != placeable.animations["locked"])
        {
            placeable.currentAnimation = placeable.animations["locked"];
            placeable.currentAnimation.rewind();
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("101-n5a8"), true);
        }
    }

    public override void OnVisibleUpdate()
    {
        arrowIndicator.visible = (DoorID == 0);
    }

    public override string GetHoverText()
    {
        EdgeAlternateWorld world = placeable.world as EdgeAlternateWorld;
        if (world == null)
        {
            return "Exit Dungeon";
        }

        return "Exit Room";
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        //Sync locked state
        Locked = msg.ReadBoolean();
        msg.ReadPadBits();

        if (placeable.animations.ContainsKey("locked") && placeable.currentAnimation != placeable.animations["locked"])
        {
            placeable.currentAnimation = placeable.animations["locked"];
            placeable.currentAnimation.rewind();
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("101-n5a8"), true);
        }
    }
}
