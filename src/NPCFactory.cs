/*
 * Builds NPC entities from NPCData. A string-keyed factory for the "NPCs" group turns the data's
 * behaviour name into a script, and the world spawns the entity with that script. On a server, the
 * new NPC is then registered as a network subject.
 */
using UnityEngine;

public class NPCFactory
{

    Factory<string, ScriptedEntityBehaviour> factory;

    public NPCFactory()
    {
        factory = new Factory<string, ScriptedEntityBehaviour>("NPCs");
    }

    public NPC Create(NPCData data, World world, float x, float y)
    {
        ScriptedEntityBehaviour behaviour = null;
        if (data == null)
            return null;

        factory.Create(data.behaviour, out behaviour);

        NPC npc = (NPC)world.spawnEntity(9, x, y, new ScriptedEntitySettings
        {
            data = data,
            script = behaviour
        });

        // The world id is set on the NPC's network info before the server registers it as a
        // subject.
        npc.info.worldID = world.worldID;

        if (gc.net.IsServer)
            gc.net.RegisterSubject(npc);

        return npc;
    }

    public ScriptedEntityBehaviour CreateScriptBehaviour(string behaviour)
    {
        ScriptedEntityBehaviour behav = null;
        if (!factory.Create(behaviour, out behav))
            return null;
        return behav;
    }
}
