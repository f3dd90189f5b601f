/*
 * Carries one connected player's session over the network as a subject that both sides send typed
 * messages through. Each outgoing method writes a PlayerLinkMessage byte and then a fixed field
 * order. ReceivePacket reads those fields back in the same order, so any change to a writer needs
 * the same change in its reader. The login handshake runs in this order: Steam ID and version on
 * Add, then the avatar list, then avatar select, create or delete. After that, SpawnPlayerEntity
 * registers the helper subjects and the entity and announces the local player. The playerEntity,
 * avatarSave and steamID fields are shared by both paths, and most handlers need playerEntity to
 * be set already.
 */
using System;
using UnityEngine;
using Lidgren.Network;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Values are sent as a single byte by SendLockedMessage and cast back on receipt. Reordering them
/// changes what an older peer decodes: Vehicle is 0 and Chest is 1.
/// </summary>
public enum LockedMessages
{
    Vehicle,
    Chest
}

public class PlayerLink : INetworkSubject
{
    /// <summary>
    /// Connection owner used by the SendPlayerSteamID handler to drop the peer when the build
    /// versions differ.
    /// </summary>
    public ClientInfo client;
    
    // this is the entity that the player is currently controlling
    public PlayerEntity playerEntity;
    
    // this is the player's steamID
    public ulong steamID;
    
    // this is the current avatar of the player
    public AvatarSave avatarSave;

    /// <summary>
    /// The three helper subjects below are created and registered in SpawnPlayerEntity, and each
    /// targets the same observer as this link.
    /// </summary>
    public ItemDatabase itemDatabase;
    public SackNet sackNet;
    public UpgradeNet upgradeNet;

    /// <summary>
    /// Cleared when the local player becomes ready in the SendLocalPlayer handler.
    /// </summary>
    public List<Quest> queuedQuests = new List<Quest>();
    
    private NetworkSubjectInfo _info = new NetworkSubjectInfo();
    public NetworkSubjectInfo info { get { return _info; } }

    /// <summary>
    /// Identifies this subject type to the networking layer, so peers can route messages to a
    /// PlayerLink.
    /// </summary>
    public byte SubjectTypeID { get { return (byte)NetSubjects.PlayerLink; } }
    /// <summary>
    /// All messages of this subject travel on the State channel.
    /// </summary>
    public int SubjectChannelID { get { return (int)NetChannel.State; } }
    
    /// <summary>
    /// Persists the selected avatar under the player's Steam ID. It is skipped until an entity
    /// exists, an avatar is chosen and a non-zero Steam ID has been received.
    /// </summary>
    public void SavePlayer()
    {
        if (playerEntity == null || avatarSave == null || steamID == 0)
            return;
       
        // save locally for server
        AvatarSave.SaveNetworkAvatar(steamID, avatarSave);
    }
    
