/*
 * Owns all live dungeons keyed by a 16-bit ID. It creates them from dungeon definitions, routes
 * player entry, door moves and messages to the right Dungeon, ticks their lifetimes, and saves or
 * restores them in a versioned binary format. The dictionary and the activeDungeons list hold the
 * same dungeons; every add and remove here touches both, and the list gives an index order for
 * Update and Flush. Flush drops expired, empty dungeons before writing, and Load must read fields
 * in exactly the order Flush writes them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Coherent.UI.Binding;

public class DungeonManager
{
    private Dictionary<ushort, Dungeon> dungeons = new Dictionary<ushort, Dungeon>();
    private List<Dungeon> activeDungeons = new List<Dungeon>();
    /// <summary>
    /// Version 3 added the per-dungeon lifetime; Load still accepts version 2 and uses a lifetime
    /// of 0 there.
    /// </summary>
    private const ushort CURRENT_VERSION = 3;

    public void Load(BinaryReader reader)
    {
        ushort version = reader.ReadUInt16();
        // Saves older than version 2 are ignored and load no dungeons.
        if (version < 2) return;
        ushort count = reader.ReadUInt16();

        for (int i = 0; i < count; i++)
        {
            ushort id = reader.ReadUInt16();
            string guid = reader.ReadString();
            // Flush writes the deepest room's ID into this slot, and the loop further down uses it
            // to restore deepestRoom.
            byte rootRoomID = reader.ReadByte();

            float lifeTime = 0f;
            if (version >= 3)
            {
                lifeTime = reader.ReadSingle();
            }

            DungeonData data = EGame.i.getDatabase().getTangible<DungeonData>(guid);

            CustomData dungeonData = new CustomData();
            dungeonData.Load(reader);
            byte roomCount = reader.ReadByte();
            List<DungeonRoom> rooms = new List<DungeonRoom>();
            CustomData rootRoomData = null;
            for (int j = 0; j < roomCount; j++)
            {
                DungeonRoom room = new DungeonRoom();
                room.customData.Load(reader);
                room.roomID = reader.ReadByte();

                // Room 0 is the root. Its custom data is kept apart and put onto dungeon.rootRoom
                // after Setup, and it is not added to rooms.
                if (room.roomID == 0)
                {
                    rootRoomData = room.customData;
                }

                room.parentRoomID = reader.ReadByte();
                room.depth = reader.ReadByte();
                room.roomInfoIndex = reader.ReadInt32();

                if (room.roomID != 0) {
                    rooms.Add(room);
                }
            }

            int dungeonVersion = reader.ReadInt32();

            // The check comes after all room records are read, so the reader is positioned at the
            // next dungeon. A dungeon whose definition is missing or has a different version is
            // dropped, so the next Flush does not write it.
            if (data == null || dungeonVersion != data.version)
            {
                Debug.LogError("Could not find dungeon data: " + guid);
                continue;
            }

            Dungeon dungeon = new Dungeon();
            dungeon.customData = dungeonData;
            dungeon.Setup(id, data, delegate(ushort newDungeonID) { return; }, false);
            dungeon.rootRoom.customData = rootRoomData;
            dungeon.lifeTime = lifeTime;
            // All rooms are added before any linking so a parent that appears later in the saved
            // order can still be found.
            foreach (DungeonRoom room in rooms)
            {
                dungeon.rooms.Add(room.roomID, room);
            }

            foreach (DungeonRoom room in rooms)
            {
                if (room.roomID != 0)
                {
                    DungeonRoom parentRoom = dungeon.rooms[room.parentRoomID];
                    parentRoom.linkedRooms.Add(room);
                    room.parentRoom = parentRoom;
                    room.roomInfo = data.rooms[room.roomInfoIndex];
                }

                // When the deepest room was the root, with ID 0, no room here matches and
                // deepestRoom is left as Setup made it.
                if (room.roomID == rootRoomID)
                {
                    dungeon.deepestRoom = room;
                }
            }

            dungeons.Add(id, dungeon);
            activeDungeons.Add(dungeon);

            Debug.Log("Loaded dungeon " + id);
        }
    }

    public void Flush(BinaryWriter writer)
    {
        writer.Write(CURRENT_VERSION);

        List<ushort> cleanupDungeonIds = new List<ushort>();
        // IDs are gathered first because DestroyDungeon removes from activeDungeons, which would
        // shift indices under this loop.
        for (int i = 0; i < activeDungeons.Count; i++)
        {
            if (activeDungeons[i].expired && activeDungeons[i].occupyingPlayers.Count == 0)
            {
                cleanupDungeonIds.Add(activeDungeons[i].ID);
            }
        }
        for (int i = 0; i < cleanupDungeonIds.Count; i++)
        {
            DestroyDungeon(cleanupDungeonIds[i]);
        }

        // Written after the cleanup so the count matches the records that follow.
        writer.Write((ushort)dungeons.Count);

        foreach (var entry in dungeons)
        {
            writer.Write(entry.Key);

            Dungeon dungeon = entry.Value;
            writer.Write(dungeon.Data.guid);
            if (dungeon.DeepestRoom != null)
                writer.Write(dungeon.DeepestRoom.roomID);
            else
                writer.Write((byte)0);

            writer.Write(dungeon.lifeTime);

            dungeon.customData.Flush(writer);
            writer.Write((byte)dungeon.RoomCount);

            for (int i = 0; i < dungeon.RoomCount; i++)
            {
                DungeonRoom room = dungeon.getRoom((byte)i);
                room.customData.Flush(writer);
                writer.Write(room.roomID);

                if (room.parentRoom != null)
                    writer.Write(room.parentRoom.roomID);
                else
                    writer.Write((byte)0);
				writer.Write((byte)room.depth);
                writer.Write(room.roomInfo.roomIndex);
            }

            writer.Write(dungeon.Data.version);
        }
    }

    public Dungeon GetDungeon(ushort dungeonID)
    {
        Dungeon dungeon = null;
        dungeons.TryGetValue(dungeonID, out dungeon);
        return dungeon;
    }

    public void SendDungeonMessage(ushort dungeonID, string message)
    {
        Dungeon dungeon = null;
        if (!dungeons.TryGetValue(dungeonID, out dungeon))
            { return; }

        dungeon.ReceiveDungeonMessage(message);
    }

    public void SendRoomMessageUpwards(ushort dungeonID, byte room, string message)
    {
        Dungeon dungeon = null;
        if (!dungeons.TryGetValue(dungeonID, out dungeon))
        { return; }

        dungeon.SendRoomMessageUpwards(room, message);
    }

    public SpawnData GetDungeonSpawner(ushort dungeonID, bool floor, byte room)
    {
        Dungeon dungeon = null;
        if (!dungeons.TryGetValue(dungeonID, out dungeon))
        { return null; }

        return dungeon.GetRoomSpawner(floor, room);
    }

    private ushort getFreeDungeonID()
    {
        // Returns the lowest unused ID from 1, since 0 marks an invalid dungeon; 0 comes back only
        // when IDs 1 through 65534 are all taken.
        for(int i = 1; i < ushort.MaxValue; i++) {
            if(!dungeons.ContainsKey((ushort)i)) {
                return (ushort)i;
            }
        }
        return 0;
    }

    public void DestroyDungeon(ushort dungeonID)
    {
        // The ID must exist: the dictionary indexer throws on an unknown key before anything is
        // removed.
        activeDungeons.Remove(dungeons[dungeonID]);
        dungeons.Remove(dungeonID);
        Debug.Log("Destroyed dungeon " + dungeonID);
    }

    public void CreateDungeon(string dungeonGUID, OnDungeonReady onDungeonReady, TangibleDatabase database = null)
    {
        Dungeon newDungeon = new Dungeon();
        if (database == null)
            database = EGame.i.getDatabase();

        DungeonData data = database.getTangible<DungeonData>(dungeonGUID);
        if (data == null)
        {
            onDungeonReady(0); //0 is not a valid dungeonID
            return;
        }
        // The dungeon is registered right after Setup returns, with onDungeonReady passed on for
        // Setup to use.
        newDungeon.Setup(getFreeDungeonID(), data, onDungeonReady, true);

        dungeons.Add(newDungeon.ID, newDungeon);
        activeDungeons.Add(newDungeon);
    }

    public void EnterDungeon(ushort dungeonID, PlayerEntity player)
    {
        EnterDungeonRoom(dungeonID, 0, player);
    }

    //Used to enter a room of an existing dungeon
    public void EnterDungeonRoom(ushort dungeonID, byte roomID, PlayerEntity player)
    {
        // Mounted players and passengers are not moved into the dungeon.
        if(player.mounted != null || player.passengerIn != null) {
            return;
        }

        Dungeon dungeon = null;
        if (!dungeons.TryGetValue(dungeonID, out dungeon))
            return;

        // Target door 0 and an empty completion callback are passed. Afterwards the server opens
        // the map through the player's link, while other peers open it directly in the local UI.
        dungeon.EnterRoom(player, roomID, 0, delegate() { return; });

        if (gc.net.IsServer)
        {
            player.playerLink.OpenDungeonMap(dungeon);
        }
        else
        {
            DungeonMapUIAPI.OpenDungeonMap(player, dungeon);
        }
    }

    public void EnterDungeonRoomViaDoor(ushort dungeonID, byte currentRoomID, byte doorIndex, PlayerEntity player)
    {
        Dungeon dungeon = null;
        if (!dungeons.TryGetValue(dungeonID, out dungeon))
            return;

        dungeon.EnterRoomViaDoor(player, currentRoomID, doorIndex, delegate () { return; });
    }

    public void Update()
    {
        for (int i = 0; i < activeDungeons.Count; i++)
        {
            if (activeDungeons[i].expired) continue;
            activeDungeons[i].Update();

            // A lifetime of 0 means the dungeon never expires. Otherwise it counts down by the
            // tick: 1.5 with ticks of 1 goes to 0.5, then to -0.5, and is marked expired.
            if (activeDungeons[i].lifeTime != 0)
            {
                activeDungeons[i].lifeTime -= gc.system.tick;
                if (activeDungeons[i].lifeTime <= 0)
                {
                    // Expired dungeons stay registered and are skipped here until Flush destroys
                    // them once no players occupy them.
                    activeDungeons[i].expired = true;
                }
            }
        }
    }
}
