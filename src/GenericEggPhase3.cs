/*
 * Third phase: it resets its 8-second timer and plays the phase 3 animation, then hatches when the
 * timer expires.
 */
using UnityEngine;
				
public class GenericEggPhase3 : FState<BaseCreature>
{
	public GenericEggPhase3() { }
	
	public static GenericEggPhase3 i = new GenericEggPhase3();
	
	public void doEnter(FSM<BaseCreature> fsm, GenericEgg _entity) 
	{
        _entity.Phase3.reset();
        _entity.SetAnimation("CaveEggPhase3");
    }

    public void doExecute(FSM<BaseCreature> fsm, GenericEgg _entity)
    {
        // With the default timers, hatching comes about 13 seconds after a target first appears.
        if (_entity.Phase3.expired())
            fsm.ChangeState(GenericEggHatch.i);
    }
}
