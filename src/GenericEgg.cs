/*
 * An egg creature that targets players, falls under gravity, and runs a fixed state chain on the
 * server. That chain is birth, then waiting for a target, then two timed phases, then hatching,
 * which ends in suicide. The timers Phase1 to Phase3 are reset on entry to the matching state.
 */
using UnityEngine;

[Factory("Creatures", "GenericEgg")]
public class GenericEgg : BaseCreature
{
    public Timer Phase1 = new Timer(5f);
    public Timer Phase2 = new Timer(5f);
    public Timer Phase3 = new Timer(8f);

    public int creaturesToSpawn = 2;
    public int creaturesSpawned = 0;
    public CreatureData orbData;

	public GenericEgg () {}
			
	public override void BaseCreature_OnInit()
	{ 
        targetEntityTypeID = (int)EntityType.Player;
        targetFactionID = (int)Faction.Player;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;

        SetAnimation("CaveEggIdle");

        // Only non-client instances start the state chain.
        if (!gc.net.IsClient)
            FSM.ChangeState(GenericEggBirth.i);
    }

    /// <summary>
    /// Overrides the base update with an empty body that does not call base, so the egg's behaviour
    /// comes only from its states.
    /// </summary>
    public override void BaseCreature_Update()
    {
    }

    public void KillMe()
    {
        // Passes its own entity as the killer.
        scriptedEntity.murdered(scriptedEntity);
    }

}
