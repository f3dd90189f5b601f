/*
 * Performs the slam itself. It drives the body to spawn + (0, 12) at drop speed, closes the picked
 * bunker's hatch and plays the drop sound. On arrival it shakes the screen, deals slam damage and
 * starts a pause. After the pause it runs BunkerBoot, clears the alert screen and moves to
 * OmegatronOrbMoveState.
 */
using System.Collections.Generic;
using UnityEngine;

public class OmegatronSlamDropState : FState<BaseCreature>
{
	
	public OmegatronSlamDropState()
	{
	}
	
	public static OmegatronSlamDropState i = new OmegatronSlamDropState();
	
	// Use this state for initialization
	public void doEnter(FSM<BaseCreature> fsm, Omegatron omega)
	{
		float movePower = 1.0f;
		SteeringPath path = new SteeringPath(movePower, new List<Vector2>(new Vector2[] {
			omega.spawnPosition + new Vector2(0, 12)
			} ));

		omega.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
		{
			currentPath = path,
			pathPower = omega.OMEGA_SLAM_DROP_SPEED
		}
		);
		omega.scriptedEntity.nav.maxSpeed = omega.OMEGA_SLAM_DROP_SPEED;

		omega.leftArm.reachVector = new Vector2(-3f, 5f);
		omega.rightArm.reachVector = new Vector2(3f, 5f);

		omega.SetBunkerHatch(omega.pickedBunker, false);
		omega.PlaySound(Fabric.EventManager.ROBOT_ROCKET_DROP, true);
	}
	
	public void OnSteeringEvent(FSM<BaseCreature> fsm, Omegatron omega, SteeringEvent evt)
	{
		if(evt == SteeringEvent.Arrived) {
			omega.ScreenShake();
			omega.DoSlamDamage();
			// Setting maxSpeed to 5 doubles as the arrival marker for doExecute. The marker only
			// works while OMEGA_SLAM_DROP_SPEED is not 5.
			omega.scriptedEntity.nav.maxSpeed = 5.0f;
			omega.scriptedEntity.nav.velocity = Vector2.zero;
			omega.timer.set(omega.OMEGA_SLAM_DROP_PAUSE);
		}
	}

	// Use this state to update the context variables
	public void doExecute(FSM<BaseCreature> fsm, Omegatron omega)
	{
		// Both conditions must hold, so the state leaves only after landing and the full
		// OMEGA_SLAM_DROP_PAUSE.
		if(omega.timer.expired() && omega.scriptedEntity.nav.maxSpeed != omega.OMEGA_SLAM_DROP_SPEED)
		{
			omega.BunkerBoot();
			omega.SetAlertScreen(false);		
			fsm.ChangeState(OmegatronOrbMoveState.i);
		}
	}
	
}