    /// <summary>
    /// Sends the room tree. The count is a byte, and each room carries its parent ID as an int and
    /// whether it has linked rooms. The receiver rebuilds room IDs from the loop index, so list
    /// order defines each room's ID.
    /// </summary>
    public void OpenDungeonMap(Dungeon dungeon)
    {
        // The argument to CreateMessage is only an initial buffer size; the message grows as
        // fields are written.
        var msg = gc.net.CreateMessage(0);
        msg.Write((byte)PlayerLinkMessage.OpenDungeonMap);
        msg.Write((byte)dungeon.rooms.Count);
        for (byte i = 0; i < dungeon.rooms.Count; i++)
        {
            msg.Write((int)dungeon.rooms[i].parentRoomID);
            msg.Write(dungeon.rooms[i].linkedRooms.Count != 0);
            // The bool takes one bit, so padding realigns to a byte boundary before the next room.
            // The reader calls ReadPadBits at the same point.
            msg.WritePadBits();
        }
        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// Tells the receiver's dungeon map which room index the player entered.
    /// </summary>
    public void EnterDungeonRoom(byte roomID)
    {
        var msg = gc.net.CreateMessage(2);
        msg.Write((byte)PlayerLinkMessage.EnterDungeonRoom);
        msg.Write(roomID);
        info.SendSubjectMessage(this, false, msg);
    }
    
    public void CloseDungeonMap()
    {
        var msg = gc.net.CreateMessage(1);
        msg.Write((byte)PlayerLinkMessage.CloseDungeonMap);
        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// The receiver forwards the name to the Steam stats API as one progress step.
    /// </summary>
    public void ProgressAchievement(string achievementName)
    {
        var msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.ProgressAchievement);
        msg.Write(achievementName);
        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// The receiver decides the meaning by role. A server treats playerID as the invitee to forward
    /// to, and a client treats it as the inviter to show in a popup.
    /// </summary>
    public void PartyInvite(ushort playerID)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.PartyInvite);
        msg.Write(playerID);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Asks the receiver to add this link's player to the party led by playerID, by way of
    /// JoinParty.
    /// </summary>
    public void PartyJoin(ushort playerID)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.PartyJoin);
        msg.Write(playerID);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The receiver removes playerID from whatever party holds it.
    /// </summary>
    public void PartyKick(ushort playerID)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.PartyKick);
        msg.Write(playerID);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The receiver makes playerID leader of the party of this link's player.
    /// </summary>
    public void PartyPromote(ushort playerID)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.PartyPromote);
        msg.Write(playerID);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The receiver looks uuid up as DeployableData and spawns it 1.75 units below the player.
    /// deployVector is sent as two floats and stored on the spawned deployable.
    /// </summary>
    public void DropDeployable(uint uuid, Vector2 deployVector, ushort ownerID)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.DropDeployable);
        msg.Write(uuid);
        msg.Write(deployVector.x);
        msg.Write(deployVector.y);
        msg.Write(ownerID);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// newValue is the absolute total the receiver stores, and amount is only shown as burst text.
    /// For example, 250 and 25 set science XP to 250 and display 25.
    /// </summary>
    public void UpdateScienceXP(int newValue, int amount)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.UpdateScienceXP);
        msg.Write(newValue); // new science xp value
        msg.Write(amount); // xp amount

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// ActionEvent and slot are each cut to one byte, so slot must fit 0 to 255. An item always
    /// follows, even for events without one, because the reader always reads it.
    /// </summary>
    public void UpdateKit(ActionEvent evt, int slot, float cooldown = 0, Item item = null)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.UpdateKitUI);
        msg.Write((byte)evt);
        msg.Write((byte)slot);
        msg.Write(cooldown);
        
        // Substituting the empty item keeps the message layout fixed, which the UpdateKitUI
        // handler depends on.
        if (item == null)
            item = Item.ItemEmpty;

        item.Send(msg);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Sends a message already built by the caller, which must have written its own
    /// PlayerLinkMessage byte first.
    /// </summary>
    public void SendNetworkMessage(NetOutgoingMessage msg)
    {
        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// Writes the count as an Int32 followed by each item. The AddRewardItem handler reads the same
    /// count and loop.
    /// </summary>
    public void AddRewardItems(List<Item> items)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.AddRewardItem);
        msg.Write(items.Count);

        for (int i = 0; i < items.Count; i++)
        {
            items[i].Send(msg);
        }

        info.SendSubjectMessage(this, true, msg);
    }

    /// <summary>
    /// Uses the same layout as AddRewardItems with a count of 1, so one handler serves both.
    /// </summary>
    public void AddRewardItem(Item item)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.AddRewardItem);
        msg.Write(1);
        item.Send(msg);
        
        info.SendSubjectMessage(this, true, msg);
    }

    /// <summary>
    /// index selects one reward to claim. The value -1 is reserved for ClaimRewardItems.
    /// </summary>
    public void ClaimRewardItem(int index)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.ClaimRewardItem);
        msg.Write(index);

        info.SendSubjectMessage(this, true, msg);
    }

    /// <summary>
    /// Claims every pending reward: the handler treats -1 as "claim all" instead of an index.
    /// </summary>
    public void ClaimRewardItems()
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.ClaimRewardItem);
        msg.Write(-1);
        
        info.SendSubjectMessage(this, true, msg);
    }

    /// <summary>
    /// The receiver passes time then power to the camera shake, in that order.
    /// </summary>
    public void SendShake(float time, float power)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.ScreenShake);
        
        msg.Write(time);
        msg.Write(power);
        
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The ammo type is a byte and the amount is an Int32. The handler reads them as arguments
    /// evaluated left to right, which matches this order.
    /// </summary>
    public void SendAddAmmo(AmmoType ammoType, int amount)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        
        msg.Write((byte)PlayerLinkMessage.AddAmmo);
        msg.Write((byte)ammoType);
        msg.Write(amount);

        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// Size hint 6 covers the type byte, the uint ID and the index byte.
    /// </summary>
    public void SendLoreUnlock(uint loreUUID, byte index)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(6);
        
        msg.Write((byte)PlayerLinkMessage.CodexUnlock);
        msg.Write(loreUUID);
        msg.Write(index);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// xpAmount is the total for the category, not a delta. The receiver subtracts its current XP
    /// to find what to add.
    /// </summary>
    public void SendResearchXP(KnowledgeCategory category, int xpAmount)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(6);
        
        msg.Write((byte)PlayerLinkMessage.ResearchXP);
        msg.Write((byte)category);
        msg.Write(xpAmount);

        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// Sends only the type byte. The receiving case does nothing with it.
    /// </summary>
    public void RequestTeleporters()
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(1);
        msg.Write((byte)PlayerLinkMessage.Teleporters);
        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// The receiver learns this schematic GUID and fires the "Learned Schematic" UI event.
    /// </summary>
    public void AddSchematic(string guid)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.AddSchematic);
        msg.Write(guid);
            
        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// The receiver inserts one item with this tangible GUID and a single charge into the player's
    /// inventory.
    /// </summary>
    public void RequestItem(string guid)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.RequestItem);
        msg.Write(guid);
            
        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// Sends pod tile coordinates. The receiver stores them on both the entity and the avatar save,
    /// then binds if the pod is found.
    /// </summary>
    public void BindPod(ushort x, ushort y)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.BindPod);
        msg.Write(x);
        msg.Write(y);
        
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The chest is identified by its first area tile and world ID. The contents are serialised
    /// with Flush, compressed, and sent as an Int32 length followed by the bytes.
    /// </summary>
    public void OpenChest(Chest chest)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte) PlayerLinkMessage.OpenChest);
        msg.Write((ushort)chest.placeable.area[0].x);
        msg.Write((ushort) chest.placeable.area[0].y);
        msg.Write(chest.placeable.world.worldID);

        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);

        // The slot count is written as a single byte, and the receiver reads it back with ReadByte
        // before loading that many items.
        writer.Write((byte) chest.sack.Count);
        for (int i = 0; i < chest.sack.Count; i++)
        {
            chest.sack[i].Flush(writer);
        }

        byte[] data = stream.ToArray();

        // Level 3 compression here; SendAvatars uses level 1. The receiver decompresses without a
        // level, so either works.
        data = QuickLZ.compress(data, 3);

        // The length prefix lets the receiver read exactly the compressed block before any later
        // fields.
        msg.Write(data.Length);
        msg.Write(data);
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The receiver finds the chest at (x, y) in worldID. A client closes its UI, and a server only
    /// clears the chest's opener.
    /// </summary>
    public void CloseChest(ushort x, ushort y, ushort worldID)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.CloseChest);
        msg.Write((ushort) x);
        msg.Write((ushort) y);
        msg.Write(worldID);
        info.SendSubjectMessage(this, false, msg);
    }
    
    /// <summary>
    /// Position is two floats followed by the world ID. The receiver warps in place when the world
    /// matches and otherwise loads the world first.
    /// </summary>
    public void WarpPlayer(Vector2 position, ushort worldID)
    {
        var msg = gc.net.CreateMessage();        
        
        msg.Write((byte) PlayerLinkMessage.WarpPlayer);
        msg.Write(position.x);
        msg.Write(position.y);
        msg.Write(worldID);
        // Reads playerEntity.name, so playerEntity must be set before this is called.
        Debug.Log("Warping player : "+playerEntity.name + " to " + position + " in world " + worldID);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The receiver opens the loading screen with this text.
    /// </summary>
    public void SendLoading(string message)
    {
        var msg = gc.net.CreateMessage();        
        msg.Write((byte) PlayerLinkMessage.Loading);
        msg.Write(message);
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Fields are read back in this order as title, body and button label. Receiving it also closes
    /// the loading screen.
    /// </summary>
    public void SendDialogMessage(string title, string message, string button)
    {
        var msg = gc.net.CreateMessage();
        msg.Write((byte) PlayerLinkMessage.DialogWindow);
        msg.Write(title);
        msg.Write(message);
        msg.Write(button);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The receiver prints the text to chat.
    /// </summary>
    public void SendPrivateMessage(string message)
    {
        var msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.PrivateMessage);
        msg.Write(message);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The item is written with Item.Send and shown as an item banner on arrival.
    /// </summary>
    public void SendBannerMessage(Item item)
    {
        var msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.BannerMessage);
        item.Send(msg);
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// An ID of 0 is sent when no locker is known. The receiver appends " by &lt;name&gt;" only if
    /// the ID resolves to a player entity.
    /// </summary>
    public void SendLockedMessage(LockedMessages lockedMsg, PlayerEntity locker)
    {
        var msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.LockedMessage);
        msg.Write((byte)lockedMsg);
        if (locker == null)
            msg.Write((ushort)0);
        else
            msg.Write(locker.info.uniqueID);
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The three helper subjects get this link's target observer before registration, so their
    /// traffic goes to the same client. The entity is then bound to a pod, placed at the pod's
    /// middle and added to the overworld. Only after RegisterSubject is its uniqueID sent in
    /// SendLocalPlayer, followed by the bound pod coordinates.
    /// </summary>
    public void SpawnPlayerEntity()
    {
        upgradeNet = new UpgradeNet();
        upgradeNet.info.targetObserver = info.targetObserver;
        gc.net.RegisterSubject(upgradeNet);
        
        sackNet = new SackNet();
        sackNet.info.targetObserver = info.targetObserver;
        gc.net.RegisterSubject(sackNet);
        
        itemDatabase = new ItemDatabase(); 
        itemDatabase.info.targetObserver = info.targetObserver;
        gc.net.RegisterSubject(itemDatabase);
        
        // create and spawn player entity, setup avatar content and position
        playerEntity = new PlayerEntity(null, 0, 0, null);
        
        // link avatar and playerEntity
        playerEntity.playerLink = this;
        
        // find a pod to bind to
        Cryopod pod = EGame.i.GetBoundPod(avatarSave);
        
        // bind the player entity to the pod
        pod.Bind(playerEntity);
        
        // The network position is copied from pos so the first state sent matches the pod
        // location.
        playerEntity.pos = pod.placeable.Middle;
        playerEntity.info.position = playerEntity.pos;
        playerEntity.info.worldID = 3;
        // The owning client is set as an observer whose updates are ignored for this entity.
        playerEntity.info.observerIgnoreUpdates = info.targetObserver;
        playerEntity.currentWorld = EGame.i.getOverworld();
        playerEntity.LoadSettings(new PlayerEntitySettings() { save = avatarSave });
        EGame.i.getOverworld().addEntity(playerEntity);

        // register the entity to the network as a network subject
        gc.net.RegisterSubject(playerEntity);
        
        // Layout: type byte, entity ID as UInt16, then pod x and y as UInt16. The handler reads
        // the ID first and the pod coordinates last.
        var msg = gc.net.CreateMessage(3);

        msg.Write((byte) PlayerLinkMessage.SendLocalPlayer);
        msg.Write(playerEntity.info.uniqueID);
        msg.Write((ushort) playerEntity.boundPod.x);
        msg.Write((ushort) playerEntity.boundPod.y);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Builds the avatar list for this Steam ID as a UInt16 count followed by each save, compresses
    /// it at level 1, and sends it with an Int32 length. An unknown Steam ID (0) sends a count of
    /// 0, so the client gets an empty list.
    /// </summary>
    public void SendAvatars()
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        
        if (steamID != 0)
        {
            AvatarSave[] saves = AvatarSave.LoadNetworkAvatars(steamID);        
            
            writer.Write((ushort) saves.Length);
            
            for (int i = 0; i < saves.Length; i++)
                AvatarSave.SaveToStream(writer, saves[i], false);    
        }
        else
            writer.Write((ushort) 0);
        byte[] data = stream.ToArray();
        
        data = QuickLZ.compress(data, 1);
        
        // The size hint covers 1 type byte, 4 length bytes and the data. For example, 120
        // compressed bytes gives 125.
        var msg = gc.net.CreateMessage(data.Length + 5);

        msg.Write((byte) PlayerLinkMessage.SendAvatars);
        
        msg.Write(data.Length);
        msg.Write(data);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Called on SubjectEvent.Add. It sends the local Steam ID and build version, and the peer
    /// checks the version before replying with avatars.
    /// </summary>
    void SendSteamID()
    {
        // This local shadows the steamID field, so the field is left unchanged here.
        ulong steamID = SteamAPI.CSteam_GetUserSteamID();
        
        Debug.Log("Player joined with id " + steamID);
        
        var msg = gc.net.CreateMessage();
        
        msg.Write((byte) PlayerLinkMessage.SendPlayerSteamID);
        msg.Write(steamID);
        msg.Write(BuildSettings.settings.versionNumber);

        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Sends the name to the server and also sets avatarSave locally from the list received in
    /// SendAvatars. When several saves share the name the last one wins, and with no match
    /// avatarSave keeps its old value.
    /// </summary>
    public void SelectAvatar(string name)
    {
        var msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.SelectAvatar);
        
        msg.Write(name);
        
        // select the avatar
        foreach (AvatarSave save in AvatarSave.NetworkAvatars)
        {
            if (save.name == name)
                avatarSave = save;
        }
        
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The receiver deletes the named avatar if it exists and always replies with a fresh avatar
    /// list.
    /// </summary>
    public void DeleteAvatar(string name)
    {
        var msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.DeleteAvatar);
        
        msg.Write(name);
             
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Field order must match the CreateAvatar handler: five strings, then the bool, then padding.
    /// </summary>
    public void CreateAvatar(AvatarSave newAvatar)
    {
        var msg = gc.net.CreateMessage();

        msg.Write((byte) PlayerLinkMessage.CreateAvatar);
        
        msg.Write(newAvatar.name);
        msg.Write(newAvatar.head);
        msg.Write(newAvatar.hair);
        msg.Write(newAvatar.hairColor);
        msg.Write(newAvatar.accessory);
        msg.Write(newAvatar.isMale);
        msg.WritePadBits();
        
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// On the server, the active slot count as a byte and each item follow the vehicle ID. A client
    /// sends only the ID as a request, and the server answers by calling this method back toward
    /// that client.
    /// </summary>
    public void OpenVehicleChest(Vehicle vehicle)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        
        msg.Write((byte) PlayerLinkMessage.OpenVehicleChest);
        msg.Write(vehicle.info.uniqueID);
        
        if (gc.net.IsServer)
        {
            msg.Write((byte) vehicle.vehicleSack.activeCount);
            for (int i = 0; i < vehicle.vehicleSack.activeCount; i++)
                vehicle.vehicleSack[i].Send(msg);
        }
        
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The receiver closes the vehicle chest and clears its opener.
    /// </summary>
    public void CloseVehicleChest(Vehicle vehicle)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        
        msg.Write((byte) PlayerLinkMessage.CloseVehicleChest);
        msg.Write(vehicle.info.uniqueID);
        
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Offsets are floats and the text follows; the receiver forwards all three to the stats UI.
    /// </summary>
    public void SendTutorialHelp(float offsetX, float offsetY, string helpText)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PlayerLinkMessage.SendTutorialHelp);
        msg.Write(offsetX);
        msg.Write(offsetY);
        msg.Write(helpText);
        info.SendSubjectMessage(this, false, msg);
    }
    
    private static onCallback acs;
    private static OnEngineMessage act;
    /// <summary>
    /// Dispatches on the subject event. Add starts the handshake, and Message reads the type byte
    /// then the fields its sender wrote. One method serves both server and client, and several
    /// cases branch on gc.net.IsServer or IsClient.
    /// </summary>
    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        // Declared once above the switch because all cases share one scope, so these can be reused
        // across cases without clashing names.
        int dataLength;
        
        // player has joined, request his steamID
        string name = null;
        AvatarSave[] avatars = null;

        switch (eventType)
        {
            // A newly added subject starts the handshake by sending its Steam ID and version.
            case SubjectEvent.Add: SendSteamID(); break;
            case SubjectEvent.Message:
                switch ((PlayerLinkMessage) evt.message.ReadByte())
                {
                    
                    case PlayerLinkMessage.AddAmmo:
                        // Arguments are evaluated left to right, so the type byte is read before
                        // the Int32 amount, matching SendAddAmmo.
                        playerEntity.Container.ammoCache.AddAmmo((AmmoType)evt.message.ReadByte(), evt.message.ReadInt32());
                        break;
                    
                    // receive which cryopod to bind to from the server
                    case PlayerLinkMessage.BindPod:
                        Point boundPod = new Point(evt.message.ReadUInt16(), evt.message.ReadUInt16());
                        playerEntity.boundPod = boundPod;
                        // The pod is stored on the avatar save as well, so SavePlayer persists the
                        // binding.
                        avatarSave.cryoPod = boundPod;
                        
                        // continue trying to bind to the pod
                        Cryopod pod = EGame.i.GetPod(avatarSave.cryoPod);
                        // The binding is only applied when the pod exists on this side. The stored
                        // point still lets a later bind attempt find it.
                        if (pod != null)
                            pod.Bind(playerEntity);
                        break;
                    
                    // send equipment and right quest states when the client is ready
                    case PlayerLinkMessage.ClientReady:
                        // This is the server-side answer to the client's ClientReady. It sets up
                        // quests and the billboard and teaches every global overworld schematic.
                        playerEntity.Stats.quests.Setup(playerEntity);
                        playerEntity.Container.billboard.Setup(playerEntity);
                        foreach (SchematicData data1 in EGame.i.getOverworld().globalSchematics)
                        {
                            playerEntity.Container.schematicList.Learn(data1.guid, false);
                        }
                        
                        break;
                    
                    // receive local player from server
                    case PlayerLinkMessage.SendLocalPlayer:
                        // Only the entity ID is read here; the two pod coordinates sent after it
                        // are read near the end of this case.
                        ushort netID = evt.message.ReadUInt16();
                        
                        // grab local player entity from client
                        playerEntity = (PlayerEntity) gc.net.GetNetworkSubject(netID);
                        playerEntity.playerLink = this;
                        playerEntity.RemoveNamePlate();
                        
                        // Control stays locked here; nothing in this case unlocks it.
                        playerEntity.Control.Lock();

                        // remove self from party UI
                        SocialUIAPI.RemovePlayer(netID);

                        // setup player
                        EGame.i.setLocalPlayer(playerEntity);
                        avatarSave = EGame.i.GetAvatarSave();
                        playerEntity.Container.LoadAvatar(avatarSave);
                        playerEntity.Container.SetHeldItem(Item.ItemEmpty);
                        playerEntity.Container.SetupArmor();
                        playerEntity.Container.UpdateActiveTool();
                        
                        // init unlock state here
                        playerEntity.Stats.unlocks.Setup(playerEntity);
                        
                        // Health, energy and shield start full for the local player.
                        playerEntity.health = playerEntity.maxHealth;
                        playerEntity.energy = playerEntity.maxEnergy;
                        playerEntity.shield = playerEntity.maxShield;
                        
                        // Kit count and ammo maxima come from the player's attribute table, so
                        // they must follow Stats setup.
                        StatsUIAPI.SendKitCount((int) playerEntity.Stats.attributes[PlayerAttribute.Kits]);
                        
                        // setup ammo counters
                        playerEntity.Container.ammoCache.SetAmmoMax(AmmoType.Canister, (int) playerEntity.Stats.attributes[PlayerAttribute.MaxAmmoCanister]);
                        playerEntity.Container.ammoCache.SetAmmoMax(AmmoType.ECell, (int) playerEntity.Stats.attributes[PlayerAttribute.MaxAmmoECell]);
                        playerEntity.Container.ammoCache.SetAmmoMax(AmmoType.Phase, (int) playerEntity.Stats.attributes[PlayerAttribute.MaxAmmoPistol]);
                        playerEntity.Container.ammoCache.SetAmmoMax(AmmoType.Bullet, (int) playerEntity.Stats.attributes[PlayerAttribute.MaxAmmoRifle]);
                        playerEntity.Container.ammoCache.SetAmmoMax(AmmoType.Rocket, (int) playerEntity.Stats.attributes[PlayerAttribute.MaxAmmoRocket]);
                        playerEntity.Container.ammoCache.SetAmmoMax(AmmoType.Shell, (int) playerEntity.Stats.attributes[PlayerAttribute.MaxAmmoShotgun]);
                        StatsUIAPI.SendAllAmmo();
                        
                        // player local object has a follower script for camera
                        gc.system.follow = playerEntity;
                        // The UI event is queued onto the main thread, and only when a UI manager
                        // exists.
                        if (UIManager.v != null)
                            ThreadEvents.Main(() =>
                            {
                                UIManager.v.TriggerEvent("LocalPlayerReady");
                            }, null); 
                        UIManager.OnLocalPlayerReady(playerEntity);
                        queuedQuests.Clear();
                        
                        // bind to targeted pod in networking
                        playerEntity.boundPod = new Point(evt.message.ReadUInt16(), evt.message.ReadUInt16());
                        
                        // The achievement is awarded unless the last connected address matches
                        // either of two hard-coded addresses.
                        if (ENet.i.lastConnectedIP.ToLower() != "192.168.0.101" && ENet.i.lastConnectedIP != "127.0.0.1")
                            EGame.i.CompleteAchivement("TimeToExplore");
                        
                        // Tells the server the client is set up, which triggers its ClientReady
                        // case above.
                        var msg = gc.net.CreateMessage(1);
                        msg.Write((byte)PlayerLinkMessage.ClientReady);
                        info.SendSubjectMessage(this, false, msg);
                        
                        // send quests
                        playerEntity.Stats.quests.Setup(playerEntity);
                        // setup reward chests if any were passed
                        playerEntity.Container.rewards.UpdateUI();
                        // The active inventory size follows the InventorySize attribute, truncated
                        // to an int.
                        playerEntity.Container.inventory.activeCount = (int) playerEntity.Stats.attributes[PlayerAttribute.InventorySize];
                        break;
                    
                    // receive avatars from the server
                    case PlayerLinkMessage.SendAvatars:
                        
                        // receive data
                        dataLength = evt.message.ReadInt32();
                        // The Int32 prefix bounds the read to the compressed block written by
                        // SendAvatars.
                        byte[] compressed = evt.message.ReadBytes(dataLength);
                        
                        // decompress
                        compressed = QuickLZ.decompress(compressed);
                        
                        // make reader
                        BinaryReader reader = new BinaryReader(new MemoryStream(compressed));
                        
                        List<AvatarSave> avatarSaves = new List<AvatarSave>();
                        
                        // read avatars from stream
                        int length = reader.ReadUInt16();
                        for (int i = 0; i < length; i++)
                        {
                            AvatarSave save = null;
                            // Only saves that LoadFromStream reports as loaded are kept. The loop
                            // still runs the full count so the reader stays in step.
                            if (AvatarSave.LoadFromStream(reader, out save, false))
                                avatarSaves.Add(save);
                        }

                        // Replaces the list that SelectAvatar searches on the client.
                        AvatarSave.NetworkAvatars = avatarSaves.ToArray();
                        // Closing the loading screen and signalling connection run on the main
                        // thread.
                        ThreadEvents.AddThreadMessage(Threads.Main, delegate(ThreadMessage loadedMsg)
                        {
                            LoadingUI.Close();
                            UIManager.Connected();
                        });
                        break;
                    
                    // received player steam ID from the server
                    case PlayerLinkMessage.SendPlayerSteamID:
                        // Stored on this link for later avatar loads, saves and deletes.
                        steamID = evt.message.ReadUInt64();
                        Debug.Log("SteamID received " + steamID);
                        int version = evt.message.ReadInt32();
                        // A version of -1 skips the check. Any other value must equal the local
                        // build number, or the connection is dropped and no avatars are sent.
                        if (version != -1 && version != BuildSettings.settings.versionNumber)
                        {
                            client.connection.Disconnect("Version mismatch "+version+" != "+BuildSettings.settings.versionNumber);
                            return;
                        }
                        
                        // The avatar list goes back only after the version check passes.
                        SendAvatars();
                        break;
                    
                    // select an avatar
                    case PlayerLinkMessage.SelectAvatar:
                        
                        // server 
                        if (gc.net.IsServer)
                        {
                            // select an avatar from the list of received avatars
                            name = evt.message.ReadString();

                            Debug.Log("Selecting avatar " + name);
                            
                            // Avatars are reloaded from storage for this Steam ID. The last save
                            // with a matching name becomes avatarSave, and with no match the
                            // previous value stays.
                            avatars = AvatarSave.LoadNetworkAvatars(steamID);
                            
                            // find the avatar with the given name
                            foreach (AvatarSave avatar in avatars)
                            {
                                if (avatar.name == name)
                                    avatarSave = avatar;
                            }
                            
                            // loading message
                            var selectMsg = gc.net.CreateMessage();
                            selectMsg.Write((byte) PlayerLinkMessage.SelectAvatar);

                            info.SendSubjectMessage(this, false, selectMsg);
                        }
                        // client gets chosen avatar from the server here
                        else if (gc.net.IsClient)
                        {
                            // loading screen content
                            LoadingUI.InfoText = "Loading World";
                            LoadingUI.Open();

                            // setup client world, this will be filled in later
                            ENet.i.SetupWorld();
                        }
                        break;
                    
                    // create an avatar
                    case PlayerLinkMessage.CreateAvatar:

                        // save the new avatar
                        AvatarSave newAvatar = new AvatarSave() 
                        { name = evt.message.ReadString(), head = evt.message.ReadString(),
                            hair = evt.message.ReadString(), hairColor = evt.message.ReadString(),
                            accessory = evt.message.ReadString(), isMale = evt.message.ReadBoolean()};
                        // Consumes the padding written after isMale by CreateAvatar.
                        evt.message.ReadPadBits();
                        
                        EGame.i.CreateNewAvatar(newAvatar, false);

                        // Saved under this link's Steam ID, then the updated list is sent back.
                        AvatarSave.SaveNetworkAvatar(steamID, newAvatar);
                        
                        SendAvatars();
                        break;
                    
                    // delete an avatar
                    case PlayerLinkMessage.DeleteAvatar:
                        
                        name = evt.message.ReadString();

                        Debug.Log("Deleting avatar " + name);

                        AvatarSave del = null;

                        avatars = AvatarSave.LoadNetworkAvatars(steamID);

                        // find the avatar with the given name
                        foreach (AvatarSave avatar in avatars)
                        {
                            if (avatar.name == name)
                                del = avatar;
                        }

                        // If the name matches nothing, no save is deleted, but the list is still
                        // resent.
                        if (del != null)
                            AvatarSave.DeleteAvatar(steamID, del);

                        SendAvatars();
                        break;
                    
                    case PlayerLinkMessage.PrivateMessage:
                        UIManager.ChatPrint(evt.message.ReadString());
                        break;
                    
                    // show a message and a button to close it
                    case PlayerLinkMessage.DialogWindow:
                        // Arguments are read left to right, as title, message and button.
                        PopupDialogUI.QuickConfirm(evt.message.ReadString(), evt.message.ReadString(), 
                            evt.message.ReadString());
                        LoadingUI.Close();
                        break;
                    // receive info to warp player
                    case PlayerLinkMessage.WarpPlayer:
                        float x = evt.message.ReadFloat();
                        float y = evt.message.ReadFloat();
                        ushort worldID = evt.message.ReadUInt16();
                        
                        Debug.Log("Warping Player: " + x + ", " + y + ", " + worldID + ", " + playerEntity);

                        if (playerEntity != null)
                        {
                            // A warp within the current world moves the entity at once. Any other
                            // world goes through ChangeWorldSlowly and the loading screen.
                            if (playerEntity.currentWorld != null && worldID == playerEntity.currentWorld.worldID)
                                EGame.i.WarpEntity(new Vector2(x, y), playerEntity, playerEntity.currentWorld);
                            else
                            {
                                playerEntity.ChangeWorldSlowly(delegate
                                {
                                    LoadingUI.Open();
                                    LoadingUI.InfoText = "Loading World";
                                    World world = EGame.i.getWorldByID(worldID);

                                    // If the target world is not loaded here, the entity first
                                    // moves to world 1 at the origin. For any other target ID, the
                                    // world is then allocated and pushed before the final warp.
                                    if (world == null)
                                    {
                                        //the world doesn't exist here yet, move to the overworld first and then create the world
                                        EGame.i.WarpEntity(Vector2.zero, playerEntity, EGame.i.getWorldByID(1));
                                        if (worldID != 1)
                                        {
                                            EGame.i.getWorldManager().AllocateWorld(worldID, delegate
                                            {
                                                EGame.i.getWorldManager().PushAlternateWorld(worldID, delegate
                                                {
                                                    playerEntity.info.worldID = worldID;
                                                    EGame.i.WarpEntity(new Vector2(x, y), playerEntity, EGame.i.getWorldByID(worldID));
                                                    LoadingUI.Close();
                                                });
                                            });
                                        }
                                    }
                                    else if (worldID < 4)
                                    {
                                        //our world exists and doesn't need any extended loading
                                        EGame.i.WarpEntity(new Vector2(x, y), EGame.i.getLocalPlayer(), world);
                                        LoadingUI.Close();
                                    }
                                    else
                                    {
                                        //our world exists and needs a preliminary move to an alternate loading screen to
                                        //load the world we are warping in to
                                        EGame.i.getWorldManager().PushAlternateWorld(worldID, delegate
                                        {
                                            playerEntity.info.worldID = worldID;
                                            EGame.i.WarpEntity(new Vector2(x, y), EGame.i.getLocalPlayer(), world);
                                            LoadingUI.Close();
                                        });
                                    }
                                });
                            }
                        }
                        break;

                    case PlayerLinkMessage.Loading:
                        LoadingUI.Open();
                        LoadingUI.InfoText = evt.message.ReadString();
                        break;
                    case PlayerLinkMessage.OpenChest:
                        // The world is cast to EdgeDynamicWorld, so the chest's world ID must
                        // refer to one.
                        Point chestPos = new Point(evt.message.ReadUInt16(), evt.message.ReadUInt16());
                        ushort world1 = evt.message.ReadUInt16();
                        EdgeDynamicWorld chestWorld = (EdgeDynamicWorld) gc.game.getWorldByID(world1);
                        Placeable placeable = chestWorld.placeableLayer.GetPlaceable(chestPos);
                        // When the tile holds no chest, the compressed contents are not read at
                        // all.
                        if (placeable != null && placeable.script is Chest)
                        {
                            Chest chest = (Chest) placeable.script;
                            
                            // receive chest content
                            dataLength = evt.message.ReadInt32();
                            byte[] compressedItems = evt.message.ReadBytes(dataLength);
                            
                            // decompress
                            compressedItems = QuickLZ.decompress(compressedItems);
                            
                            // make reader
                            BinaryReader reader1 = new BinaryReader(new MemoryStream(compressedItems));
                            // The byte count from OpenChest determines how many slots are filled,
                            // starting at index 0. Slots beyond it keep their previous items.
                            int count = reader1.ReadByte();
                            for (int i = 0; i < count; i++)
                            {
                                Item item = new Item();
                                item.Load(reader1);
                                chest.sack[i] = item;
                            }
                            chest.Open();
                        }
                        break;
                    case PlayerLinkMessage.CloseChest:
                        Point chestPos2 = new Point(evt.message.ReadUInt16(), evt.message.ReadUInt16());
                        EdgeDynamicWorld world2 = (EdgeDynamicWorld) gc.game.getWorldByID(evt.message.ReadUInt16());
                        Placeable placeable2 = world2.placeableLayer.GetPlaceable(chestPos2);
                        if (placeable2 != null && placeable2.script is Chest)
                        {
                            Chest chest = (Chest) placeable2.script;
                            // A client closes its chest UI, and a server only releases the opener
                            // so others can open it.
                            if (gc.net.IsClient)
                            {
                                chest.Close();
                            }
                            else
                            {
                                chest.Opener = null;
                            }
                        }
                        break;
                    case PlayerLinkMessage.BannerMessage:
                        Item itemMsg = new Item();
                        itemMsg.Receive((NetIncomingMessage)evt.message);
                        BannerTextUIAPI.AddItemBannerText(itemMsg);
                        break;
                    case PlayerLinkMessage.LockedMessage:
                        LockedMessages lockedType = (LockedMessages) evt.message.ReadByte();
                        // The ID is 0 when the sender had no locker. Only a resolved player adds
                        // the name.
                        PlayerEntity player = (PlayerEntity) ENet.i.GetNetworkSubject(evt.message.ReadUInt16());
                        string msgText = string.Empty;
                        switch (lockedType)
                        {
                            case LockedMessages.Chest:
                                msgText = "Chest is locked";
                                break;
                            case LockedMessages.Vehicle:
                                msgText = "Vehicle is locked";
                                break;
                        }
                        if (player != null)
                            msgText += " by " + player.name;
                        BannerTextUIAPI.AddWarningBannerText(msgText);
                        break;
                    case PlayerLinkMessage.RequestItem:
                        // The received GUID becomes a one-charge item inserted into the player's
                        // inventory.
                        playerEntity.insertItem(new Item{TangibleGUID = evt.message.ReadString(), Charges = 1}, true);
                        break;
                    case PlayerLinkMessage.AddSchematic:
                        string guid = evt.message.ReadString();
                        playerEntity.Container.schematicList.Learn(guid, false);
                        UIManager.v.TriggerEvent("Learned Schematic");
                        break;
                    case PlayerLinkMessage.Teleporters:
                        break;
                    case PlayerLinkMessage.DoTeleport:
                        // The point is looked up with GetPlaceableHome in the overworld. The
                        // player warps to that placeable's middle, and nothing happens if no
                        // placeable is found.
                        Point pos = new Point(evt.message.ReadUInt16(), evt.message.ReadUInt16());
                        Placeable placeable3 = EGame.i.getOverworld().placeableLayer.GetPlaceableHome(pos);
                        if (placeable3 != null)
                        {
                            EGame.i.WarpEntity(placeable3.Middle, playerEntity, EGame.i.getOverworld());
                        }
                        break;
                    case PlayerLinkMessage.ResearchXP:
                        KnowledgeCategory category = (KnowledgeCategory) evt.message.ReadByte();
                        int xp = evt.message.ReadInt32();
                        // The message carries a total, so the amount to add is the total minus
                        // current XP. For example, holding 40 and receiving 100 adds 60.
                        int valueAdded = xp - (int) EGame.i.getLocalPlayer().Stats.research.GetXP(category);
                        EGame.i.getLocalPlayer().Stats.research.AddXP(category, (uint) valueAdded);
                        break;
                    case PlayerLinkMessage.CodexUnlock:
                        uint loreUUID = evt.message.ReadUInt32();
                        // The lore lookup happens before the index byte is read, which does not
                        // affect the read order. The unlock itself is deferred to the main thread
                        // with both values captured.
                        LoreData loreData = EGame.i.getDatabase().getTangible<LoreData>(loreUUID);
                        byte index = evt.message.ReadByte();
                        ThreadEvents.AddThreadMessage(Threads.Main, delegate(ThreadMessage msgz)
                        {
                            EGame.i.getLocalPlayer().Stats.codex.UnlockLore(loreData, index);
                        });
                        break;
                    case PlayerLinkMessage.OpenVehicleChest:
                        Vehicle vehicle = (Vehicle) gc.net.GetNetworkSubject(evt.message.ReadUInt16());
                        
                        if (vehicle != null)
                        {
                            // client receives data here
                            if (gc.net.IsClient)
                            {
                                // deserialize then load a sack from the net
                                dataLength = evt.message.ReadByte();
                                
                                for (int i = 0; i < dataLength; i++)
                                {
                                    Item item = new Item();
                                    item.Receive((NetIncomingMessage)evt.message);
                                    vehicle.vehicleSack[i] = item;
                                }
                                
                                // open the chest UI
                                vehicle.vehicleSack.SetVisibleSlots(((VehicleData)vehicle.data).vehicleSlots);
                                ChestUIAPI.OpenChest(vehicle.vehicleSack);
                                vehicle.Opener = playerEntity;
                            }
                            // server receives the opening request here
                            else
                            {
                                // The server answers a client's open request by sending the
                                // vehicle's contents back through this same link.
                                OpenVehicleChest(vehicle);
                            }
                            
                            // Both roles record the vehicle as this player's active vehicle chest.
                            playerEntity.Container.SetActiveVehicleChest(vehicle);
                        }
                        break;
                    case PlayerLinkMessage.CloseVehicleChest:
                        Vehicle chestVehicle= (Vehicle) gc.net.GetNetworkSubject(evt.message.ReadUInt16());

                        if (chestVehicle != null)
                        {
                            chestVehicle.Close();
                            chestVehicle.Opener = null;
                        }
                        break;
                    case PlayerLinkMessage.ScreenShake:
                        gc.system.ShakeCamera(evt.message.ReadFloat(), evt.message.ReadFloat());
                        break;
                    case PlayerLinkMessage.AddRewardItem:
                        int itemCount = evt.message.ReadInt32();
                        List<Item> items = new List<Item>();
                        for (int i = 0; i < itemCount; i++)
                        {
                            Item item = new Item();
                            item.Receive((NetIncomingMessage)evt.message);
                            items.Add(item);
                        }
                        playerEntity.Container.rewards.AddItems(items);
                        break;
                    case PlayerLinkMessage.ClaimRewardItem:
                        int claimIndex = evt.message.ReadInt32();
                        // -1 comes from ClaimRewardItems and claims everything; any other value is
                        // a single index.
                        if (claimIndex == -1)
                            playerEntity.Container.rewards.ClaimAllItems();
                        else
                            playerEntity.Container.rewards.ClaimItem(claimIndex);
                        break;

                    case PlayerLinkMessage.UpdateScienceXP:

                        int newValue = evt.message.ReadInt32();
                        int add = evt.message.ReadInt32();

                        // The absolute value replaces the stored XP. The added amount is only
                        // shown as grey burst text at the player's position.
                        playerEntity.Stats.SetScienceXP(newValue);
                        BurstTextUIAPI.AddBurstText(add + "science", false, false, XKCDColors.Grey, playerEntity.pos);
                        break;
                    case PlayerLinkMessage.UpdateKitUI:

                        ActionEvent evt1 = (ActionEvent) evt.message.ReadByte();
                        byte slot = evt.message.ReadByte();
                        float cooldown = evt.message.ReadFloat();
                        Item item1 = new Item();
                        // The item is always present, because UpdateKit substitutes the empty item
                        // for null.
                        item1.Receive((NetIncomingMessage)evt.message);

                        KitUIAPI.onKitUpdated(evt1, slot, cooldown, item1);
                        break;
                    case PlayerLinkMessage.DropDeployable:
                        uint scriptid = evt.message.ReadUInt32();
                        Vector2 pos1 = new Vector2(evt.message.ReadFloat(), evt.message.ReadFloat());
                        ushort ownerID = evt.message.ReadUInt16();
                        DeployableData deployableData = EGame.i.getDatabase().getTangible<DeployableData>(scriptid);
                        Vector2 spawnPos = playerEntity.pos;
                        // The spawn point is 1.75 units below the player's position, not the sent
                        // vector, which is stored on the deployable afterward.
                        spawnPos.y -= 1.75f;
                        if (deployableData != null)
                        {
                            Deployable deployable = EGame.i.getDeployableFactory().Create(deployableData, playerEntity.currentWorld, spawnPos.x, spawnPos.y);
                            if (deployable != null)
                                deployable.deployVector = pos1;
                        }
                        break;
                    case PlayerLinkMessage.SendTutorialHelp:
                        float offsetX = evt.message.ReadFloat();
                        float offsetY = evt.message.ReadFloat();
                        string helpText = evt.message.ReadString();

                        StatsUIAPI.SendTutorialHelp(offsetX, offsetY, helpText);
                        break;

                    case PlayerLinkMessage.PartyInvite:
                        // On the server, the invite is forwarded only when the target resolves to
                        // a player who is not already in a party. The forwarded message carries
                        // the inviter's ID.
                        if (gc.net.IsServer)
                        {
                            PlayerEntity receivingPlayer = ENet.i.GetNetworkSubject(evt.message.ReadUInt16()) as PlayerEntity;
                            if (receivingPlayer != null)
                            {
                                if (!EGame.i.getOverworld().partyManager.HasParty(receivingPlayer.info.uniqueID))
                                {
                                    receivingPlayer.playerLink.PartyInvite(playerEntity.info.uniqueID);
                                }
                            }
                        }

                        else if (gc.net.IsClient)
                        {
                            // The ID is read before the popup opens so the callback can reply with
                            // PartyJoin. It replies only when button 0, "Join Party", is pressed.
                            var inviterID = evt.message.ReadUInt16();
                            var buttons = new string[] {"Join Party", "Decline"};
                            var position = new UIPosition{my="center", at="center", of="GameUILayer-Desktop"};
                            PopupDialogUI.Open(
                                new PopupDialog
                                {
                                    title = "Party Invite!",
                                    body = "You've been invited to a party!",
                                    draggable = true,
                                    buttons = buttons,
                                    position = position,
                                    onDialogEvent = (int buttonIndex) => {
                                        if (buttonIndex == 0)
                                            PartyJoin(inviterID);
                                    }
                                });
                        }
                        
                        break;

                    case PlayerLinkMessage.PartyJoin:
                        // The result text from JoinParty is written only to the console.
                        Console.WriteLine(JoinParty(evt.message.ReadUInt16()));
                        break;
                    case PlayerLinkMessage.PartyKick:
                        ushort idToKick = evt.message.ReadUInt16();
                        EGame.i.getOverworld().partyManager.RemoveMemberFromParty(idToKick);
                        break;
                    case PlayerLinkMessage.PartyPromote:
                        ushort idToPromote = evt.message.ReadUInt16();
                        // The requesting player is passed as the current party member and
                        // idToPromote as the new leader.
                        EGame.i.getOverworld().partyManager.SetPartyLeader(playerEntity.info.uniqueID, idToPromote);
                        break;
                    case PlayerLinkMessage.OpenDungeonMap:
                        byte roomCount = evt.message.ReadByte();
                        DungeonMapRoom[] rooms = new DungeonMapRoom[roomCount];
                        // Room IDs are rebuilt from the loop index, matching the list order the
                        // sender used.
                        for (byte i = 0; i < roomCount; i++)
                        {
                            rooms[i] = new DungeonMapRoom()
                            {
                                roomId = i,
                                parentRoomId = evt.message.ReadInt32(),
                                hasChildren = evt.message.ReadBoolean()
                            };
                            // Consumes the padding the sender wrote after each room's bool.
                            evt.message.ReadPadBits();
                        }
                        DungeonMapUIAPI.OpenDungeonMap(playerEntity, rooms);
                        break;
                    case PlayerLinkMessage.EnterDungeonRoom:
                        DungeonMapUIAPI.EnterRoom(playerEntity, evt.message.ReadByte());
                        break;
                    case PlayerLinkMessage.CloseDungeonMap:
                        DungeonMapUIAPI.CloseDungeonMap(playerEntity);
                        break;

                    case PlayerLinkMessage.ProgressAchievement:
                        string achievementName = evt.message.ReadString();
                        SteamAPI.CSteamAchievements_ProgressStat(achievementName);
                        break;
                }
                break;
        }
    }

    // when the player gets added to a party or creates one these need to be called
    public string JoinParty(ushort leaderID)
    {
        // Nothing changes unless leaderID resolves to a player and this link has an entity. In
        // that case the player is first added to the leader's party. When that add fails, a party
        // led by leaderID is created and the add is tried once more. The returned text is only
        // printed by the PartyJoin handler.
        PlayerEntity leader = ENet.i.GetNetworkSubject(leaderID) as PlayerEntity;

        if (leader != null && playerEntity != null && !EGame.i.getOverworld().partyManager.AddMemberToParty(leaderID, playerEntity.info.uniqueID))
        {
            EGame.i.getOverworld().partyManager.CreateParty(leaderID);
            if (!EGame.i.getOverworld().partyManager.AddMemberToParty(leaderID, playerEntity.info.uniqueID))
                return "something went wrong. Success!";
            
            return "New party created!\nIf this doesn't work, tell a developer.\nOops. wut happened";
        }

        return "You were already in a party. Sorry";
    }

    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {}
    
    public void OnDisconnected()
    {
          
    }
}
