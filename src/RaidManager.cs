/*
 * Keeps a world's raids in a list locked on every change. CreateRaid looks up creature data by
 * GUID, lists the raid, registers it for networking on the server and releases its first creature.
 * Load replays saved entries through CreateRaid. Save writes each raid's GUID, job, start and
 * target.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The raids of one world: created (and released) on the server, added on clients as they arrive, saved with the world
/// </summary>
public class RaidManager
{
    private EdgeDynamicWorld world;
    private List<Raid> raids = new List<Raid>();

    public RaidManager(EdgeDynamicWorld world)
    {
        this.world = world;
    }

    public Raid CreateRaid(string guid, RaidJob job, Vector2 start, Vector2 target)
    {
        CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(guid);
        // An unknown GUID returns null with nothing listed or registered.
        if (data == null)
            return null;

        Raid raid = new Raid(world, data, job, start, target);
        ForceAdd(raid);
        if (gc.net.IsServer)
            ENet.i.RegisterSubject(raid);
        raid.Release();
        return raid;
    }

    public void ForceAdd(Raid raid)
    {
        // ForceAdd skips lookup, registration and Release; it only lists a raid built elsewhere.
        lock (raids)
            raids.Add(raid);
    }

    public void Remove(Raid raid)
    {
        lock (raids)
            raids.Remove(raid);
        if (gc.net.IsServer)
            ENet.i.UnregisterSubject(raid);
    }

    public void Load(BinaryReader reader)
    {
        // The count is a single byte, matching Save's write.
        byte count = reader.ReadByte();
        for (int i = 0; i < count; i++)
        {
            string guid = reader.ReadString();
            RaidJob job = (RaidJob)reader.ReadByte();
            Vector2 start = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            Vector2 target = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            // Raid state is not saved, so loaded raids restart in TargetPathing. A failed lookup
            // is logged and the remaining entries still load.
            if (CreateRaid(guid, job, start, target) == null)
                Debug.Log(guid + " raid failed to create on Load");
        }
    }

    public void Save(BinaryWriter writer)
    {
        lock (raids)
        {
            writer.Write((byte)raids.Count);
            foreach (Raid raid in raids)
            {
                writer.Write(raid.data.guid);
                writer.Write((byte)raid.job);
                writer.Write(raid.start.x);
                writer.Write(raid.start.y);
                writer.Write(raid.target.x);
                writer.Write(raid.target.y);
            }
        }
    }
}
