/*
 * Pulls the launched fist back. It points aimAngle straight down, then shrinks the aimFireLength
 * left by the fire state each tick. When the length reaches zero, the slam sequence starts in
 * OmegatronSlamMoveState.
 */
using UnityEngine;

public class OmegatronRocketReturnState : FState<BaseCreature> {

	public OmegatronRocketReturnState() {
	}

	public static OmegatronRocketReturnState i = new OmegatronRocketReturnState();

	// Use this state for initialization
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega) {
		OmegatronArm arm = omega.attackLeft ? omega.leftArm : omega.rightArm;
		// An angle of -PI/2 gives the direction (0, -1), so the fist is drawn back along -y from
		// the shoulder offset.
		omega.aimAngle = -Mathf.PI * 0.5f;
		omega.chargedFist = false;
		arm.reachVector = new Vector2(0.0f, -100.0f);
	}

	// Use this state to update the context variables
	public void doExecute(FSM<BaseCreature> fsm, Omegatron omega) {
		OmegatronArm arm = omega.attackLeft ? omega.leftArm : omega.rightArm;
		float armOffsetLateral = omega.attackLeft ? -3f : 3f;
		Vector2 tarVec = new Vector2(armOffsetLateral, 4.0f);

		// Entering at just over 80, the length falls by tick × OMEGA_ROCKET_FIRE_SPEED each tick
		// until it is zero or less.
		omega.aimFireLength -= gc.system.tick * omega.OMEGA_ROCKET_FIRE_SPEED;
		arm.shoulderVector = tarVec + new Vector2(Mathf.Cos (omega.aimAngle), Mathf.Sin (omega.aimAngle)).normalized * omega.aimFireLength;

		if (omega.aimFireLength <= 0f)
		{
			fsm.ChangeState(OmegatronSlamMoveState.i);
		}
	}

}
