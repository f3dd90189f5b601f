/*
 * Runs the rocket-fist launch. On entry it picks the attacking arm from attackLeft, resets
 * aimFireLength to zero, aims horizontally away from that arm and starts the fire-delay timer.
 * Once the timer expires, each tick pushes the arm's shoulderVector further along aimAngle. Past a
 * length of 80 it hands aimFireLength to OmegatronRocketReturnState.
 */
using UnityEngine;

public class OmegatronRocketFireState : FState<BaseCreature> {

	public OmegatronRocketFireState() {
	}

	public static OmegatronRocketFireState i = new OmegatronRocketFireState();

	// Use this state for initialization
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega) {
		OmegatronArm arm = omega.attackLeft ? omega.leftArm : omega.rightArm;
		omega.aimFireLength = 0.0f;
		omega.chargedFist = true;
		Vector2 tarVec = arm.reachVector;
		tarVec.y += 0.5f;
		Vector2 armLateral = Vector2.zero;
		if(arm == omega.rightArm) {
			armLateral = Vector2.right;
		} else {
			armLateral = -Vector2.right;
		}
		// With a y of zero, Atan2 gives 0 for the right arm, which aims along +x, and PI for the
		// left arm, which aims along -x.
		omega.aimAngle = Mathf.Atan2 (armLateral.y, armLateral.x);
		omega.timer.set(omega.OMEGA_ROCKET_FIRE_DELAY);
		omega.fistingMode = true;
	}

	// Use this state to update the context variables
	public void doExecute(FSM<BaseCreature> fsm, Omegatron omega) {
		if(!omega.timer.expired()) {
			return;
		}
		OmegatronArm arm = omega.attackLeft ? omega.leftArm : omega.rightArm;
		float armOffsetLateral = omega.attackLeft ? -3f : 3f;
		Vector2 tarVec = new Vector2(armOffsetLateral, 4.0f);
		// aimFireLength is zero only on the first tick after the delay, so the sound plays once
		// per launch.
		if(omega.aimFireLength == 0.0f) {
			omega.PlaySound(Fabric.EventManager.LAYER_BUSY, true);
		}
		omega.aimFireLength += gc.system.tick * omega.OMEGA_ROCKET_FIRE_SPEED;
		// The fist starts at the (±3, 4) offset and moves outward by aimFireLength units along the
		// aim direction.
		arm.shoulderVector = tarVec + new Vector2(Mathf.Cos (omega.aimAngle), Mathf.Sin (omega.aimAngle)).normalized * omega.aimFireLength;
		if (omega.aimFireLength > 80.0f) {
			omega.fistingMode = false;
			fsm.ChangeState(OmegatronRocketReturnState.i);
		}
	}

}
