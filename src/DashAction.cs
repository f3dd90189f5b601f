using System.Linq;
using UnityEngine;
using Jurassic.Library;
[FactoryAttribute("Actions", "DashAction")]
/// <summary>
/// This action gives the player a phasing burst of speed, intended to peel them away from attackers or prolong pursuit, but not greatly ahead.
/// Totally useful in combat! You can pick this action up by taking down a group of pesky balloon Parrrgs.
/// </summary>
public class DashAction: DoubleTapAction
{
    Timer dashTimer = new Timer(0.2f); // this ticks up while the dashaction is happening, once it's expired, nothing happens, or the dash ends
    Timer dashCooldown = new Timer(1); // this ticks up once the dash is over, when it's expired, the dash cna occur again

    public DashAction()
	{

	}

    public override void OnDoubleTap(float direction)
    {
        // Each guard returns before any state changes, so a refused dash costs no energy.
        if (!dashTimer.expired())
            return; // they are currently dashing.

        if (!dashCooldown.expired())
            return; // they are currently in dash cooldown

        if (this.owner.energy < 10)
            return; // they do not have the required energy to start the dash

        if (Mathf.Abs(owner.vel.y) >= 40f)
            return; // fixes wall lights

        owner.drainEnergy(10, owner); // drain the energy

        AnimationEffect dashEffect = new AnimationEffect(0.75f, 1.0f, "DashSheet", 128, 128, 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, false);
        owner.effects.addEffect(EffectDepth.Last, dashEffect);
        if (direction < 0)
            dashEffect.flipX = true;

        owner.Control.Lock(); // prevent moving during dash

        // These changes are undone in both OnDeactivate and OnUpdate, so keep the restored values
        // the same in both places.
        owner.gravityFactor = 0;
        owner.friction.x = 0;
        owner.maxVel.x = 50;
        owner.vel.x = direction * 100; // double the speed, really.
        owner.accel.x = direction * 100; // double it so they don't revert to normal.. speed? not sure if this is needed :/

        dashTimer.reset(); // start the dash
    }

    public override void OnDeactivate()
    {
        if (!dashTimer.expired())
            return; // not done dashing, don't reset back to normal

        // Gravity is restored from the player attribute, not from a saved value.
        owner.gravityFactor = owner.Stats.attributes[PlayerAttribute.GravityFactorModifier];
        owner.friction.x = 60;
        owner.maxVel.x = 10;

        owner.Control.Unlock();

        owner.vel.x = 0;
    }

    public override void OnUpdate()
    {
        if (!this.activated)
            return;

        if (owner.Control.IsLocked()) // if they are executing the dash
        {
            // Gravity is off, but leftover vertical speed would still move the player, so it is
            // zeroed each frame.
            if (!this.dashTimer.expired())
                owner.vel.y = 0; // set their y velocity to 0 while dashing.

            if (dashTimer.expired())
            {
                owner.gravityFactor = owner.Stats.attributes[PlayerAttribute.GravityFactorModifier];
                owner.friction.x = 60;
                owner.maxVel.x = 10;
                owner.Control.Unlock();
                // The cooldown only starts once the dash ends, so dashes are at least 1.2 s apart
                // (a 0.2 s dash plus a 1 s cooldown).
                dashCooldown.reset();

                owner.vel.x = 0; // completely reset their x velocity.
            }
        }
    }
}
