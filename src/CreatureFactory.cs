/*
 * Turns creature data into spawned creatures. A named factory maps the data's behaviour string to
 * a new ScriptedEntityBehaviour, which the world spawns together with the data.
 * CreateScriptBehaviour exposes that lookup on its own.
 */
using UnityEngine;

public class CreatureFactory
{
    private Factory<string, ScriptedEntityBehaviour> factory;

    public CreatureFactory()
    {
        factory = new Factory<string, ScriptedEntityBehaviour>(f.S.A.jn(-1639522942));
    }

    public Creature Create(CreatureData data, World world, float x, float y, bool ignoreLimitation = false)
    {
        ScriptedEntityBehaviour behaviour = null;

        // With 60 creatures alive a 61st may still spawn. From 61 onward, Create returns null
        // unless ignoreLimitation is set.
        if (!ignoreLimitation && Creature.CreatureCount > 60)
            return null;

        if (data == null)
            return null;

        if (!factory.Create(data.behaviour, out behaviour))
            return null;

        Creature creature = (Creature)world.spawnEntity((int)EntityType.Creature, x, y, new ScriptedEntitySettings() { data = data, script = behaviour });        creature.info.worldID = world.worldID;

        if (gc.net.IsServer)
            gc.net.RegisterSubject(creature);

        return creature;
    }

    public ScriptedEntityBehaviour CreateScriptBehaviour(string behaviour)
    {
        ScriptedEntityBehaviour script = null;

        if (!factory.Create(behaviour, out script))
            return null;

        return script;
    }
}
