/*
 * Plays the detonation animation and sound, then calls KillMe once the animation finishes its
 * first loop, so the blast lands at the end of the animation and not on contact.
 */
using UnityEngine;
using Jurassic;

public class FireSphereDetonate : FState<BaseCreature>
{
	public FireSphereDetonate() {}
	
	//Static Reference
	public static FireSphereDetonate i = new FireSphereDetonate();
	
	public void doEnter(FSM<BaseCreature> fsm, FireSphere entity)
	{
		entity.SetAnimation("AnimationDetonate");
		
		entity.PlayDetonate();
	}
	
	public void OnAnimationFrame(FSM<BaseCreature> fsm, FireSphere entity, string AnimationName, int frame, int loopcount)
	{
		// Frames of the first play-through have a loopcount of 0 and are ignored.
		if(AnimationName == "AnimationDetonate" && loopcount > 0)
		{
			entity.KillMe();
		}
	}
}
