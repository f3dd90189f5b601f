using System.Linq;
using LitJson;
using UnityEngine;

// a holder for items that the user can move items into while it is open
[Factory("Placeables", "Chest")]
public class Chest : PlaceableScript {

    public Sack sack;

    private PlayerEntity opener;
    private bool locked;
    private AnimationEffect lockFX;

    /// <summary>
    /// Setting an opener locks the chest and clearing it unlocks it, so CanActivate refuses
    /// everyone else while it is held.
    /// </summary>
    public PlayerEntity Opener {
        get { return opener; }
        set { opener = value; SetLocked(opener != null); }
    }

    public Chest() : base() {
    }

    /**
     * Creates the chest's sack and shows the number of slots set in the chest data.
     * */
    public override void OnInit() {
        // The sack always has 65 slots; only the count from ChestData is made visible.
        sack = new Sack(65);
        sack.SetVisibleSlots(((ChestData)placeable.data).slots);
    }

    public override bool CanActivate() {
        return !locked;
    }

    /// <summary>
    /// Offline, the chest opens at once. A network client does nothing and waits for the server.
    /// The server gives the chest to the first activator only.
    /// </summary>
    public override void OnActivate(PlayerEntity activator) {
        if(!gc.net.IsClient && !gc.net.IsServer)
        {
            Opener = activator;
            Open(); // the client logic
        } else {
            if (gc.net.IsClient) {
                return;
            }
            if(gc.net.IsServer) {
                if(Opener != null) {
                    // Anyone but the holder is told who has it open; the holder activating again
                    // does nothing.
                    if(Opener != activator) activator.playerLink.SendLockedMessage(LockedMessages.Chest, opener);
                    return;
                } else Opener = activator;
            }
            if(gc.net.IsServer) activator.playerLink.OpenChest(this);
            // Only the server gets this far, because clients returned above.
            activator.Container.SetActiveChest(this); // set the active chest whether you are server or a listen server
        }
    }

    public override void OnReceiveMessage(Lidgren.Network.NetIncomingMessage msg) {
        // Reads the same bool and padding that SetLocked writes, in the same order.
        var locked = msg.ReadBoolean();
        msg.ReadPadBits();
        SetLocked(locked);
    }

    /// <summary>
    /// The server sends the new state to clients before applying it locally. The lock effect is
    /// created only once and is marked done on unlock.
    /// </summary>
    public void SetLocked(bool newLocked) {
        if(gc.net.IsServer) {
            var msg = gc.net.CreateMessage(0);
            msg.Write(newLocked);
            msg.WritePadBits(); // all messages either start with bool or nothing so always pad
            placeable.SendMessage(msg, false);
        }
        if(!newLocked) {
            if(lockFX != null) {
                lockFX.done = true;
                lockFX = null;
            }
        } else {
            if(lockFX == null)
            {
                lockFX = new AnimationEffect(.5f, -1, "animations_placeables/chest_lock", 32, 32, .11f, new int[] {0,1,2,3}, true);
                placeable.effects.addEffect(EffectDepth.Last, lockFX);
            }
        }
        locked = newLocked;
    }

    public override void OnUpdate() {
        if (Opener == null) return; // don't bother checking if nobody has the chest open
        // If the opener has left its world, the lock is released without Close.
        if (!Opener.EOSWorld.entities.Contains(Opener)) {
            Opener = null; // your no longer in this world!
            return;
        }
        if (Opener.currentWorld != placeable.world) {
            // Close runs before Opener is cleared, because on the server it uses opener to send
            // the close message.
            Close();
            Opener = null;
            return;
        }
        // The chest also closes when the opener is more than 5 units from its middle.
        if (Vector2.Distance(opener.pos, placeable.Middle) > 5) {
            Close();
            Opener = null;
        }
        
    }

    /**
     * Client function only.
     * */
    public void Open() {
        EGame.i.getLocalPlayer().Container.ClearActiveChest();
        EGame.i.getLocalPlayer().Container.SetActiveChest(this);
        ChestUIAPI.OpenChest(sack);
        if (placeable.data.activateSound != string.Empty) {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(placeable.data.activateSound), placeable.GetPosition());
        }
    }
    /**
     * Releases the chest when offline, or sends the close request for the local player.
     * */
    public void SendClose() {
        // Offline, this releases the lock and plays the sound. A connected server does nothing
        // here.
        if (!gc.net.IsConnected && opener != null) {
            Opener = null;
            if (placeable.data.deactivateSound != string.Empty) {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(placeable.data.deactivateSound), placeable.GetPosition());
            }
        }
        if (!gc.net.IsClient) return;
        // The chest is identified by the x of area[0], the y of area[1] and the world id.
        // Coordinates are cast to ushort, so values above 65535 wrap.
        EGame.i.getLocalPlayer().playerLink.CloseChest((ushort)placeable.area[0].x, (ushort)placeable.area[1].y, placeable.world.worldID);
    }

    /**
     * Closes the chest for its opener on the server, or the chest UI otherwise.
     * */
    public void Close() {
        if (gc.net.IsServer) {
            if (opener != null)
                opener.playerLink.CloseChest((ushort)placeable.area[0].x, (ushort)placeable.area[1].y, placeable.world.worldID);
        } else {
            ChestUIAPI.CloseChest(sack);
        }
        if (placeable.data.deactivateSound != string.Empty) {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(placeable.data.deactivateSound), placeable.GetPosition());
        }
    }

    public override void OnPreSave() {
        // Old keys are cleared first, so a slot emptied since the last save is not restored. Only
        // non-empty slots are written, as "item_" plus the index.
        placeable.customData.empty();
        for (int i = 0; i < sack.Count; i++) {
            if (!sack[i].isEmpty())
                placeable.customData.add("item_" + i, sack[i]);
        }
    }

    public override void OnPostLoad() {
        for (int i = 0; i < sack.Count; i++) {
            Item item = null;
            // Slots with no saved key keep their current contents.
            if (placeable.customData.get("item_" + i, out item))
            {
                sack[i].Set(item, false);
            }
        }
    }

    public override bool CanRemove(PlayerEntity remover) {
        // Every slot is checked, including those beyond the visible count. A chest holding any
        // item can't be removed.
        for (int i = 0; i < sack.Count; i++) {
            if (!sack[i].isEmpty())
                return false;
        }
        if (!gc.net.IsServer)
            ChestUIAPI.CloseChest(sack); // if you were looking
        return true;
    }
    public int GetVisibleSlots() {
        return ((ChestData)placeable.data).slots;
    }
}


/**
 * Defines the size of the chest.
 * */
[Factory("Tangibles", "chest")]
public class ChestData : PlaceableData {
    public int slots = 32;

    public ChestData(JsonData data) : base(data) {
        // If "slots" is missing, the count falls back to 32.
        if (!TangibleData.getInt(data, "slots", out slots))
            slots = 32;
        needUpdate = true;
    }
}
