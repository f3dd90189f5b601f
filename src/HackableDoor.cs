/*
 * Placeable door that opens when a hacking minigame is won or a predefined event activates it. The
 * open state is kept in the placeable's custom data under "open", and updateDoor matches the
 * animation and solidity to that state. A local player who wins the hack sends the
 * hacked-placeable game event, opens the door and sends a network message. OnReceiveMessage does
 * the same two steps on the receiving side. Saving and loading keep the flag and solidity in step.
 */
using UnityEngine;
using Lidgren.Network;
using Coherent.UI.Binding;

[FactoryAttribute("Placeables", "HackableDoor")]
public class HackableDoor : PlaceableScript
{
    public override void OnInit()
    {
        updateDoor();
    }

    public override void OnPredefinedEventActivate(PredefinedEvent evt)
    {
        SetDoorState(true);
    }

    public override void OnPredefinedEventDeactivate(PredefinedEvent evt)
    {
        SetDoorState(false);
    }

    /// <summary>
    /// The state is stored before the sound choice, because updateDoor changes Solid: a closed door
    /// plays the deactivate sound and an open one the activate sound.
    /// </summary>
    void SetDoorState(bool open)
    {
        IsOpen = open;
        updateDoor();
        if (placeable.Solid && placeable.data.deactivateSound != string.Empty)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(placeable.data.deactivateSound), placeable.GetPosition());
        }
        if (!placeable.Solid && placeable.data.activateSound != string.Empty)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(placeable.data.activateSound), placeable.GetPosition());
        }
    }

    public override void OnActivate(PlayerEntity activator)
    {
        // Only a closed door, activated by the local player, can start the hack.
        if (IsOpen)
            return;

        if (activator != EGame.i.getLocalPlayer())
            return;

        PredefinedEvent scriptEvent = placeable.world.predefinedEventManager.GetPredefinedEvent(placeable.area[0].x, placeable.area[0].y);
        int minDifficulty = 1;
        int timeout = 30;

        // With a predefined event on the door's first tile, the door can be hacked only when the
        // event's current stage is a hack script naming this door, and that script sets the
        // difficulty and time. With no event, defaults of 1 and 30 apply.
        if (scriptEvent != null)
        {
            EventHackPlaceables hackScript = (scriptEvent.getCurrentStageScript() as EventHackPlaceables);

            if (hackScript != null && hackScript.GetHackName() == placeable.NameTag)
            {
                minDifficulty = hackScript.GetHackDifficulty();
                timeout = hackScript.getHackTime();
            }
            else
                return;
        }

        // The minigame UI runs only on the side that is not the server.
        if (gc.net.IsServer)
            return;

        HackingGameUIAPI.StartGame(minDifficulty, timeout, delegate(bool success)
        {
            if (success)
            {
                placeable.world.predefinedEventManager.SendGameEvent(placeable.area[0].x, placeable.area[0].y, PredefinedEventGameEvents.HackedPlaceable, placeable);

                SetDoorState(true);

                // The message body is a single byte; the receiving side does not read it, since
                // getting a message means the door was hacked.
                NetOutgoingMessage msg = gc.net.CreateMessage((byte)0);
                placeable.SendMessage(msg, true);
            }
        });
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        placeable.world.predefinedEventManager.SendGameEvent(placeable.area[0].x, placeable.area[0].y, PredefinedEventGameEvents.HackedPlaceable,placeable);
        
        SetDoorState(true);
    }

    void updateDoor()
    {
        // Solid is always the inverse of the open flag, and the new animation is rewound so it
        // plays from the start.
        if (!IsOpen)
        {
            placeable.currentAnimation = placeable.animations["close"];
            placeable.Solid = !IsOpen;
            placeable.currentAnimation.rewind();
        }
        else
        {
            placeable.currentAnimation = placeable.animations["open"];
            placeable.Solid = !IsOpen;
            placeable.currentAnimation.rewind();
        }
    }

    /// <summary>
    /// Only the solidity is restored here; the animation follows when OnWorldReady calls
    /// updateDoor.
    /// </summary>
    public override void OnPostLoad()
    {
        bool open = false;
        if (placeable.customData.get<bool>("open", out open))
        {
            placeable.Solid = !open;
        }
    }

    public override void OnPreSave()
    {
        // The open flag is written from solidity, so the saved state matches what the door blocks.
        if (EGame.i != null)
            placeable.customData.set("open", !placeable.Solid);
    }

    public bool IsOpen
    {
        get
        {
            // A missing "open" entry counts as closed.
            bool open = false;
            bool success = placeable.customData.get<bool>("open", out open);
            
            if(success == false)
                return false;
            
            return open;
        }

        set
        {
            placeable.customData.set("open", value);
        }
    }

    public override void OnWorldReady()
    {
        updateDoor();
    }
}
