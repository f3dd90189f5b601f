/*
 * Parses a dungeon definition from JSON into room templates, depth-ranged loot and spawner rules,
 * entry and exit room names and size limits, and shows its lifetime as a duration in item
 * tooltips. Each of the rooms, loot and spawners arrays is rebuilt only when its key holds a JSON
 * array. Otherwise the empty array from the field initializer stays, so readers never see null
 * arrays here.
 */
using System;
using Lidgren.Network;
using LitJson;

[Factory("Tangibles", "dungeon")]
public class DungeonData : AlternateWorldData
{
    /// <summary>
    /// Compared against the version stored with each saved dungeon; DungeonManager.Load skips a
    /// saved dungeon when the two differ.
    /// </summary>
    public int version;
    public float lifeTime;
    public RoomInfo[] rooms = new RoomInfo[0];
    public string entryRoom = string.Empty;
    public string exitRoom = string.Empty;
    public int maxRooms = 10;
    public int maxDepth = 5;
    public DungeonDepthRule[] loot = new DungeonDepthRule[0];
    public DungeonDepthRule[] spawners = new DungeonDepthRule[0];
    public string treasureLootGUID = string.Empty;

    public DungeonData(JsonData data)
        : base(data)
    {
        //Rooms
        if (data.Contains("rooms") && data["rooms"].IsArray)
        {
            JsonData roomList = data["rooms"];
            rooms = new RoomInfo[roomList.Count];
            for (int i = 0; i < rooms.Length; i++)
            {
                rooms[i] = new RoomInfo();
                // Stores the room's position in the JSON array so saves can refer to it by index
                // and loading can find it again in rooms.
                rooms[i].roomIndex = i;
                getString(roomList[i], "file", out rooms[i].worldFileName);
                getString(roomList[i], "background", out rooms[i].background);
                getInt(roomList[i], "doorCount", out rooms[i].doorCount);
                getInt(roomList[i], "minDepth", out rooms[i].minDepth);

                int roomType = 0;
                getInt(roomList[i], "type", out roomType);
                // The JSON holds the room type as an integer, which is cast straight to RoomType.
                rooms[i].roomType = (RoomType)roomType;

                getBoolean(roomList[i], "unique", out rooms[i].unique);
                getBoolean(roomList[i], "required", out rooms[i].required);
            }
        }

        //Loot
        if (data.Contains("loot") && data["loot"].IsArray)
        {
            JsonData lootList = data["loot"];
            loot = new DungeonDepthRule[lootList.Count];

            for (int i = 0; i < loot.Length; i++)
            {
                loot[i] = new DungeonDepthRule();
                getString(lootList[i], "guid", out loot[i].guid);
                getInt(lootList[i], "minDepth", out loot[i].minDepth);
                getInt(lootList[i], "maxDepth", out loot[i].maxDepth);
            }
        }

        //Spawners
        if (data.Contains("spawners") && data["spawners"].IsArray)
        {
            JsonData spawnerList = data["spawners"];
            spawners = new DungeonDepthRule[spawnerList.Count];

            for (int i = 0; i < spawners.Length; i++)
            {
                spawners[i] = new DungeonDepthRule();
                getString(spawnerList[i], "guid", out spawners[i].guid);
                getInt(spawnerList[i], "minDepth", out spawners[i].minDepth);
                getInt(spawnerList[i], "maxDepth", out spawners[i].maxDepth);
            }
        }

        getString(data, "treasureLootGUID", out treasureLootGUID);
        getInt(data, "version", out version);
        getFloat(data, "lifetime", out lifeTime);
        // An out argument is always assigned, so the field initializer is already overwritten when
        // the key is missing; the defaults of 10 rooms and depth 5 are restored here.
        if (!getInt(data, "maxRooms", out maxRooms))
        {
            maxRooms = 10;
        }
        if (!getInt(data, "maxDepth", out maxDepth))
        {
            maxDepth = 5;
        }

        getString(data, "entryRoom", out entryRoom);
        getString(data, "exitRoom", out exitRoom);
    }

    protected override ElementLayout _GetToolTip(Item item, bool addIcon)
    {
        ElementLayout toolTip = base._GetToolTip(item, addIcon);

        // Reads the lifetime from the item's own tangible data rather than from this instance.
        DungeonData data = (item.getTangibleData() as DungeonData);
        float lifetime = data.lifeTime;
        // Formats seconds as hh:mm:ss: 3725 gives 1 hour, 62 % 60 = 2 minutes and 3725 % 60 = 5
        // seconds, shown as 01:02:05.
        string duration = string.Format("{0:00}:{1:00}:{2:00}", (int)(lifetime / 3600), (int)(lifetime / 60) % 60, (int)lifetime % 60);
        toolTip.AddAttribute("Duration", duration);
        return toolTip;
    }
}

/// <summary>
/// One loot or spawner entry: a GUID with the minDepth and maxDepth values read from the same JSON
/// object.
/// </summary>
public class DungeonDepthRule
{
    public string guid;
    public int minDepth;
    public int maxDepth;
}
