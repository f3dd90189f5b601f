/*
 * Defines a shared attack state for Nautilus creatures. On entering, it starts a sound loop,
 * points pursuit steering at the most hated target, raises the navigator's maxSpeed to 10 and
 * plays the attack animation. Each execute re-aims pursuit with a side offset, adds random
 * velocity bursts and fires on the creature's timers. Losing the target returns to NautilusWander.
 */
using UnityEngine;

public class NautilusAttack : FState<BaseCreature>
{
    public static NautilusAttack i = new NautilusAttack();
    /// <summary>
    /// The config is static, so every Nautilus in this state mutates and applies the same object.
    /// The pursuit offset's y value stays at -7, and x is rewritten on each execute.
    /// </summary>
    private static SteeringConfiguration steeringConfig = new SteeringConfiguration
    {
        pursuitOffset = new Vector2(12, -7),
        pursuitPower = 10,
        wanderRadius = 15,
        wanderDistance = 2,
        wanderJitter = 1,
        wanderPower = 7
    };

    public void doEnter(FSM<BaseCreature> fsm, Nautilus nautilus)
    {
        nautilus.PlayLoop("nc_sound4");
        UpdatePursuit(fsm, nautilus.MostHated);

        fsm.agent.scriptedEntity.nav.maxSpeed = 10.0f;

        nautilus.SetAnimation("nc_attack2");
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Nautilus nautilus, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
            UpdatePursuit(fsm, newTarget);
        else
            fsm.ChangeState(NautilusWander.i);
    }

    public void doExecute(FSM<BaseCreature> fsm, Nautilus nautilus)
    {
        if (nautilus.MostHated is EoSEntity)
        {
            EoSEntity entity = (EoSEntity)nautilus.MostHated;

            steeringConfig.pursuitNav = entity.nav;
            // The offset keeps the creature on its current side of the target. At x 10 against a
            // target at x 3, the offset x is +5.
            steeringConfig.pursuitOffset.x = Mathf.Sign(nautilus.scriptedEntity.pos.x - entity.pos.x) * 5f;
            fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);

            if (nautilus.MovementShake.expired())
            {
                // The burst sets velocity to 25 in a random direction, replacing the current
                // velocity rather than adding to it.
                nautilus.scriptedEntity.vel = RandomExtensions.Direction(BaseCreature.rand) * 25f;
                nautilus.MovementShake.reset();
            }

            if (nautilus.fireTimer.expired())
            {
                nautilus.Fire();
                nautilus.fireTimer.reset();
            }
        }
    }

    private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
    {
        // For targets that are not an EoSEntity, the steering is left unchanged, and doExecute
        // does nothing for them either.
        if (target is EoSEntity)
        {
            EoSEntity entity = (EoSEntity)target;

            steeringConfig.pursuitNav = entity.nav;
            fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
        }
    }
}
