/*
 * Scripts a door whose locked state is kept in the placeable's custom data and sent from the
 * server to clients by network message. A locked door cannot be activated and does not open, but
 * it can still close. Opening and closing animations and sounds play only for the local player's
 * own entry and exit, and again when a lock message arrives.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Placeables", "TutorialDoor")]
public class TutorialDoor : PlaceableScript
{
    public TutorialDoor()
        : base()
    {

    }

    public bool Locked
    {
        get
        {
            bool ret = false;
            // A missing key reads as unlocked.
            if(!placeable.customData.get<bool>("esuu.fs.plc.t.td.locked", out ret))
            {
                return false;
            }

            return ret;
        }
        set
        {
            placeable.customData.set("esuu.fs.plc.t.td.locked", value);

            // Only the server sends the change. A client that applies a received value through
            // this setter updates its local data without sending it on.
            if (gc.net.IsServer == true)
            {
                NetOutgoingMessage msg = gc.net.CreateMessage();

                // The write order (bool, then pad bits) must match the read order in
                // OnReceiveMessage.
                msg.Write(value);
                msg.WritePadBits();

                this.placeable.SendMessage(msg, false);
            }
        }
    }


    public override bool CanActivate()
    {
        return !Locked;
    }

    public override void OnActivate(PlayerEntity activator)
    {

    }

    public override void OnPlayerEnter(PlayerEntity player)
    {
        if (this.Locked == true)
        {
            return;
        }

        if (player == EGame.i.getLocalPlayer())
        {
            // The animation check keeps an opening already playing from being restarted along with
            // its sound.
            if (this.placeable.animations.ContainsKey("opening"))
            {
                if (this.placeable.currentAnimation != this.placeable.animations["opening"])
                {
                    this.placeable.currentAnimation = this.placeable.animations["opening"];
                    this.placeable.currentAnimation.rewind();
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("esuu.fs.uw.lw.tut.td.tdso"), true);
                }
            }
        }
    }

    public override void OnPlayerExit(PlayerEntity player)
    {
        // Exit does not check Locked, so a locked door still plays its closing animation.
        if (player == EGame.i.getLocalPlayer())
        {
            if (this.placeable.animations.ContainsKey("closing"))
            {
                if (this.placeable.currentAnimation != this.placeable.animations["closing"])
                {
                    this.placeable.currentAnimation = this.placeable.animations["closing"];
                    this.placeable.currentAnimation.rewind();
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("esuu.fs.uw.lw.tut.td.tdsc"), true);
                }
            }
        }
    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        // Assigning through the property stores the value locally; on a client no further message
        // is sent.
        this.Locked = msg.ReadBoolean();
        msg.ReadPadBits();

        // The closing animation and sound play whatever value was received, unlocked included.
        if (this.placeable.animations.ContainsKey("closing"))
        {
            if (this.placeable.currentAnimation != this.placeable.animations["closing"])
            {
                this.placeable.currentAnimation = this.placeable.animations["closing"];
                this.placeable.currentAnimation.rewind();
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("esuu.fs.uw.lw.tut.td.tdsc"), true);
            }
        }
    }
}
