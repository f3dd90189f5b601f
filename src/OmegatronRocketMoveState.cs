/*
 * Opens the rocket attack. It randomly picks the attacking side, poses both arms and steers the
 * body to a point beside its spawn. When steering reports arrival, it stops the body and switches
 * to OmegatronRocketAimState.
 */
using System.Collections.Generic;
using UnityEngine;


public class OmegatronRocketMoveState : FState<BaseCreature> {

	public OmegatronRocketMoveState() {
	}

	public static OmegatronRocketMoveState i = new OmegatronRocketMoveState();

	// Use this state for initialization
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega) {

		// NextDouble returns a value in [0, 1), so each side wins about half the time. The aim,
		// fire and return states all read attackLeft.
		omega.attackLeft = omega.scriptedEntity.random.NextDouble() > 0.5;

		float movePower = 1.0f;
		// A left attack moves the body to spawn + (30, 15) and a right attack to spawn + (-30,
		// 15).
		SteeringPath path = new SteeringPath(movePower, new List<Vector2>( new Vector2[] {omega.spawnPosition + new Vector2(omega.attackLeft ? 30 : -30, 15)} ));

		// The attacking arm reaches 20 units out to its own side, while the other arm tucks in at
		// (±3, -3).
		if(omega.attackLeft) {
			omega.leftArm.reachVector = new Vector2(-20f, 0.1f);
			omega.rightArm.reachVector = new Vector2(3f, -3f);
		} else {
			omega.rightArm.reachVector = new Vector2(20f, 0.1f);
			omega.leftArm.reachVector = new Vector2(-3f, -3f);
		}

		omega.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration() {
			currentPath = path,
			pathPower = omega.OMEGA_ROCKET_MOVE_SPEED
		});
		omega.scriptedEntity.nav.maxSpeed = omega.OMEGA_ROCKET_MOVE_SPEED;
	}

	public void OnSteeringEvent(FSM<BaseCreature> fsm, Omegatron omega, SteeringEvent evt)
	{
		if(evt == SteeringEvent.Arrived) {
			// Zeroing velocity stops any leftover drift before the aim state begins.
			omega.scriptedEntity.nav.velocity = Vector2.zero;
			fsm.ChangeState(OmegatronRocketAimState.i);
		}
	}

}
