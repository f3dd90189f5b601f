/*
 * Jump state for frogs. Entering fires the chosen preset and jump sound. Each update ends the jump
 * once the preset stops jumping, extends the tongue toward a reachable target, kills it when the
 * tongue timer runs out, and then pulls the tongue back. Once the frog stands with no active jump,
 * it moves to pursue if it has a most-hated target, else to wander.
 */
using UnityEngine;


/// <summary>
/// This is an FSM state.  You need a comment somewhere case this script is JUST FOR FSM
/// </summary>

public class FrogJump : FState<BaseCreature>
{
    public FrogJump(){}

	/// <summary>
	/// One shared instance serves every frog, so per-frog data lives on the Frog. All frogs also
	/// share this state's invoke lock.
	/// </summary>
	public static FrogJump i = new FrogJump();


	/// <summary>
	/// The handler takes Frog, while invoke checks only the FSM parameter. A non-Frog agent makes
	/// Invoke throw, and the error is logged.
	/// </summary>
	public void doEnter(FSM<BaseCreature> fsm, Frog entity)
	{
		entity.UseRocketPack(entity.jumpSelection, entity.directionSelect);
		entity.jumpBuffer.reset();

		entity.SetAnimation("JumpTONGUE");
		// This offset is undone when the state hands off on landing, so both steps must stay
		// paired.
		entity.scriptedEntity.offset.y += -1; 

		entity.UpdateDirection(entity.directionSelect);
        entity.PlaySound("frog_jump", true);//play the jumping sound

    }

	public void doExecute(FSM<BaseCreature> fsm, Frog entity)
	{
		// StopRocketJump nulls jumpSetting, which the exit check below needs.
		if(entity.jumpSetting != null && !entity.jumpSetting.IsJumping()){
			entity.StopRocketJump();
		}


		//because the jump animation has the moment where it hits the thing
		if(entity.scriptedEntity.currentAnim == entity.scriptedEntity.anims["JumpTONGUE"] && entity.tongueTarget != null && !entity.tongueTarget._killed) {
			//where the tongue should come from
			Vector2 start = entity.scriptedEntity.pos + entity.scriptedEntity.size / 2.0f;
            if (entity.scriptedEntity.currentAnim.flipX) {
                start.x += 16 * 0.068359375f;
            } else {
                start.x -= 1.125f;
            }
            start.y -= 0.9f;
            Vector2 target = entity.tongueTarget.pos + entity.tongueTarget.size / 2.0f;

            float to;
            Point tp;
			//only kill if can reach AND not target behind
			if( ((entity.scriptedEntity.vel.x > 0)     == (entity.tongueTarget.pos.x > entity.scriptedEntity.pos.x) && 
                 (Vector2.Distance(start, target) <= 12.0f)) && 
                !entity.scriptedEntity.EOSWorld.collisionMap.raycastCollision
                (start.x, start.y, (target - start).x, (target - start).y, out to, out tp, CollisionType.None)) {

				// The tip extends by tongueTimer.ratio(); at 0.5 it sits halfway to the target.
				target = start + (target - start) * entity.tongueTimer.ratio();
                entity.DeployTongue(start, target, true);

                if (entity.tongueTimer.expired()) {
                    // The catch point is kept so the tongue can retract from it after the kill.
                    entity.tonguePos = entity.tongueTarget.pos;
                    entity.tongueTarget.kill();

                    // The timer restarts so the retraction below has its own run.
                    entity.tongueTimer.reset();
                }
			}else{
				//ray missed!!!
				entity.tongueTarget = null;
				entity.tongueTimer.forceDone();

                entity.DeployTongue(start, target, false);
            }
		}else{
			// A zero tonguePos means nothing was caught, so the tongue stays hidden.
			if(entity.tongueTimer.expired() || entity.tonguePos == Vector2.zero){
				entity.DeployTongue(Vector2.zero, Vector2.zero, false);
			}else{
				Vector2 start = entity.scriptedEntity.pos + entity.scriptedEntity.size / 2.0f;
				if(entity.scriptedEntity.currentAnim.flipX){
					start.x += 16 * 0.068359375f;
				}else{
					start.x -= 1.125f;
				}
                start.y -= 0.78125f;

				// The stored point is overwritten each frame, so the pull-back compounds. At ratio
				// 0.25, the tip moves to three quarters of its last distance from the mouth.
				entity.tonguePos = start + (entity.tonguePos - start) * (1 - entity.tongueTimer.ratio());
                entity.DeployTongue(start, entity.tonguePos, true);
			}
		}



		//landed
		if(entity.scriptedEntity.standing && entity.tongueTimer.expired()){//new found on ground!
			entity.SetAnimation("Idle");
			entity.UpdateDirection(entity.directionSelect);
			entity.scriptedEntity.vel = Vector2.zero;
			entity.scriptedEntity.accel = Vector2.zero;
			// Zero horizontal max speed pins the frog on landing until the next jump.
			entity.scriptedEntity.maxVel = new Vector2(0,20);
		}

		//are we done?
		if(entity.scriptedEntity.standing && entity.jumpSetting == null){		
			entity.scriptedEntity.offset.y -= -1; 
			if(entity.MostHated != null){
				fsm.ChangeState(FrogPursueChoice.i);
			}else{
				fsm.ChangeState(FrogWanderChoice.i);
			}
		}

	}
}
