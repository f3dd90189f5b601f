/*
 * Starts the slam sequence. It steers the body back to its spawn position, turns on the alert
 * screen, and picks and lights a bunker. When steering reports arrival, it switches to
 * OmegatronSlamChargeState.
 */
using System.Collections.Generic;
using UnityEngine;

public class OmegatronSlamMoveState : FState<BaseCreature>
{

	public OmegatronSlamMoveState()
	{
	}

	public static OmegatronSlamMoveState i = new OmegatronSlamMoveState();

	// Use this state for initialization
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega)
	{
		float movePower = 1.0f;
		SteeringPath path = new SteeringPath(movePower, new List<Vector2>(new Vector2[] {omega.spawnPosition} ));
		omega.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
		{
			currentPath = path,
			pathPower = omega.OMEGA_SLAM_MOVE_SPEED
		});
		omega.SetAlertScreen(true);
		// pickedBunker is stored on the Omegatron, and the charge and drop states open and close
		// this bunker's hatch.
		omega.pickedBunker = omega.PickBunker();
		omega.SetBunkerLight(omega.pickedBunker, true);
		omega.scriptedEntity.nav.maxSpeed = omega.OMEGA_SLAM_MOVE_SPEED;
		
		omega.leftArm.reachVector = new Vector2(-3f, 5f);
		omega.rightArm.reachVector = new Vector2(3f, 5f);
	}

	public void OnSteeringEvent(FSM<BaseCreature> fsm, Omegatron omega, SteeringEvent evt)
	{
		if(evt == SteeringEvent.Arrived) {
			omega.scriptedEntity.nav.velocity = Vector2.zero;
			// Zeroing velocity first keeps the body from drifting past spawn before the charge
			// path is set.
			fsm.ChangeState(OmegatronSlamChargeState.i);
		}
	}
	
}
