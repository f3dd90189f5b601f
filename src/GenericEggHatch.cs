/*
 * Final egg state: it plays the death sound on entry and kills the egg on the first execute.
 */
using UnityEngine;
				
public class GenericEggHatch : FState<BaseCreature>
{
	public GenericEggHatch() { }
	
	public static GenericEggHatch i = new GenericEggHatch();
	
	public void doEnter(FSM<BaseCreature> fsm, GenericEgg _entity) 
	{
        _entity.PlaySound("GenericEggDeath", true);
    }

    public void doExecute(FSM<BaseCreature> fsm, GenericEgg _entity)
    {
        // Runs on the first execute after entry, so the egg dies one update after the sound
        // starts.
        _entity.Suicide(); 
    }
}
