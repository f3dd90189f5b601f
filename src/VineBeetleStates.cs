/*
 * Three shared state objects drive a vine beetle through an FSM. Wander walks, and each time
 * sleepCheck expires it scans the ground below for a vine formation: it switches to VineBeetleEat
 * if it finds one and to Sleep if it does not. Sleep stops the beetle, clears its hate and wakes
 * into Wander once a new aggro target appears. Hide freezes horizontal motion, plays Hide and then
 * a held HidePose, and on each hideCheck expiry either stays hidden while ScaredCheck holds or
 * plays Unhide and returns to Wander. Timers, facing and the formation being eaten all live on the
 * VineBeetle, not in the states.
 */
using UnityEngine;

public class VineBeetleHide : FState<BaseCreature>
{
	public VineBeetleHide ()
	{
	}
	/// <summary>
	/// Single shared instance; the state has no per-beetle fields, so one object serves every
	/// beetle.
	/// </summary>
	public static VineBeetleHide i = new VineBeetleHide();	
	
	public void doEnter(FSM<BaseCreature> fsm, VineBeetle vineBeetle){
		vineBeetle.scriptedEntity.vel.x = 0;
		vineBeetle.scriptedEntity.accel.x = 0;
		vineBeetle.SetAnimation("Hide");
		vineBeetle.scriptedEntity.currentAnim.flipX = vineBeetle.lastDirection;
		
		// Starting hideCheck here gives the beetle a full interval in hiding before doExecute
		// first asks whether it may come out.
		vineBeetle.hideCheck.reset();
		
	}
	
	public void OnAnimationFrame(FSM<BaseCreature> fsm, VineBeetle vineBeetle, string AnimationName, int frame, int loopcount){
		// Frame 11 of Hide counts as its end. flipX is set again from lastDirection after every
		// SetAnimation in these states, so the new animation faces the same way.
		if(AnimationName == "Hide" && frame == 11){
			vineBeetle.SetAnimation("HidePose");
			vineBeetle.scriptedEntity.currentAnim.flipX = vineBeetle.lastDirection;
		}
		if(AnimationName == "Unhide" && frame == 11){
			// sleepCheck is reset before returning to Wander, so Wander's doExecute does not run
			// its vine scan on the very first tick.
			vineBeetle.sleepCheck.reset();
			fsm.ChangeState(VineBeetleWander.i);
		}
	}
	
	public void doExecute(FSM<BaseCreature> fsm, VineBeetle vineBeetle){
		vineBeetle.scriptedEntity.vel.x = 0;
		vineBeetle.scriptedEntity.accel.x = 0;
		
		// While ScaredCheck keeps returning true, the interval simply restarts. Only a calm check
		// starts Unhide, and the move to Wander waits for frame 11 of Unhide.
		if(vineBeetle.hideCheck.expired()){
			if(vineBeetle.ScaredCheck()){
				vineBeetle.hideCheck.reset();
			}else{
				vineBeetle.SetAnimation("Unhide");
				vineBeetle.scriptedEntity.currentAnim.flipX = vineBeetle.lastDirection;
			}
		}
	}
	
	
		

}

public class VineBeetleSleep : FState<BaseCreature>
{
		private const float MAX_WALL_TIME = 2f;

		public VineBeetleSleep ()
		{
		}

		public static VineBeetleSleep i = new VineBeetleSleep();

		public void doEnter (FSM<BaseCreature> fsm, VineBeetle vineBeetle)
		{
				vineBeetle.scriptedEntity.vel.x = 0;
				vineBeetle.scriptedEntity.accel.x = 0;
				vineBeetle.SetAnimation ("Sleep");
				vineBeetle.scriptedEntity.currentAnim.flipX = vineBeetle.lastDirection;
				
				// With hate cleared on entry, any later OnHateChange with a non-null target is a
				// fresh aggro, and that wakes the beetle.
				vineBeetle.ClearHate ();
				
		}
		public void OnHateChange (FSM<BaseCreature> fsm, VineBeetle vineBeetle, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null) {
						fsm.ChangeState (VineBeetleWander.i);
				} 
	}
}

public class VineBeetleWander : FState<BaseCreature>
{
		private const float MAX_WALL_TIME = 2f;

		public VineBeetleWander ()
		{
		}

		public static VineBeetleWander i = new VineBeetleWander();

