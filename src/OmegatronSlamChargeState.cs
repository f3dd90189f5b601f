/*
 * Lowers the body to spawn + (0, -20) with both arms raised, looping the flight sound. On arrival
 * it opens the hatch of the bunker chosen by OmegatronSlamMoveState and starts the charge delay.
 * After that delay it switches to OmegatronSlamDropState.
 */
using System.Collections.Generic;
using UnityEngine;

public class OmegatronSlamChargeState : FState<BaseCreature>
{

	public OmegatronSlamChargeState()
	{
	}

	public static OmegatronSlamChargeState i = new OmegatronSlamChargeState();

	// Use this state for initialization
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega)
	{
		float movePower = 1.0f;
		SteeringPath path = new SteeringPath(movePower, new List<Vector2>(new Vector2[] {
				omega.spawnPosition + new Vector2(0, -20)
				} ));

		omega.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
		                                          {
				currentPath = path,
				pathPower = omega.OMEGA_SLAM_CHARGE_MOVE_SPEED
			}
		);
		omega.scriptedEntity.nav.maxSpeed = omega.OMEGA_SLAM_CHARGE_MOVE_SPEED;

		omega.leftArm.reachVector = new Vector2(-3f, 5f);
		omega.rightArm.reachVector = new Vector2(3f, 5f);

		omega.PlayLoop(Fabric.EventManager.ROBOT_ROCKET_MISISLE_FLY);

	}

	public void OnSteeringEvent(FSM<BaseCreature> fsm, Omegatron omega, SteeringEvent evt)
	{
		if(evt == SteeringEvent.Arrived) {
			omega.StopLoop(Fabric.EventManager.ROBOT_ROCKET_MISISLE_FLY);
			// Dropping maxSpeed by one marks that arrival has happened, and doExecute tests this
			// value.
			omega.scriptedEntity.nav.maxSpeed = omega.OMEGA_SLAM_CHARGE_MOVE_SPEED - 1.0f;
			omega.SetBunkerHatch(omega.pickedBunker, true);
			// The shared timer restarts here, so the charge delay is counted from arrival.
			omega.timer.set(omega.OMEGA_SLAM_CHARGE_DELAY);
			omega.scriptedEntity.nav.velocity = Vector2.zero;
		}
	}

	// Use this state to update the context variables
	public void doExecute(FSM<BaseCreature> fsm, Omegatron omega)
	{
		// Checking the timer alone is not enough, because it may still show expired from an
		// earlier state. The maxSpeed test holds the transition until OnSteeringEvent has run.
		if(omega.timer.expired() && omega.scriptedEntity.nav.maxSpeed != omega.OMEGA_SLAM_CHARGE_MOVE_SPEED) {

			fsm.ChangeState(OmegatronSlamDropState.i);
		}
	}

}
