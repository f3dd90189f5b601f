using UnityEngine;


/// <summary>
/// This is an FSM state.  You need a comment somewhere case this script is JUST FOR FSM
/// </summary>


public class FrogWanderChoice : FState<BaseCreature>
{
    public FrogWanderChoice(){}

	public static FrogWanderChoice i = new FrogWanderChoice();


	public void doEnter(FSM<BaseCreature> fsm, Frog entity)
	{
		entity.scriptedEntity.vel = Vector2.zero;
		entity.scriptedEntity.accel = Vector2.zero;
		entity.scriptedEntity.maxVel = new Vector2(0,20);

		entity.SetAnimation("Idle");
		// Resetting on entry makes the frog pause before its next jump.
		entity.wanderTimer.reset();
	}

	public void doExecute (FSM<BaseCreature> fsm, Frog entity)
	{
		if(entity.wanderTimer.expired() && entity.scriptedEntity.standing){
			// Next(0, 3) gives 0 to 2, covering all three jump settings.
			entity.jumpSelection = BaseCreature.rand.Next(0, 3);
			entity.directionSelect = BaseCreature.rand.NextDouble() > 0.5 ? 1f : -1f;

			fsm.ChangeState(FrogJump.i);

		}else if(entity.croakTimer.expired() && entity.scriptedEntity.standing){
			entity.croakTimer.reset();
		
			//play a random croak
			if(entity.scriptedEntity.random.Next(0, 50) < 2){
				entity.PlaySound("FrogCroakNOISE", true);
			}
		}
	}
}