		public void doEnter (FSM<BaseCreature> fsm, VineBeetle vinebeetle)
		{
				vinebeetle.SetAnimation ("Walk");
				// The sign of the current acceleration is kept but its size is reset to
				// WANDER_SPEED. Mathf.Sign returns 1 for zero, so a beetle at rest starts
				// accelerating in +x.
				vinebeetle.scriptedEntity.accel.x = vinebeetle.WANDER_SPEED * Mathf.Sign (vinebeetle.scriptedEntity.accel.x);
				// UpdateDirection gets the opposite sign of vel.x: positive velocity passes -1,
				// and zero or negative velocity passes 1.
				if (vinebeetle.scriptedEntity.vel.x > 0) {
						vinebeetle.UpdateDirection (-1);
				} else {
						vinebeetle.UpdateDirection (1);
				}
				vinebeetle.wallGrindTime = 0;
		}
	

		public void collideTerrain (FSM<BaseCreature> fsm, VineBeetle vinebeetle, TraceResult trace)
		{
				// On a horizontal hit while standing, velocity is reversed with about 80% chance
				// (NextDouble above 0.2).
				if (trace.collision.x && vinebeetle.scriptedEntity.standing && BaseCreature.rand.NextDouble () > 0.2f) {
						vinebeetle.scriptedEntity.vel.x = -vinebeetle.scriptedEntity.vel.x;
				}

				vinebeetle.UpdateDirection (vinebeetle.scriptedEntity.vel.normalized.x);
				vinebeetle.lastTrace = trace;
		}

		public void doExecute (FSM<BaseCreature> fsm, VineBeetle vinebeetle)
		{
				var point = new Point ();
				if (vinebeetle.sleepCheck.expired ()) {
						// Scans a 3-by-3 block of tiles 4 to 6 below the beetle, at x offsets
						// -1..1. For example, at pos (10.7, 20.2) it checks x 9..11 and y 16, 15,
						// 14.
						for (int j = 4; j < 7; j++) {
								for (int o = -1; o < 2; o++) {
										point.x = (int)vinebeetle.scriptedEntity.pos.x + o;
										point.y = (int)vinebeetle.scriptedEntity.pos.y - j;

										if (vinebeetle.scriptedEntity.EOSWorld.GetForeground (point.x, point.y) == TerrainType.Formation) {
												FormationTile tile = vinebeetle.scriptedEntity.EOSWorld.formationManager.GetFormationTile (point.x, point.y);
												if (tile == null) {
														continue;
												}
												Placeable placeable = vinebeetle.scriptedEntity.EOSWorld.GetPlaceable (tile.placeablePoint.x, tile.placeablePoint.y);
												string formationGUID = string.Empty;
												// A tile with no FormationGUID entry is skipped
												// instead of ending the scan.
												if (!placeable.customData.get ("FormationGUID", out formationGUID))
														continue;
												FormationData data = EGame.i.getDatabase ().getTangible<FormationData> (formationGUID);

												if (data != null && data.formationType == FormationType.Vines) {
														FormationHost formation = (FormationHost)(placeable.script);

														if (formation == null)
																continue;

														vinebeetle.currentlyEating = formation;
														// The method returns right after the change, so the
														// Sleep fallback below is not reached in the same
														// tick.
														fsm.ChangeState (VineBeetleEat.i);
														vinebeetle.sleepCheck.reset ();
														return;
												}
										}
								}
						}
						// No vine was found in the block. Facing is saved so that Sleep and Hide
						// can restore it.
						vinebeetle.lastDirection = vinebeetle.scriptedEntity.currentAnim.flipX;
						fsm.ChangeState (VineBeetleSleep.i);
						vinebeetle.sleepCheck.reset ();
				}
				if (vinebeetle.scriptedEntity.vel.x > 0) {
						vinebeetle.scriptedEntity.currentAnim.flipX = true;
				} else
						vinebeetle.scriptedEntity.currentAnim.flipX = false;

				// wallGrindTime adds up ticks while the last trace reported a horizontal
				// collision. Once it reaches 2, acceleration flips with 50% chance each tick. Any
				// tick without a collision sets it back to zero.
				if (vinebeetle.lastTrace.collision.x) {
						vinebeetle.wallGrindTime += gc.system.tick;
						if (vinebeetle.wallGrindTime >= 2f && BaseCreature.rand.NextDouble () > 0.5f) {
								vinebeetle.scriptedEntity.accel.x = vinebeetle.WANDER_SPEED * -Mathf.Sign (vinebeetle.scriptedEntity.accel.x);
								vinebeetle.wallGrindTime = 0f;
						}
				} else {
						vinebeetle.wallGrindTime = 0;
						
						// Footsteps play only while standing, and footstepTimer limits how often.
						if (vinebeetle.scriptedEntity.standing && vinebeetle.footstepTimer.expired()) {
								vinebeetle.footstepTimer.reset();
								vinebeetle.PlaySound("VineBeetleStep", true);
						}
				}
		}
}
