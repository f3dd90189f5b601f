/*
 * Runs a powered pad placeable that takes dungeon items and turns them into an entry point to a
 * dungeon. The dungeon's runtime id, its database unique id and its remaining lifetime live in
 * placeable.customData. The server or an unconnected game creates and expires dungeons and
 * broadcasts changes, while clients forward Apply and Activate requests as tagged messages that
 * OnReceiveMessage dispatches. On the client, a skiff creature is animated by a small state
 * machine in OnVisibleUpdate and SetState, which is keyed off whether DungeonID is non-zero.
 */
using System;
using UnityEngine;
using Lidgren.Network;

[Factory("Placeables", "SkiffPad")]
public class SkiffPad : PlaceableScript
{
    /// <summary>
    /// Resolved database record for the current dungeon; it is null while none is set, and OnUpdate
    /// re-resolves it from DungeonUUID when it is missing.
    /// </summary>
    public DungeonData dungeonData;

    /// <summary>
    /// Runtime id of the dungeon in the overworld's dungeon manager; 0 means no dungeon, which
    /// Activate, SpawnSkiff, OnVisibleUpdate and OnUpdate all test.
    /// </summary>
    public ushort DungeonID
    {
        get
        {
            ushort returnData = 0;
            placeable.customData.get<ushort>(CustomData.DungeonID, out returnData);
            return returnData;
        }
        set
        {
            placeable.customData.set(CustomData.DungeonID, value);

            if (gc.net.IsServer)
            {
                // On the server each change is broadcast as a tag byte followed by the ushort, 3
                // bytes in all, which OnReceiveMessage reads back in the same order.
                NetOutgoingMessage writeMessage = gc.net.CreateMessage(3);
                writeMessage.Write((byte)SkiffPadMessage.DungeonID);
                writeMessage.Write(value);
                placeable.SendMessage(writeMessage, true);
            }
        }
    }

    /// <summary>
    /// Remaining time of the dungeon: the server copies it from Dungeon.lifeTime, and clients count
    /// it down locally in OnUpdate.
    /// </summary>
    public float LifeTime
    {
        get
        {
            float returnData = 0;
            placeable.customData.get<float>(CustomData.Lifetime, out returnData);
            return returnData;
        }
        set
        {
            placeable.customData.set(CustomData.Lifetime, value);

            // Every assignment, including the per-update copy in OnUpdate, refreshes the skiff
            // panel when a UI exists; with no dungeonData the panel gets an empty SkiffInfo.
            if (UIManager.v != null)
            {
                SkiffInfo info = new SkiffInfo();
                if (dungeonData != null)
                {
                    info.name = dungeonData.name;
                    info.desc = dungeonData.desc;
                    info.lifeTime = value;
                }

                UIManager.SendPlaceableMessage(placeable, "UpdateSkiffInfo", info);
            }
        }
    }

    public uint DungeonUUID
    {
        get
        {
            uint returnData = 0;
            placeable.customData.get<uint>(CustomData.DungeonUUID, out returnData);
            return returnData;
        }
        set
        {
            DungeonData newDungeonData = EGame.i.getDatabase().getTangible<DungeonData>(value);
            // Server and unconnected games create the dungeon; a client only resolves its local
            // dungeonData and leaves customData unchanged.
            if (gc.net.IsClient == false)
            {
                if (newDungeonData != null)
                {
                    // Expire old dungeon
                    if (DungeonID != 0)
                    {
                        Dungeon oldDungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(DungeonID);
                        if (oldDungeon != null)
                            oldDungeon.expired = true;
                    }

                    // Create new dungeon
                    EGame.i.getOverworld().dungeonManager.CreateDungeon(newDungeonData.guid, (ushort dungeonID) =>
                        {
                            // The callback receives the new runtime id and sets all the pad state
                            // here, so until it runs, DungeonID and the stored UUID still hold
                            // their previous values.
                            Dungeon newDungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(dungeonID);
                            // Assigning through the properties makes the DungeonID setter
                            // broadcast the id and the LifeTime setter refresh the UI.
                            DungeonID = dungeonID;
                            LifeTime = newDungeon.lifeTime;
                            dungeonData = newDungeonData;
                            // Written straight to customData rather than through this property,
                            // because the setter would start another dungeon.
                            placeable.customData.set(CustomData.DungeonUUID, dungeonData.uniqueID);

                            // Send off new dungeon data
                            if (gc.net.IsServer)
                            {
                                // 5 bytes: a tag byte plus a four-byte float; the UUID message
                                // below is sized the same way for its uint.
                                NetOutgoingMessage writeMessage = gc.net.CreateMessage(5);
                                writeMessage.Write((byte)SkiffPadMessage.LifeTime);
                                writeMessage.Write(LifeTime);
                                placeable.SendMessage(writeMessage, true);
                            }

                            // Send off new dungeon id
                            if (gc.net.IsServer)
                            {
                                NetOutgoingMessage writeMessage = gc.net.CreateMessage(5);
                                writeMessage.Write((byte)SkiffPadMessage.DungeonUUID);
                                // Sends the setter's own value; clients pass it back into this
                                // property to resolve their dungeonData.
                                writeMessage.Write(value);
                                placeable.SendMessage(writeMessage, true);
                            }
                        }, null);
                }
                else
                {
                    // An id that names no DungeonData clears the pad, and the stored UUID is left
                    // as it was.
                    DungeonID = 0;
                    dungeonData = null;
                }
            }
            else
            {
                dungeonData = newDungeonData;
            }
        }
    }

