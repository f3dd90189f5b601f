/*
 * Two shared FSM states steer a Walgo through its navigator. Wander sets a slow, low-jitter wander
 * configuration and switches to Attack as soon as a hate target appears. Attack pursues the most
 * hated entity at higher speed, jolts the Walgo's velocity from time to time and fires volleys,
 * and it falls back to Wander when the target is cleared. Every Walgo in Attack shares one static
 * steering configuration, which is rewritten before each use.
 */
using UnityEngine;
using Lidgren.Network;

public class WalgoAttack : FState<BaseCreature>
{
    public WalgoAttack()
    { }

    public static WalgoAttack i = new WalgoAttack();

    /// <summary>
    /// Static and shared by every Walgo in this state, so each caller sets pursuitNav (and, in
    /// doExecute, the x offset) right before SetConfiguration.
    /// </summary>
    private static SteeringConfiguration steeringConfig = new SteeringConfiguration()
    {
        pursuitOffset = new Vector2(9, -2),
        pursuitPower = 10.0f,
        wanderRadius = 15,
        wanderDistance = 2,
        wanderJitter = 1,
        wanderPower = 7
    };

    public void doEnter(FSM<BaseCreature> fsm, Walgo entity)
    {
        UpdatePursuit(fsm, entity.MostHated);
        // Raises the navigator cap to 10, up from the 5 that Wander sets.
        fsm.agent.scriptedEntity.nav.maxSpeed = 10.0f;
        entity.SetAnimation("Walk");

    }

    public void OnHateChange(FSM<BaseCreature> fsm, Walgo entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
            UpdatePursuit(fsm, newTarget);
        }
        else
        {
            fsm.ChangeState(WalgoWander.i);
        }
    }

    public void doExecute(FSM<BaseCreature> fsm, Walgo entity)
    {
        if (entity.MostHated is EoSEntity)
        {
            EoSEntity pursuitEntity = (EoSEntity)entity.MostHated;
            steeringConfig.pursuitNav = pursuitEntity.nav;
            // The offset keeps the Walgo 10 units out on the side it already occupies. At x 50
            // against a target at 40 the sign is +1, so offset x is +10. At exactly the same x,
            // Mathf.Sign also gives +1.
            steeringConfig.pursuitOffset.x = Mathf.Sign(entity.scriptedEntity.pos.x - pursuitEntity.pos.x) * 10.0f;
            fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);

            if (entity.MovementShake.expired()) { 
              // Each MovementShake expiry replaces velocity with a random direction at magnitude
              // 25, which jitters the pursuit.
              entity.scriptedEntity.vel = BaseCreature.rand.Direction() * 25;
              entity.MovementShake.reset();
            }
            if (entity.fireTimer.expired())
            {
                // Shots fire while shotsFired is at most 6 and fireRate has expired. After the
                // sixth shot, shotsFired reaches 6 and is cleared in the same tick, and fireTimer
                // restarts. Each volley is therefore exactly six shots.
                if (entity.shotsFired <= 6 && entity.fireRate.expired())
                {
                  entity.Fire();
                  entity.shotsFired++;
                  entity.fireRate.reset();
                }
                if (entity.shotsFired >= 6)
                {
                  entity.shotsFired = 0;
                  entity.fireTimer.reset();
                }

            }
        }
    }

    /// <summary>
    /// Only EoSEntity targets have a nav to pursue; any other kind of target leaves the current
    /// configuration in place.
    /// </summary>
    void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
    {
        if (target is EoSEntity)
        {
            EoSEntity eosentity = (EoSEntity)target;
            steeringConfig.pursuitNav = eosentity.nav;
            fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
        }
    }
}

public class WalgoWander : FState<BaseCreature>
{
    public WalgoWander()
    { }

    public static WalgoWander i = new WalgoWander();

    public void doEnter(FSM<BaseCreature> fsm, Walgo entity)
    {
      entity.StopLoop("WalgoIdleAggro");
      // A fresh configuration with no pursuit settings replaces Attack's shared one.
      fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
      {
        wanderRadius = 10,
        wanderDistance = 1,
        wanderJitter = 0.25f,
        wanderPower = 1
      });

      fsm.agent.scriptedEntity.nav.maxSpeed = 5.0f;
      entity.SetAnimation("Idle");
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Walgo entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
          fsm.ChangeState(WalgoAttack.i);
        }
    }
}
