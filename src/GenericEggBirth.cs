/*
 * The egg's first state: on a terrain collision it plays the top-to-bottom animation, and on frame
 * 3 of that animation it plays a sound and moves to phase 1.
 */
using UnityEngine;
				
public class GenericEggBirth : FState<BaseCreature>
{
	public GenericEggBirth() { }
	
	public static GenericEggBirth i = new GenericEggBirth();
	
	public void doEnter(FSM<BaseCreature> fsm, GenericEgg _entity) 
	{
		
    }

    public void collideTerrain(FSM<BaseCreature> fsm, GenericEgg _entity, TraceResult trace)
    {
        // Runs on each terrain collision, including repeat landings.
        _entity.SetAnimation("CaveEggDoThingFromTopToBottom");
    }

    public void OnAnimationFrame(FSM<BaseCreature> fsm, GenericEgg entity, string AnimationName, int frame, int loopcount)
    {
        // Advances only when this exact animation reaches frame 3.
        if (AnimationName == "CaveEggDoThingFromTopToBottom" && frame == 3)
        {
            entity.PlaySound("GenericEggPeace", true);
            fsm.ChangeState(GenericEggPhase1.i);
        }
    }
}
