/*
 * Holds one dungeon room's place in the room tree, its per-room custom data and its template; Load
 * restores parentRoom and roomInfo from parentRoomID and roomInfoIndex.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonRoom
{
    public byte roomID = 0;

    public int detailIndex;
    public int depth;
    public ushort worldID;
    public DungeonRoom parentRoom;
    public byte parentRoomID;
    public List<DungeonRoom> linkedRooms = new List<DungeonRoom>();
    public CustomData customData = new CustomData();
    public RoomInfo roomInfo;

	public int roomInfoIndex;
    public int lastVersion = 0;

    public DungeonRoom()
    {
    }

    public DungeonRoom(RoomInfo roomInfo)
    {
        this.roomInfo = roomInfo;
    }
}
