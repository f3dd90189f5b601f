using UnityEngine;


/// <summary>
/// This is an FSM state.  You need a comment somewhere case this script is JUST FOR FSM
/// </summary>


public class FrogPursueChoice : FState<BaseCreature>
{
    public FrogPursueChoice(){}

	public static FrogPursueChoice i = new FrogPursueChoice();


	public void doEnter(FSM<BaseCreature> fsm, Frog entity)
	{
		entity.scriptedEntity.vel = Vector2.zero;
		entity.scriptedEntity.accel = Vector2.zero;
		entity.scriptedEntity.maxVel = new Vector2(0,20);

		entity.SetAnimation("Idle");
		entity.wanderTimer.reset();
	}

	public void doExecute(FSM<BaseCreature> fsm, Frog entity)
	{
		if(entity.MostHated != null){
			//pick a direction the frog wants to go and select the power of the jump to reach 
			if(entity.wanderTimer.expired() && entity.scriptedEntity.standing){
				// The normal points from the target to the frog. For example, with the frog at x 0
				// and the target at x 10, normal.x is -1, so it jumps in direction 1.
				Vector2 normal = (entity.scriptedEntity.pos - entity.MostHated.GetPosition()).normalized;

				//set up a little logic to check the distance from the target
				if(distanceCheck(20f, entity)){//FAR	
					entity.jumpSelection = 2;
					entity.directionSelect = normal.x <= -0.1f ? 1f : -1f;
					fsm.ChangeState(FrogJump.i);

				}else if (distanceCheck(10f, entity)){//MIDDLE
					entity.jumpSelection = 1;
					entity.directionSelect = normal.x <= -0.1f ? 1f : -1f;
					fsm.ChangeState(FrogJump.i);

				}else if (distanceCheck(5f, entity)){//NEAR
					entity.jumpSelection = 0;
					entity.directionSelect = normal.x <= -0.1f ? 1f : -1f;
					fsm.ChangeState(FrogJump.i);

				}else if (distanceCheck(0f, entity)){//NEAR
					entity.jumpSelection = 0;
					entity.directionSelect = normal.x <= -0.1f ? 1f : -1f;
					fsm.ChangeState(FrogJump.i);
				}
			}

		} else {
			fsm.ChangeState(FrogWanderChoice.i);
		}
	}

	public bool distanceCheck(float _distance, Frog entity) {
		// MostHated must be non-null, and callers check it first.
		return (Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.pos) >= _distance);
	}
}
