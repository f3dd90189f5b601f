/*
 * Second phase: it resets its 5-second timer on entry and moves to phase 3 when the timer expires,
 * whether or not a target remains.
 */
using UnityEngine;
				
public class GenericEggPhase2 : FState<BaseCreature>
{
	public GenericEggPhase2() { }
	
	public static GenericEggPhase2 i = new GenericEggPhase2();
	
	public void doEnter(FSM<BaseCreature> fsm, GenericEgg _entity) 
	{
        _entity.Phase2.reset();
        _entity.SetAnimation("CaveEggPhase2");
    }

    public void doExecute(FSM<BaseCreature> fsm, GenericEgg _entity)
    {
        // Checked every execute; it no longer depends on the target.
        if (_entity.Phase2.expired())
            fsm.ChangeState(GenericEggPhase3.i);
    }
}
