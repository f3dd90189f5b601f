/*
 * Settling state for a vent. On the first terrain collision while standing, it plays the landing
 * sound and the "Startup" animation. When that animation reaches frame 6, it switches to "Idle"
 * and hands the state machine to VentIdle.
 */
using UnityEngine;

public class VentSettle : FState<BaseCreature>
{
	const float MAX_WALL_TIME = 2.0f;
	public static VentSettle i = new VentSettle();
    public void doEnter(FSM<BaseCreature> fsm, VolcanicVent entity)
	{


	}

    public void collideTerrain(FSM<BaseCreature> fsm, VolcanicVent _entity, TraceResult trace)
    {
        // The hasLanded guard keeps repeated collisions from replaying the landing effects.
        if (_entity.scriptedEntity.standing && !_entity.hasLanded)
        {
            _entity.PlaySound("VentLand", true);
            _entity.SetAnimation("Startup");
            _entity.hasLanded = true;
        }

    }
    // Use this for update
    public void doExecute(FSM<BaseCreature> fsm, VolcanicVent entity)
	{

	}

    public void OnAnimationFrame(FSM<BaseCreature> fsm, VolcanicVent entity, string AnimationName, int frame, int loopcount)
    {
        if (AnimationName == "Startup" && frame == 6)
        {
            entity.SetAnimation("Idle");
            fsm.ChangeState(VentIdle.i);
        }
    }

}
