/*
 * Holds one dungeon instance as a tree of rooms keyed by byte IDs and moves players between the
 * rooms' worlds. Setup creates the entry room and the script named by the data, then runs the
 * script's Generate on the main thread or right away. EnterRoomViaDoor turns a door index into a
 * move to a child, to the parent or out. EnterRoom gives a room a world on first use, queues
 * players who arrive while that world is being made, and warps them once it is ready.
 * worldGenerationLock guards room world IDs, the generating list and the wait queue across the
 * allocation callback and the main-thread work.
 */
using Jurassic.Library;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Dungeon
{

    public Dungeon()
    {

    }
    public Dictionary<byte, DungeonRoom> rooms = new Dictionary<byte, DungeonRoom>();
    private ushort dungeonID;
    public ushort ID { get { return dungeonID; } }
    public DungeonRoom rootRoom;
    /// <summary>
    /// Next ID to hand out; AddRoom post-increments it, so the root gets 0, its first child 1, and
    /// so on.
    /// </summary>
    private byte roomIndex = 0;
    public DungeonRoom DeepestRoom { get { return deepestRoom; } }
    /// <summary>
    /// Only End rooms are recorded here; it stays null if no End room is added under a parent.
    /// </summary>
    public DungeonRoom deepestRoom;

    private DungeonData data;
    public CustomData customData = new CustomData();
    public DungeonData Data { get { return this.data; } }
    private DungeonScript script;
    private static Factory<string, DungeonScript> dungeonScriptFactory = new Factory<string, DungeonScript>("Dungeons");
    public float lifeTime = 0.0f;
    /// <summary>
    /// Only players who enter room 0 are added here; Update drops killed ones and LeaveDungeon
    /// removes those who leave.
    /// </summary>
    public List<PlayerEntity> occupyingPlayers = new List<PlayerEntity>();
    public bool expired = false;
    private List<PlayerEntity> removedPlayers = new List<PlayerEntity>();
    /// <summary>
    /// Rooms whose world allocation has started but whose callback has not yet finished; EnterRoom
    /// checks it so a room is never allocated twice at once.
    /// </summary>
    private List<byte> generatingRooms = new List<byte>();
    /// <summary>
    /// Players waiting per room for generation to finish; a set, so repeated EnterRoom calls queue
    /// a player once.
    /// </summary>
    private Dictionary<byte, HashSet<PlayerEntity>> queuedToEnterRoom = new Dictionary<byte, HashSet<PlayerEntity>>();
    private object worldGenerationLock = new object();
    public System.Random rand = new System.Random();
    /// <summary>
    /// When false, EnterRoom indexes the new world's doors in their existing order instead of
    /// randomizing them.
    /// </summary>
    public bool randomizeDoors = true;

    
    public int RoomCount { get { return rooms.Count; } }
    /// <summary>
    /// Empties the tree and restarts IDs at 0, then adds a fresh entry room from data.entryRoom, so
    /// data must already be set by Setup.
    /// </summary>
    public DungeonRoom clear()
    {
        rooms.Clear();
        roomIndex = 0;
        deepestRoom = null;

        rootRoom = AddRoom(null, new RoomInfo()
        {

            doorCount = 2,
            worldFileName = this.data.entryRoom,

        });

        return rootRoom;
    }

    public void Setup(ushort dungeonID, DungeonData data, OnDungeonReady onDungeonReady, bool doGenerate = true)
    {
        this.data = data;
        this.dungeonID = dungeonID;

        lifeTime = data.lifeTime;

        // The root is created before the script, so it exists even if script creation fails and
        // the method returns early.
        rootRoom = AddRoom(null, new RoomInfo() {

            doorCount = 2,
            worldFileName = this.data.entryRoom,

        });

        // An unknown behaviour name logs an error and stops here, so no generation runs.
        if (!dungeonScriptFactory.Create(data.behaviour, out this.script))
        {
            Debug.LogError("The dungeon data faiiled to gnerate the dungeon script.");
            return;
        }
        Debug.Log("" + this.script + " " + doGenerate);

        // With doGenerate false the tree holds only the root room.
        if (!doGenerate)
            return;

        // With EGame.i present, generation is posted to the main thread and runs later; otherwise
        // Generate runs at once on the caller's thread.
        if (EGame.i != null)
        {
            ThreadEvents.AddThreadMessage(Threads.Main, new OnEngineMessage((ThreadMessage msg) =>
            {
                script.Generate(this, rootRoom, onDungeonReady);
            }));
        }
        else
        {
           script.Generate(this, rootRoom, onDungeonReady);
        }


       

    }

    public DungeonRoom getRoom(byte roomID)
    {
        DungeonRoom room = null;

        rooms.TryGetValue(roomID, out room);

        return room;
    }

    public void ReceiveDungeonMessage(string message)
    {
        script.ReceiveDungeonMessage(this, message);

    }

    public bool ReceiveRoomMessage(byte room, string message)
    {
        return script.ReceiveRoomMessage(this, room, message);
    }

    public void SendRoomMessageUpwards(byte room, string message)
    {
        // The message goes to the script for this room first; if it returns true the walk stops,
        // otherwise it climbs to the parent and stops after the root. For room 3 under 1 under 0,
        // an unhandled message is offered to 3, then 1, then 0.
        if (ReceiveRoomMessage(room, message))
        {
            return;
        }
        else if(this.rooms[room].parentRoom != null)
        {
            byte nextroom = this.rooms[room].parentRoom.roomID;
            SendRoomMessageUpwards(nextroom, message);
        }
    }
    


    public void Update()
    {
        // Killed players are collected first and removed afterwards, so the list is not changed
        // while being walked by index.
        for (int i = 0; i < occupyingPlayers.Count; i++)
        {
            if (occupyingPlayers[i]._killed)
                removedPlayers.Add(occupyingPlayers[i]);
        }

        if (removedPlayers.Count != 0)
        {
            for (int i = 0; i < removedPlayers.Count; i++)
            {
                occupyingPlayers.Remove(removedPlayers[i]);
            }
            removedPlayers.Clear();
        }
        
        script.Update(this);
    }



   

    /// <summary>
    /// Shuffles a copy of the loot rules and returns the GUID of the first whose depth range
    /// contains the room's depth, inclusive at both ends, giving a random pick among matches, or
    /// null if none match. A room at depth 2 matches a rule with min 1 and max 3 but not one with
    /// min 3.
    /// </summary>
    public string GetRoomLootTable(byte roomID)
    {
        DungeonRoom room = rooms[roomID];
        List<DungeonDepthRule> possibleLoot = new List<DungeonDepthRule>(this.data.loot);

        possibleLoot.Shuffle();

        for (int i = 0; i < possibleLoot.Count; i++)
        {
            if(possibleLoot[i].minDepth <= room.depth && possibleLoot[i].maxDepth >= room.depth)
            {
                return possibleLoot[i].guid;
            }
        }

        return null;
    }

    /// <summary>
    /// Same random pick over spawner rules, but when floor is true a candidate whose SpawnData
    /// lacks spawnFloor is skipped and the next shuffled rule is tried.
    /// </summary>
    public SpawnData GetRoomSpawner(bool floor, byte roomID)
    {
        DungeonRoom room = rooms[roomID];
        List<DungeonDepthRule> possibleSpawners = new List<DungeonDepthRule>(this.data.spawners);
        possibleSpawners.Shuffle();
        for (int i = 0; i < possibleSpawners.Count; i++)
        {
            if (possibleSpawners[i].minDepth <= room.depth && possibleSpawners[i].maxDepth >= room.depth)
            {
                SpawnData data = EGame.i.getDatabase().getTangible<SpawnData>(possibleSpawners[i].guid);

                if (floor == true && data.spawnFloor != true)
                {
                    continue;
                }
                else
                {
                    return data;
                }
                
            }
        }

        return null;
    }

    /// <summary>
    /// Gives the room the next ID, links it under its parent and sets its depth to the parent's
    /// plus one; a root keeps its initial depth.
    /// </summary>
    public DungeonRoom AddRoom(DungeonRoom parent, RoomInfo newRoomInfo)
    {
        DungeonRoom r = new DungeonRoom(newRoomInfo);

        r.roomID = roomIndex++;
        r.parentRoom = parent;

        if(parent != null)
            r.parentRoomID = parent.roomID;

        if (parent != null)
        {
            r.depth = parent.depth + 1;

            // An End room replaces deepestRoom when it is at least as deep, so of two End rooms at
            // depth 3 the later one wins, while a later End at depth 2 does not.
            if (deepestRoom == null || deepestRoom.depth <= r.depth)
            {
                if (newRoomInfo.roomType == RoomType.End)
                    deepestRoom = r;
            }
            // Child order here fixes door numbers: the first child added is reached through door
            // 1, the second through door 2.
            parent.linkedRooms.Add(r);
        }

        // A duplicate ID is only logged; the Dictionary.Add below still throws for it.
        if (rooms.ContainsKey(r.roomID))
        {
            Debug.LogError("Dungeon already contains RoomID : " + r.roomID);
        }

        rooms.Add(r.roomID, r);

        return r;
    }

    /// <summary>
    /// Door 0 leads to the parent, or out of the dungeon from the Entry room. Doors 1 to N lead to
    /// the N children in order, and any higher door leaves. In a room with two children, door 2
    /// enters the second child at its door 0, and door 3 exits.
    /// </summary>
    public void EnterRoomViaDoor(PlayerEntity player, byte currentRoomID, byte doorIndex, onCallback onWarped)
    {
       
        DungeonRoom cRoom = rooms[currentRoomID];

        if (doorIndex > 0)
        {
            if (doorIndex > cRoom.linkedRooms.Count)
            {
                LeaveDungeon(player);
            }
            else
            {
                //Go to a linked door
                DungeonRoom room = cRoom.linkedRooms[doorIndex - 1];
                EnterRoom(player, room.roomID, 0, onWarped);
            }
        }
        else if (doorIndex == 0 && cRoom.roomInfo.roomType == RoomType.Entry)//Else leave dungeon
        {
            LeaveDungeon(player);
        }
        else
        {

            // Going up: this room's place among the parent's children gives the arrival door, so
            // leaving child index 1 lands at the parent's door 2.
            for (int i = 0; i < cRoom.parentRoom.linkedRooms.Count; i++)
            {
                if (cRoom.parentRoom.linkedRooms[i].roomID == currentRoomID)
                {
                    EnterRoom(player, cRoom.parentRoom.roomID, (byte)(i + 1), onWarped);
                    break;
                }
            }
        }


    }

    private void LeaveDungeon(PlayerEntity player)
    {
        // The home skiff is used only when it exists and has not been removed; otherwise the
        // player goes to the master pod, both in the overworld.
        if (player.homeSkiff == null || player.homeSkiff.placeable._removed == true)
        {
            EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, player, EGame.i.getOverworld(), false, true);
        }
        else
        {
            EGame.i.WarpEntity(player.homeSkiff.placeable.Middle, player, EGame.i.getOverworld(), false, true);
        }
        occupyingPlayers.Remove(player);

        script.LeaveDungeon(this, player);

        if (gc.net.IsServer)
        {
            player.playerLink.CloseDungeonMap();
        }
        else
        {
            DungeonMapUIAPI.CloseDungeonMap(player);
        }

    }

    public void EnterRoom(PlayerEntity player, byte roomID, byte targetDoorID , onCallback onWarped)
    {
        // Unknown room IDs return at once, and onWarped is not called.
        lock (worldGenerationLock)
        {
            if (!rooms.ContainsKey(roomID))
            {
                return;
            }

            DungeonRoom room = rooms[roomID];

            // A recorded world that no longer exists is treated as unallocated: the ID goes back
            // to 0 and the stale wait queue is dropped, so the room gets a fresh world below.
            if (room.worldID != 0)
            {
                EdgeAlternateWorld inWorld = (EdgeAlternateWorld)EGame.i.getWorldByID(room.worldID);

                if (inWorld == null)
                {
                    room.worldID = 0;
                    queuedToEnterRoom.Remove(roomID);
                }

            }

            // Starts allocation at most once per room; calls made while it is still running fall
            // through to the queueing branch.
            if (room.worldID == 0 && !generatingRooms.Contains(roomID))
            {



                generatingRooms.Add(roomID);
                Debug.Log("Ok I allocated a world to room : " + roomID);

                // The callback records the world on the room, tags the world with this dungeon and
                // room, loads data and custom data, and then randomizes or indexes doors for Room
                // and End rooms only.
                EGame.i.getWorldManager().AllocateStaticWorld(room.roomInfo.worldFileName, true, delegate (ushort worldID)
                {
                    lock (worldGenerationLock)
                    {
                        Debug.Log("Room " + roomID + " -> world " + worldID);

                        EdgeAlternateWorld aworld = (EdgeAlternateWorld)EGame.i.getWorldByID(worldID);


                        room.worldID = worldID;
                        aworld.dungeonID = dungeonID;
                        aworld.roomID = roomID;
                       

                        Dungeon newDungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(dungeonID);
                        if (newDungeon != null)
                        {
                            aworld.LoadWorldData(newDungeon.data);
                        }
                        

                        aworld.LoadWorldCustomData();

                        if (randomizeDoors)
                        {
                            if (room.roomInfo.roomType == RoomType.Room || room.roomInfo.roomType == RoomType.End)
                                aworld.RandomizeDoors(this, room);
                        }
                        else
                        {
                            if (room.roomInfo.roomType == RoomType.Room || room.roomInfo.roomType == RoomType.End)
                                aworld.IndexDoors(this, room);
                        }



                        // The warp runs on the main thread and moves every player queued for this
                        // room; only then is the generating mark cleared and onWarped called once
                        // for the whole batch.
                        ThreadEvents.Main(() =>
                        {
                            lock (worldGenerationLock)
                            {
                                HashSet<PlayerEntity> playersWaitingForRoom = null;

                                if (queuedToEnterRoom.TryGetValue(roomID, out playersWaitingForRoom))
                                {
                                    foreach(PlayerEntity plyr in playersWaitingForRoom)
                                    {
                                        // In both branches only room 0 adds a player to
                                        // occupyingPlayers.
                                        if (roomID == 0 && !occupyingPlayers.Contains(plyr))
                                            occupyingPlayers.Add(plyr);

                                        aworld.placeableLayer.DungeonEnterRoom(plyr);
                                        script.EnterRoom(this, plyr, room, targetDoorID);
                                        Debug.Log("Warping " + plyr.name + " into room " + roomID + " -> world " + worldID);

                                        // The arrival point is chosen by name from the door index,
                                        // for example EntryDoor2 when targetDoorID is 2.
                                        EGame.i.WarpEntity("EntryDoor" + targetDoorID, plyr, aworld, true);

                                        if (gc.net.IsServer)
                                        {
                                            plyr.playerLink.EnterDungeonRoom(roomID);
                                        }
                                        else
                                        {
                                            DungeonMapUIAPI.EnterRoom(plyr, roomID);
                                        }
                                        
                                    }
                                    
                             
                                    queuedToEnterRoom.Remove(roomID); 
                                }

                                
                                generatingRooms.Remove(roomID);
                                onWarped();
                            }
                        });
                    }

                });
            }
            // If worldID is still unset, the caller who started generation is queued here as well,
            // so the callback warps it along with later arrivals; waiting players are moved to the
            // origin of world 1 meanwhile.
            if(generatingRooms.Contains(roomID) && room.worldID == 0)
            {
                HashSet<PlayerEntity> playersWaitingForRoom = null;
                if (!queuedToEnterRoom.TryGetValue(roomID, out playersWaitingForRoom))
                {
                    playersWaitingForRoom = new HashSet<PlayerEntity>();
                    queuedToEnterRoom.Add(roomID, playersWaitingForRoom);
                }
                if (!playersWaitingForRoom.Contains(player))
                {
                    Debug.Log(player.name + " Waiting for room generation : " + roomID);
                    playersWaitingForRoom.Add(player);
                   
                    EGame.i.WarpEntity(Vector2.zero, player, EGame.i.getWorldByID(1), false, true);
                    

                }
              
                
                   

            }
            else
            {
                // The room already has a world: occupancy is updated now, and the warp is posted
                // to the main thread with onWarped called after it.
                EdgeAlternateWorld aworld = (EdgeAlternateWorld)EGame.i.getWorldByID(room.worldID);
                if (roomID ==0 && !occupyingPlayers.Contains(player))
                    occupyingPlayers.Add(player);

                ThreadEvents.Main(() =>
                {
                    lock (worldGenerationLock)
                    {
                        aworld.placeableLayer.DungeonEnterRoom(player);
                        Debug.Log(player.name + " entering existing room " + roomID + " -> ( Allocated : " + aworld.worldID);
                        script.EnterRoom(this, player, room, targetDoorID);
                        EGame.i.WarpEntity("EntryDoor" + targetDoorID, player, aworld, true);
                        if (gc.net.IsServer)
                        {
                            player.playerLink.EnterDungeonRoom(roomID);
                        }
                        else
                        {
                            DungeonMapUIAPI.EnterRoom(player, roomID);
                        }
                        onWarped();
                    }
                });
            }
                
                
               

            
        }
        
    }

 
    /// <summary>
    /// Builds an indented text tree with two spaces per depth level. Each line is tagged with its
    /// depth and its index among its siblings, not its room ID, and the highlight room gets an
    /// arrow. A root with two children gives RID 0 at depth 0, then RID 0 and RID 1 at depth 1. The
    /// roomIndex parameter hides the field of the same name.
    /// </summary>
    public string DumpRooms(DungeonRoom room, int depth = 0, int roomIndex = 0, DungeonRoom highlight = null)
    {
        string ret = string.Empty;
        string indent = string.Empty;
        for (int i = 0; i < depth * 2; i++)
        {
            indent += " ";
        }

        if (room != highlight)
        {
            ret = indent + "[D : " + depth + ", RID : " + roomIndex + "] " + room.roomInfo.worldFileName + "\n";
        }
        else
        {
            ret = indent + "[D : " + depth + ", RID : " + roomIndex + "] " + room.roomInfo.worldFileName + " <-- \n";
        }
       
        for (int i = 0; i < room.linkedRooms.Count; i++)
        {
            ret += DumpRooms(room.linkedRooms[i], depth + 1, i, highlight);
        }

        return ret;
    }

    public EdgeAlternateWorld GetRoomWorld(byte roomID)
    {
        DungeonRoom room = rooms[roomID];

        EdgeAlternateWorld aworld = (EdgeAlternateWorld)EGame.i.getWorldByID(room.worldID);
        return aworld;

         
        
        
    }
}
