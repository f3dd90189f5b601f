/*
 * Builds a dungeon as a tree of rooms from the dungeon data's room list, then handles gate
 * unlocking during play. Generation buckets rooms by type and grows the tree recursively from the
 * root within depth and room-count limits. It then swaps required rooms into matching generated
 * slots, makes the deepest room the exit, and calls onDungeonReady last. Gate rooms grow lever
 * branches. OpenGates messages count toward a room's GATE_REQUIRES, and reaching that count opens
 * every DungeonGate in the room's world. roomsByType and branches are instance state changed
 * during generation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[FactoryAttribute("Dungeons", "TestDungeon")]
public class TestDungeon :DungeonScript {

    //Rooms in this dungeon set, mapped by type.
    Dictionary<RoomType, List<RoomInfo>> roomsByType = new Dictionary<RoomType, List<RoomInfo>>();
    /// <summary>
    /// Running estimate of open branch ends, used to steer toward narrower rooms near the room
    /// budget.
    /// </summary>
    int branches = 0;

    public TestDungeon()
    {
    }

    public override void Generate(Dungeon dungeon, DungeonRoom rootRoom, OnDungeonReady onDungeonReady)
    {
        GenerateDungeon( dungeon, rootRoom, onDungeonReady);
    }

    //Queue rooms in dungeon
    void GenerateDungeon( Dungeon dungeon, DungeonRoom rootRoom, OnDungeonReady onDungeonReady )
    {
        // Unique rooms are later removed from their bucket when picked.
        foreach( RoomInfo roomInfo in dungeon.Data.rooms)
        {
            List<RoomInfo> rInfos = new List<RoomInfo>();
            if(roomsByType.ContainsKey(roomInfo.roomType))
            {
                rInfos = roomsByType[roomInfo.roomType];
            }else{
                rInfos = new List<RoomInfo>();
                roomsByType.Add(roomInfo.roomType, rInfos);
            }

            rInfos.Add(roomInfo);
        }

        Debug.Log("Created Rooms");
        GenerateRooms(dungeon, rootRoom, false);
        Debug.Log("Created Branches");

        // Required rooms go in first and the exit last, so the exit overwrites whatever holds the
        // deepest room.
        ReplaceAddRequired(dungeon, rootRoom);
        AddExitRoom(dungeon, rootRoom);

        onDungeonReady( dungeon.ID );
    }

    /// <summary>
    /// Picks uniformly among rooms of the given type that differ from the parent's own info, have
    /// doorCount within [minDoor, maxDoor], are not required and allow this depth. At least one
    /// candidate must exist, or the index throws. A unique pick leaves its bucket.
    /// </summary>
    RoomInfo GetRandomByType( Dungeon dungeon, DungeonRoom parent, RoomType roomType, int depth, int minDoor = 1, int maxDoor = 10)
    {
        List<RoomInfo> rInfo = roomsByType[roomType];
        List<RoomInfo> available = new List<RoomInfo>();
        for(int i=0; i < rInfo.Count; i++)
        {
            // don't make a deadline to itself
            if( parent != null && parent.roomInfo == rInfo[i] )
                continue;

            if(rInfo[i].doorCount < minDoor || rInfo[i].doorCount > maxDoor)
                continue;

            if(!rInfo[i].required && depth >= rInfo[i].minDepth)
                available.Add( rInfo[i] );
        }
        
        RoomInfo room = available[ dungeon.rand.Next(0,available.Count) ];
        if(room.unique) rInfo.Remove(room);
        return room;
    }


    void ReplaceAddRequired(Dungeon dungeon, DungeonRoom root)
    {
        List<RoomInfo> requiredRooms = new List<RoomInfo>();
        foreach(RoomInfo r in dungeon.Data.rooms)
        {
            if(r.required)
                requiredRooms.Add( r );
        }

        if(requiredRooms.Count == 0)
            return;

        foreach(RoomInfo required in requiredRooms)
        {
            DungeonRoom repl = null;
            LocateReplaceable( root, required, ref repl );
            if(repl != null)
                repl.roomInfo = required;
            else{
                Debug.LogError("COULD NOT LOCATE REPLACEABLE FOR: " + required.worldFileName);
            }
        }
    }

    void AddExitRoom( Dungeon dungeon, DungeonRoom root )
    {
        // The exit room has two doors and replaces whatever the deepest room held.
        dungeon.DeepestRoom.roomInfo = new RoomInfo(){ worldFileName = dungeon.Data.exitRoom, doorCount = 2, roomType = RoomType.Exit };
    }
    /// <summary>
    /// Depth-first search. A matching room stops descent on that path, and because replaceable is
    /// overwritten, the last match found wins.
    /// </summary>
    void LocateReplaceable( DungeonRoom checkRoom, RoomInfo requiredRoom, ref DungeonRoom replaceable )
    {
        if(checkRoom.roomInfo.roomType == requiredRoom.roomType && checkRoom.roomInfo.doorCount == requiredRoom.doorCount && checkRoom.depth >= requiredRoom.minDepth)
        {
            replaceable = checkRoom;
        }else{
            foreach( DungeonRoom room in checkRoom.linkedRooms)
                LocateReplaceable( room, requiredRoom, ref replaceable);
        }
    }

    void GenerateRooms( Dungeon dungeon, DungeonRoom parent, bool creatingLevers, int depth = 0)
    {
        // The root call passes 0, so the root's children are at depth 1.
        depth ++;
        // A gate building levers gets doorCount - 2 lever branches plus one exhaust branch. For
        // example, 4 doors give 2 lever branches and 1 exhaust room.
        if(parent != null && parent.roomInfo.roomType == RoomType.Gate && creatingLevers )
        {   
            for(int i=0; i< parent.roomInfo.doorCount - 2; i++)
            {
                // At the room or depth limit, a branch ends straight in a Lever room. Otherwise a
                // Room is added and its subtree keeps building toward a lever.
                if( dungeon.RoomCount > dungeon.Data.maxRooms || depth > dungeon.Data.maxDepth - 1)
                {
                    dungeon.AddRoom( parent, GetRandomByType(dungeon, parent, RoomType.Lever, depth, 1));
                }else{
                    DungeonRoom lever = dungeon.AddRoom( parent, GetRandomByType(dungeon, parent, RoomType.Room, depth, 1));
                    GenerateRooms(dungeon, lever, true, depth);
                }
            }

            DungeonRoom exhaust = dungeon.AddRoom( parent, GetRandomByType(dungeon, parent, RoomType.Room, depth, 1));
            GenerateRooms(dungeon, exhaust, false, depth);
        }else{
            bool wasLocked = false;
            // One door leads back to the parent, so a room gets doorCount - 1 children.
            for(int i=0; i< parent.roomInfo.doorCount - 1; i++)
            {
                // A 20% chance per door, at most one gate per room, never inside a lever branch,
                // and only when the data has Gate rooms.
                bool addLocked = !creatingLevers && !wasLocked && dungeon.rand.NextDouble() > .8 && roomsByType.ContainsKey(RoomType.Gate);
                
                int max = dungeon.Data.maxDepth - 1;
                // Keeps two levels spare below a gate for its lever subtree.
                if(addLocked)
                    max -= 2;
                
                if( dungeon.RoomCount > dungeon.Data.maxRooms || depth > max )
                {
                    // In a lever branch, the first door's chain ends in a Lever and the other
                    // doors end in End rooms.
                    if(creatingLevers && i == 0)
                    {
                        dungeon.AddRoom( parent, GetRandomByType(dungeon, parent, RoomType.Lever, depth, 1));
                    }else{
                        dungeon.AddRoom( parent, GetRandomByType(dungeon, parent, RoomType.End, depth, 1));
                    }
                }else if(addLocked){
                    
                    RoomInfo gateRoom = GetRandomByType(dungeon, parent, RoomType.Gate, depth, 1);
                    DungeonRoom lock_room = dungeon.AddRoom( parent, gateRoom );
                    // One lock is required per lever branch built below, matching the doorCount -
                    // 2 loop.
                    lock_room.customData.add("GATE_REQUIRES", gateRoom.doorCount - 2);
                    lock_room.customData.add("GATE_LOCKS", 0);
                    GenerateRooms(dungeon, lock_room, true, depth );
                    wasLocked = true;
                }else{
                    int currCount = dungeon.RoomCount;
                    int nBranches = currCount + branches;
                    RoomInfo next = null;
                    // For example, with maxRooms 30, a RoomCount of 20 plus 6 branches gives 26,
                    // which is over 25, so only 1-2 door rooms are picked to close branches. Above
                    // that budget, rooms shallower than depth 3 need at least 3 doors, and deeper
                    // ones need at least 2.
                    if( nBranches > dungeon.Data.maxRooms - 5 )
                    {
                        next = GetRandomByType( dungeon, parent, RoomType.Room, depth, 1, 2);
                    }else if(depth < 3){
                        next = GetRandomByType( dungeon, parent, RoomType.Room, depth, 3);
                    }else{
                        next = GetRandomByType( dungeon, parent, RoomType.Room, depth, 2);
                    }

                    if(next.doorCount > 2)
                    {
                        branches += next.doorCount - 2;
                    }else if(next.doorCount == 1)
                    {
                        branches--;
                    }

                    DungeonRoom room = dungeon.AddRoom(parent, next);

                    // Lever duty passes down only the first door.
                    GenerateRooms(dungeon, room, (creatingLevers && i==0), depth );
                }
            }
        }
    }

    public override bool ReceiveRoomMessage(Dungeon dungeon, byte roomID, string message )
    {
        DungeonRoom r = dungeon.getRoom(roomID);
        
        if(message == "OpenGates")
        {
            // A repeated OpenGates on a room without GATE_REQUIRES returns true without counting
            // again.
            if(r.customData.contains("LOCK_RECEIVED") && !r.customData.contains("GATE_REQUIRES"))
                return true;
            r.customData.add("LOCK_RECEIVED", true);
            return CheckGateUnlocks( r, true );
        }
        return false;
    }
    public override void EnterRoom(Dungeon dungeon, PlayerEntity player, DungeonRoom room,byte targetDoorID )
    {
        // Re-checks on entry without counting, so gates open when the required count is already
        // met.
        CheckGateUnlocks(room, false);
    }
    bool CheckGateUnlocks( DungeonRoom room, bool add )
    {
        if(!room.customData.contains("GATE_REQUIRES"))
            return false;

        int req = 0;
        room.customData.get<int>("GATE_REQUIRES",out req);
        int cur = 0;
        room.customData.get<int>("GATE_LOCKS",out cur);

        if(add)
        {
            cur ++;
            room.customData.set("GATE_LOCKS",cur);
        }

        // For example, with GATE_REQUIRES 2, the first lock gives 1 and the gates stay shut, and
        // the second gives 2 and opens them. The result is false if the world is not an
        // EdgeAlternateWorld.
        if(cur >= req)
        {
            EdgeAlternateWorld w = EGame.i.getWorldByID(room.worldID) as EdgeAlternateWorld;
            if(w != null)
            {
                List<DungeonGate> gates = w.placeableLayer.GetPlaceables<DungeonGate>();

                foreach(DungeonGate gate in gates)
                {
                    gate.Open = true;
                }

                return true;
            }
        }

        return false;
    }
    
}
