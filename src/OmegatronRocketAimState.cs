using UnityEngine;

public class OmegatronRocketAimState : FState<BaseCreature> {

	public OmegatronRocketAimState() {
	}

	public static OmegatronRocketAimState i = new OmegatronRocketAimState();

	// Use this state for initialization
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega) {
		OmegatronArm arm = omega.attackLeft ? omega.leftArm : omega.rightArm;
	}

	// Use this state to update the context variables
	public void doExecute(FSM<BaseCreature> fsm, Omegatron omega) {
		OmegatronArm arm = omega.attackLeft ? omega.leftArm : omega.rightArm;
		// doEnter never sets the timer, so this wait runs on whatever timer was last set before
		// entering.
		if(omega.timer.expired()) {
			fsm.ChangeState(OmegatronRocketFireState.i);
		}
	}

}
