/*
 * A scripted entity that is replicated within its sector of the network. On the server it pushes
 * its position to clients every 0.1 seconds and unregisters itself when killed. The Add packet
 * carries its world ID and its data's unique ID. The receiving side reads these back in the same
 * order, looks up the world and the DroneData, builds the behaviour through the drone factory and
 * adds itself to that world.
 */
using UnityEngine;
using LitJson;
using Lidgren.Network;

public class Drone : ScriptedEntity
{



    /// <summary>
    /// Throttles position sends in update; it is reset after each send, so at most one update goes
    /// out per 0.1 seconds.
    /// </summary>
    Timer updateRate = new Timer(0.1f);

    public override byte SubjectTypeID
    {
        get
        {
            return 17;
        }
    }

    public Drone(World world, float x, float y, EntitySettings settings)
        : base(world, x, y, settings)
    {
        this.info.networkScope = NetworkScope.Sector;
        factionID = 1;
        this.entityTypeID = (byte)EntityType.Drone;

    }

    

    public override void update()
    {
        base.update();

        if (gc.net.IsServer && this.updateRate.expired())
        {
            // Copying pos into info just before sending keeps the replicated position current.
            info.position = pos;
            info.SendSubjectUpdated(this);
            this.updateRate.reset();
        }
    }

    public override void kill()
    {
        base.kill();
        if (gc.net.IsServer)
            gc.net.UnregisterSubject(this);
    }


    #region Packet Handlers

    public override void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {


        switch (eventType)
        {
            case SubjectEvent.Add:
                // These two values are written before the base packet data, and ReceivePacket
                // reads them back in this order before calling the base, so both sides must stay
                // in step.
                evt.message.Write(info.worldID);

                evt.message.Write(data.uniqueID);
     
                break;
        }

        base.CreatePacket(eventType, evt);
    }

    public override void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                this.currentWorld = EGame.i.getWorldByID(evt.message.ReadUInt16());
                DroneData data = EGame.i.getDatabase().getTangible<DroneData>(evt.message.ReadUInt32());
                
                // An unknown data ID leaves the drone unconfigured and not added, although
                // currentWorld has already been set from the packet.
                if (data != null)
                {
                    LoadSettings(new ScriptedEntitySettings()
                    {

                        data = data,
                        script = EGame.i.getDroneFactory().CreateScriptBehaviour(data.behaviour)

                    });

                    currentWorld.deferredAdd(this);
                }
                break;
            case SubjectEvent.Remove:
                // Removal is deferred to the world, so the drone leaves it later rather than
                // during packet handling.
                currentWorld.deferredRemove(this);
                break;
        }
        base.ReceivePacket(eventType, evt);
    }
    #endregion
}
