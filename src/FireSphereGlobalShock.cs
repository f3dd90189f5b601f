/*
 * Global state that runs beside the FireSphere's current state: damage from a placeable dazes it,
 * and touching a player-faction entity starts detonation.
 */
using UnityEngine;
using Jurassic;

public class FireSphereGlobalShock : FState<BaseCreature>
{
	public FireSphereGlobalShock() {}

	//Static Reference
	public static FireSphereGlobalShock i = new FireSphereGlobalShock();  
	
	public void OnPlaceableDamage(FSM<BaseCreature> fsm, FireSphere entity)
	{
		
		// The state guards here and in check stop a repeat event from restarting the daze or the
		// detonation.
		if(fsm.CurrentState != FireSphereDazed.i)
		{
			
			fsm.ChangeState(FireSphereDazed.i);
		}
	}
	
	public void check(FSM<BaseCreature> fsm, FireSphere entity, Entity other)
	{
		if(fsm.CurrentState != FireSphereDetonate.i)
		{
			if(other.factionID == (int)Faction.Player)
			{
				
				fsm.ChangeState(FireSphereDetonate.i);
			}
		}
	}
}
