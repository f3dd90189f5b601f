/*
 * Builds drones from DroneData. It creates the named behaviour through a string-keyed factory,
 * spawns the entity in the given world and, on the server, registers it for replication. It
 * returns null when data is null or the behaviour name is unknown to the factory, and in that case
 * nothing is spawned.
 */
using UnityEngine;

public class DroneFactory 
{
    private Factory<string, ScriptedEntityBehaviour> factory;

    public DroneFactory()
    {
        factory = new Factory<string, ScriptedEntityBehaviour>("EtherDrive.Game.Entity.Behaviour");
    }

    public Drone Create(DroneData data, World world, float x, float y)
    {
        ScriptedEntityBehaviour behaviour = null;
        if (data == null)
            return null;

        if (!factory.Create(data.behaviour, out behaviour))
        {
           return null;
        }
        Drone outEntity = (Drone)world.spawnEntity((byte)EntityType.Drone, x, y, new ScriptedEntitySettings() { data = data, script = behaviour});
        // Position and world ID are copied into the network info because Drone's Add packet writes
        // info.worldID for clients.
        outEntity.info.position = new Vector2(x, y);
        outEntity.info.worldID = world.worldID;

        if (gc.net.IsServer)
        {
            gc.net.RegisterSubject(outEntity);

        }

        return outEntity;
    }

    /// <summary>
    /// Used on the receiving side of a drone's Add packet; it returns null for an unknown behaviour
    /// name.
    /// </summary>
    public ScriptedEntityBehaviour CreateScriptBehaviour(string behaviour)
    {
        ScriptedEntityBehaviour behaviorOut = null;
             if (!factory.Create(behaviour, out behaviorOut))
             {
                 return null;
             }

             return behaviorOut;    
    }

}
