/*
 * First waiting phase: it resets its timer and plays the phase 1 animation, then moves on only
 * when the egg gains a hate target.
 */
using UnityEngine;
				
public class GenericEggPhase1 : FState<BaseCreature>
{
	public GenericEggPhase1() { }
	
	public static GenericEggPhase1 i = new GenericEggPhase1();
	
	public void doEnter(FSM<BaseCreature> fsm, GenericEgg _entity) 
	{
        _entity.Phase1.reset();
        _entity.SetAnimation("CaveEggPhase1");
    }

    public void OnHateChange(FSM<BaseCreature> fsm, GenericEgg entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        // Losing a target (newTarget null) keeps the egg in this phase.
        if (newTarget != null)
            fsm.ChangeState(GenericEggPhase2.i);
    }
}