    /// <summary>
    /// Clients forward the item as a tag byte followed by its serialization; the server or an
    /// unconnected game sets DungeonUUID directly, which starts dungeon creation.
    /// </summary>
    public void Apply(Item item)
    {
        if (gc.net.IsClient)
        {
            NetOutgoingMessage netMessage = gc.net.CreateMessage(0);
            netMessage.Write((byte)SkiffPadMessage.Apply);
            item.Send(netMessage);
            placeable.SendMessage(netMessage, false);
        }
        else
        {
            DungeonUUID = item.getTangibleData().uniqueID;
        }

        // The UI is refreshed from the applied item at once, so the name and description show
        // before any reply; LifeTime here is still the pad's current value.
        if (UIManager.v != null)
        {
            DungeonData dungeonData = item.getTangibleData() as DungeonData;
            SkiffInfo info = new SkiffInfo();
            if (dungeonData != null)
            {
                info.name = dungeonData.name;
                info.desc = dungeonData.desc;
                info.lifeTime = LifeTime;
            }

            UIManager.SendPlaceableMessage(placeable, "UpdateSkiffInfo", info);
        }

        // Example: an item with 3 charges drops to 2, while one with a single charge is emptied
        // instead of going to 0.
        if (item.Charges == 1)
            item.Empty(true);
        else item.Charges--;
    }

    public override string GetHoverText()
    {
        if (placeable.IsPowered() == false)
            return placeable.data.name + " (No Power)";
        return placeable.data.name;
    }

    /// <summary>
    /// Does nothing without power, without a dungeon (DungeonID 0) or without a player, and only
    /// the power case shows a banner.
    /// </summary>
    public void Activate(PlayerEntity player)
    {
        if (placeable.IsPowered() == false)
        {
            BannerTextUIAPI.AddCenterBannerText(placeable.data.name + " (No Power)", "The spell needs power before it can be activated!");
            return;
        }

        if (DungeonID == 0)
            return;

        if (player == null)
            return;

        // Clients send the player's unique id; the receiver turns it back into a PlayerEntity in
        // OnReceiveMessage and runs this method again.
        if (gc.net.IsClient)
        {
            NetOutgoingMessage writeMessage = gc.net.CreateMessage(3);
            writeMessage.Write((byte)SkiffPadMessage.Activate);
            writeMessage.Write(player.info.uniqueID);
            placeable.SendMessage(writeMessage, false);
        }
        else
        {
            // Records this pad on the player before handing the player to the dungeon manager.
            player.homeSkiff = this;
            EGame.i.getOverworld().dungeonManager.EnterDungeon(DungeonID, player);
        }
    }

    public override bool CanActivate()
    {
        return true;
    }

    public override void OnTrigger(PlayerEntity activator)
    {
    }

    /// <summary>
    /// Item held in the feeder UI slot; OnActivate binds the slot to it, and the "Feed" GUI message
    /// applies whatever it holds.
    /// </summary>
    Item skiffFeed = Item.ItemEmpty;
    public override void OnActivate(PlayerEntity activator)
    {
        if (placeable.CanActivate() == false)
            return;

        // Only the local player standing in this placeable gets the panel, so a remote player
        // activating it changes nothing on this machine.
        if (activator == EGame.i.getLocalPlayer() && activator.occupyingPlaceables.Contains(this.placeable))
        {
            ItemSlot.SetSlotsItem(GameSlot.SkiffPad_Feeder, skiffFeed);
            ItemSlot.SetSlotsValidateTransfer(GameSlot.SkiffPad_Feeder, ValidateDungeonItem);
            
            SkiffInfo info = new SkiffInfo();
            if (dungeonData != null)
            {
                info.name = dungeonData.name;
                info.desc = dungeonData.desc;
                info.lifeTime = LifeTime;
            }

            UIManager.SendPlaceableMessage(placeable, "SkiffPad", info);
        }
    }

