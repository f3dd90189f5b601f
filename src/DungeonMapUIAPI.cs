/*
 * Sends dungeon map updates to the UI. Each method does nothing unless the player is the local
 * player, and the UI event is queued onto the main thread through ThreadEvents.Main.
 */
using UnityEngine;
using Coherent.UI.Binding;
using System.Collections.Generic;

/// <summary>
/// One room as the map UI receives it.
/// </summary>
public class DungeonMapRoom
{
    public int roomId;
    public int parentRoomId;
    public int depth;
    public bool hasChildren;
}

public class DungeonMapUIAPI
{
    public static void OpenDungeonMap(PlayerEntity player, Dungeon dungeon)
    {
        if (player != EGame.i.getLocalPlayer()) return;

        List<DungeonMapRoom> rooms = new List<DungeonMapRoom>();
        // Uses the loop index as the room key, so room IDs must run from 0 to Count - 1 without
        // gaps.
        for (byte r = 0; r < dungeon.rooms.Count; r++)
        {
            DungeonMapRoom room = new DungeonMapRoom();
            room.roomId = r;
            room.parentRoomId = dungeon.rooms[r].parentRoomID;
            room.depth = dungeon.rooms[r].depth;
            room.hasChildren = dungeon.rooms[r].linkedRooms.Count != 0;
            rooms.Add(room);
        }

        // The rooms list is built on the calling thread and captured by the delegate that runs
        // later.
        ThreadEvents.Main(delegate ()
        {
			UIManager.v.TriggerEvent<DungeonMapRoom[]>("OpenDungeonMap", rooms.ToArray());
		});
    }

    /// <summary>
    /// Takes an already built room array and forwards it unchanged.
    /// </summary>
    public static void OpenDungeonMap(PlayerEntity player, DungeonMapRoom[] rooms)
    {
        if (player != EGame.i.getLocalPlayer()) return;

        ThreadEvents.Main(delegate ()
        {
            UIManager.v.TriggerEvent<DungeonMapRoom[]>("OpenDungeonMap", rooms);
        });
    }

    public static void CloseDungeonMap(PlayerEntity player)
    {
        if (player != EGame.i.getLocalPlayer()) return;
        ThreadEvents.Main(delegate ()
        {
			UIManager.v.TriggerEvent("CloseDungeonMap");
		});
    }

    public static void EnterRoom(PlayerEntity player, byte roomId)
    {
        if (player != EGame.i.getLocalPlayer()) return;
        ThreadEvents.Main(delegate ()
		{
			UIManager.v.TriggerEvent<int>("EnterRoomOnMap", ((int)roomId));
		});
    }

    public static void ClearDungeonMap(PlayerEntity player)
    {
        if (player != EGame.i.getLocalPlayer()) return;

        List<DungeonMapRoom> rooms = new List<DungeonMapRoom>();

        // Clearing sends an empty array through the same OpenDungeonMap event.
        ThreadEvents.Main(delegate ()
        {
			UIManager.v.TriggerEvent<DungeonMapRoom[]>("OpenDungeonMap", rooms.ToArray());
		});
    }
}
