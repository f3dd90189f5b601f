/*
 * Defines a shared wander state for Nautilus creatures. On entering, it stops the attack sound
 * loop, applies a slow wander steering config, sets maxSpeed to 5 and plays the walk animation.
 * Any non-null new hate target switches the creature to NautilusAttack.
 */
using UnityEngine;

public class NautilusWander : FState<BaseCreature>
{
    public static NautilusWander i = new NautilusWander();

    public void doEnter(FSM<BaseCreature> fsm, Nautilus nautilus)
    {
        nautilus.StopLoop("nc_sound4");

        // A fresh config is built on each entry, unlike the static one shared in NautilusAttack.
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderRadius = 10,
            wanderDistance = 1,
            wanderJitter = 0.25f,
            wanderPower = 1
        });

        fsm.agent.scriptedEntity.nav.maxSpeed = 5.0f;
        nautilus.SetAnimation("nc_walk2");
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Nautilus nautilus, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
            fsm.ChangeState(NautilusAttack.i);
        }
    }
}
