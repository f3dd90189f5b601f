/*
 * Represents one raid as a network subject sent to every connection. Release spawns a creature at
 * the start point into the squad. SetState hands each state change to every squad member and, on
 * the server, sends it as a one-byte subject message. Clients rebuild the raid from the Add packet
 * written by CreatePacket and take later states from Message packets. The write order in
 * CreatePacket must match the read order in ReceivePacket.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A raid on a world: a squad of one creature kind sent from a start towards a target for a job; its members follow the raid's state (OnRaidCommand)
/// </summary>
public class Raid : INetworkSubject
{
    NetworkSubjectInfo _info = new NetworkSubjectInfo();

    public EdgeDynamicWorld world;
    public CreatureData data;
    public RaidJob job;
    public RaidState state = RaidState.TargetPathing;
    public Vector2 start;
    public Vector2 target;
    public List<Creature> squad = new List<Creature>();

    public Raid()
    {
        // Set in the parameterless constructor so the full constructor, which chains through
        // this(), gets it too.
        info.networkScope = NetworkScope.All;
    }

    public Raid(EdgeDynamicWorld world, CreatureData data, RaidJob job, Vector2 start, Vector2 target) : this()
    {
        this.world = world;
        this.data = data;
        this.job = job;
        this.start = start;
        this.target = target;
    }

    public NetworkSubjectInfo info { get { return _info; } }

    public byte SubjectTypeID { get { return (byte)NetSubjects.Raid; } }

    public int SubjectChannelID { get { return 1; } }

    public void Release()
    {
        Creature creature = EGame.i.getCreatureFactory().Create(data, world, start.x, start.y, true);
        // If the factory returns null, the squad is unchanged but the current state is still
        // re-sent below.
        if (creature != null)
            squad.Add(creature);
        SetState(state);
    }

    public void SetState(RaidState state)
    {
        this.state = state;
        // Members are told before any message goes out; on a client only local state and squad
        // change.
        foreach (Creature creature in squad)
            creature.OnRaidCommand(this, state);

        if (gc.net.IsServer)
        {
            var msg = gc.net.CreateMessage();
            msg.Write((byte)state);
            info.SendSubjectMessage(this, true, msg);
        }
    }

    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        // Only the Add event carries a payload; other events append nothing.
        if (eventType != SubjectEvent.Add)
            return;
        // Layout: world ID, creature uniqueID, job byte, state byte, then start x, y and target x,
        // y.
        evt.message.Write(world.worldID);
        evt.message.Write(data.uniqueID);
        evt.message.Write((byte)job);
        evt.message.Write((byte)state);
        evt.message.Write(start.x);
        evt.message.Write(start.y);
        evt.message.Write(target.x);
        evt.message.Write(target.y);
    }

    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                // The cast uses as, so a world of another type leaves world null.
                world = EGame.i.getWorldByID(evt.message.ReadUInt16()) as EdgeDynamicWorld;
                data = EGame.i.getDatabase().getTangible<CreatureData>(evt.message.ReadUInt32());
                job = (RaidJob)evt.message.ReadByte();
                state = (RaidState)evt.message.ReadByte();
                // Arguments are evaluated left to right, so x is read before y, matching the write
                // order.
                start = new Vector2(evt.message.ReadFloat(), evt.message.ReadFloat());
                target = new Vector2(evt.message.ReadFloat(), evt.message.ReadFloat());
                break;
            case SubjectEvent.Message:
                // A Message only stores the new state; unlike SetState it does not notify squad
                // members.
                state = (RaidState)evt.message.ReadByte();
                break;
        }
    }

    public void OnDisconnected()
    {
        // Only the squad references are dropped; the creatures are not removed here.
        squad.Clear();
    }
}
