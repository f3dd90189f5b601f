/*
 * Activating sets a 30-count timer and turns on the inertial field effect. Each update caps
 * owner.vel.y at 35 until the timer expires or the owner is standing. Either end clears activated
 * and turns the effect off.
 */
using UnityEngine;

[Factory("Actions", "InertialFieldAction")]
public class InertialFieldAction : Action {
	Timer fallMitigationTimer = new Timer(0);
	
	public InertialFieldAction() {}
	
	public override bool OnActivate() {
		fallMitigationTimer.set(30);
		owner.SFX.ToggleEffect(PlayerEffect.InertialField, true);
		return base.OnActivate();
	}
	
	public override void OnUpdate() {
		if (fallMitigationTimer.expired() == true) {
			activated = false;
			owner.SFX.ToggleEffect(PlayerEffect.InertialField, false);
			return;
		} else if (owner.standing == true) { //if we hit the ground, bow out
			// Finishing the timer early means a later expired check also reports it as done.
			fallMitigationTimer.forceDone();
			activated = false;
			owner.SFX.ToggleEffect(PlayerEffect.InertialField, false);
			return;
		} else {
			if (owner.vel.y > 35) {
				owner.vel.y = 35;
			}
		}
	}
}