    /// <summary>
    /// Transfer rule for the feeder slot: a move is accepted only into an empty slot, from a
    /// non-empty one whose item's tangible data is a DungeonData.
    /// </summary>
    public static bool ValidateDungeonItem(ItemSlot source, ItemSlot dest)
    {
        if (dest.Item.isEmpty() == false) return false;
        if (source.Item.isEmpty()) return false;
        if (source.Item.getTangibleData() == null) return false;

        DungeonData dungeonData = source.Item.getTangibleData() as DungeonData;
        if (dungeonData == null) return false;
        
        return true;
    }

    public override void OnPlayerExit(PlayerEntity player)
    {
        if (player == EGame.i.getLocalPlayer())
            UIManager.SendPlaceableMessage(placeable, "Close");
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        // Warns the local placer when the pad's data names a power node, matching the No Power
        // text used in GetHoverText and Activate.
        if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer())
            BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " (No Power)");
    }

    public override void OnGUIMessage(string message)
    {
        // CanActivate in this class always returns true, so this guard never stops a message.
        if (CanActivate() == false)
            return;

        switch (message)
        {
            case "Feed":
                // Feed is ignored unless the feeder holds a dungeon item, so Apply never receives
                // an empty slot from the UI.
                if (!skiffFeed.isEmpty() && skiffFeed.getTangibleData() is DungeonData)
                {
                    this.Apply(skiffFeed);
                }
                break;

            case "Enter":
                this.Activate(EGame.i.getLocalPlayer());
                break;
        }
    }

	public override void OnReceiveMessage (NetIncomingMessage msg)
	{
        // Every message starts with a SkiffPadMessage tag byte, and the rest must be read in the
        // order the matching sender wrote it.
        SkiffPadMessage skiffPadMessage = (SkiffPadMessage)msg.ReadByte();
        switch (skiffPadMessage)
        {
            case SkiffPadMessage.DungeonID:
                // Assigning through the properties reuses their side effects, so a received
                // LifeTime refreshes the UI and a received UUID resolves dungeonData.
                DungeonID = msg.ReadUInt16();
                break;
            case SkiffPadMessage.DungeonUUID:
                DungeonUUID = msg.ReadUInt32();
                break;
            case SkiffPadMessage.LifeTime:
                LifeTime = msg.ReadSingle();
                break;

            case SkiffPadMessage.Apply:
                {
                    // The item is rebuilt from the message, so the charge change in Apply affects
                    // this new Item.
                    Item item = new Item();
                    item.Receive(msg);
                    Apply(item);
                }
                break;

            case SkiffPadMessage.Activate:
                Activate((PlayerEntity)(object)gc.net.GetNetworkSubject(msg.ReadUInt16()));
                break;
        }
    }

    // Client Skiff
    Skiff skiff;
    /// <summary>
    /// Creature that carries the skiff visuals; skiff is its script, and SpawnSkiff creates both
    /// once.
    /// </summary>
    Creature skiffCreature;

    /// <summary>
    /// Path offsets from placeable.Middle: Spawn moves from spawnFrom to hoverGoal, HoverDown from
    /// hoverGoal to skiffGoal, and Exit from skiffGoal to exitTo.
    /// </summary>
    Vector2 spawnFrom = new Vector2(-30, -20);
    Vector2 hoverGoal = new Vector2(-3.5f, -8f);

    Vector2 skiffGoal = new Vector2(-3.5f, -3.5f);

    Vector2 exitTo = new Vector2(30, -20);

    /// <summary>
    /// Called on every visible update but builds the creature only once; a pad with no dungeon
    /// starts in a hidden Exit, so the skiff stays out of sight.
    /// </summary>
    void SpawnSkiff()
    {
        if (skiff != null)
            return;

        skiffCreature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("PURPLE SKIFF"), placeable.world, 0f, 0f, false);
        skiff = skiffCreature.script as Skiff;

        if (DungeonID != 0)
            SetState(SkiffState.Spawn);
        else SetState(SkiffState.Exit, false);
    }

    void SetState(SkiffState skiffState, bool visible = true)
    {
        // Both loops are stopped first, so only the sound of the new state keeps playing.
        skiff.DoStopLoop("HoverIdle");
        skiff.DoStopLoop("DescendingLoop");

        skiffCreature.visible = visible;

        switch(skiffState)
        {
            case SkiffState.Spawn:
                skiff.DoLoop("HoverIdle");
                skiffCreature.currentAnim = skiffCreature.anims["Flyby"];
                // The timer lengths set the leg durations: 4 for the flyby legs and 2 for the
                // descent.
                skiffMovement.set(4);
                break;
            
            case SkiffState.HoverDown:
                skiff.DoLoop("DescendingLoop");
                skiffCreature.currentAnim = skiffCreature.anims["HoverDown"];
                skiffMovement.set(2);
                break;

            case SkiffState.Idle:
                if (visible)
                    skiff.DoSound("HoverBeginning", true);
                skiffCreature.currentAnim = skiffCreature.anims["Idle"];
                break;

            case SkiffState.Exit:
                if (visible)
                {
                    skiff.DoSound("engineloop_loop02", true);
                    // playFlyaway makes OnVisibleUpdate start HoverIdle once soundTimer expires,
                    // after the engine sound.
                    soundTimer.set(2.270999908447266f);
                    playFlyaway = true;
                }
                skiffCreature.currentAnim = skiffCreature.anims["Flyby"];
                skiffMovement.set(4);
                break;
        }

        this.skiffState = skiffState;
    }

    bool playFlyaway = false;
    Timer skiffMovement = new Timer(5);
    SkiffState skiffState = SkiffState.Spawn;

    Timer soundTimer = new Timer(1);
    Timer clientTickTimer = new Timer(1);

    public override void OnVisibleUpdate()
    {
        SpawnSkiff();
        if (playFlyaway && soundTimer.expired() && skiffState == SkiffState.Exit)
        {
            playFlyaway = false;
            skiff.DoLoop("HoverIdle");
        }

        switch (skiffState)
        {
            case SkiffState.Spawn:
                // The timer's ratio drives the lerp, and its expiry hands over to the next leg:
                // Spawn, then HoverDown, then Idle.
                skiffCreature.pos = placeable.Middle + Vector2.Lerp(spawnFrom, hoverGoal, skiffMovement.ratio());
                if (skiffMovement.expired())
                    SetState(SkiffState.HoverDown);
                break;

            case SkiffState.HoverDown:
                skiffCreature.pos = placeable.Middle + Vector2.Lerp(hoverGoal, skiffGoal, skiffMovement.ratio());
                if (skiffMovement.expired())
                    SetState(SkiffState.Idle);
                break;

            case SkiffState.Exit:
                skiffCreature.pos = placeable.Middle + Vector2.Lerp(skiffGoal, exitTo, skiffMovement.ratio());
                if (skiffMovement.expired())
                    SetState(SkiffState.Idle, false);
                break;
        }

        // Example: if DungeonID becomes 0 while the skiff idles visibly, it flies out; a later new
        // id with the skiff hidden starts Spawn again. Spawn and HoverDown are excluded so an
        // arrival already in progress is not restarted.
        if (skiffCreature.visible && DungeonID == 0 && skiffState != SkiffState.Exit)
            SetState(SkiffState.Exit);

        if (skiffCreature.visible == false && DungeonID != 0 && skiffState != SkiffState.Spawn && skiffState != SkiffState.HoverDown)
            SetState(SkiffState.Spawn);
    }

    public override void OnUpdate()
    {
        placeable.world.placeableLayer.DelayUpdate(placeable, 1);

        // Fills dungeonData lazily when only the UUID is known.
        if (DungeonUUID != 0 && dungeonData == null)
            dungeonData = EGame.i.getDatabase().getTangible<DungeonData>(DungeonUUID);

        // Clients count LifeTime down by 1 each time clientTickTimer expires and skip the rest of
        // the update on those ticks.
        if (gc.net.IsClient && clientTickTimer.expired())
        {
            clientTickTimer.reset();
            LifeTime--;
            return;
        }

        Dungeon myDungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(DungeonID);
        if (myDungeon != null && dungeonData == null)
            DungeonUUID = myDungeon.Data.uniqueID;

        // The server and unconnected games mirror the dungeon's own lifetime on each update, while
        // clients rely on the countdown above.
        if (gc.net.IsServer || gc.net.IsConnected == false)
        {
            if (myDungeon != null)
                LifeTime = myDungeon.lifeTime;
        }

        if (gc.net.IsClient == false)
        {
            // A missing or expired dungeon clears both ids, which broadcasts DungeonID 0 and sends
            // the skiff into its Exit leg.
            if (myDungeon == null || myDungeon.expired)
            {
                DungeonID = 0; 
                DungeonUUID = 0;
            }
        }
    }

    public override void OnDraw()
    {
        // The creature is drawn by hand here, and only while it is visible.
        if (skiffCreature != null && skiffCreature.visible)
            skiffCreature.manualDraw();
    }
}
