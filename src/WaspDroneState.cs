/*
 * Two shared FSM states for the wasp drone. Wander uses a slow wander configuration and switches
 * to Attack when a hate target appears. Attack pursues the most hated entity, jolts its velocity
 * and plays Release on every fireTimer expiry. Once Release has finished at least one loop, the
 * drone spawns another drone and goes back to Walk. Attack falls back to Wander when hate clears.
 */
using UnityEngine;
using Lidgren.Network;

public class WaspDroneAttack : FState<BaseCreature>
{
    public WaspDroneAttack()
    { }

    public static WaspDroneAttack i = new WaspDroneAttack();

    /// <summary>
    /// Shared across all drones in Attack. pursuitNav and pursuitOffset.x are rewritten before each
    /// SetConfiguration, so the initial x offset of 3 lasts at most until the first doExecute.
    /// </summary>
    private static SteeringConfiguration steeringConfig = new SteeringConfiguration()
    {
        pursuitOffset = new Vector2(3, -10),
        pursuitPower = 10.0f,
        wanderRadius = 15,
        wanderDistance = 2,
        wanderJitter = 1,
        wanderPower = 7
    };

    public void doEnter(FSM<BaseCreature> fsm, WaspDrone entity)
    {
				entity.PlayLoop ("WaspDroneFly");
        UpdatePursuit(fsm, entity.MostHated);
        fsm.agent.scriptedEntity.nav.maxSpeed = 10.0f;
        entity.SetAnimation("Walk");
    }

    public void OnHateChange(FSM<BaseCreature> fsm, WaspDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
            UpdatePursuit(fsm, newTarget);
        }
        else
        {
            fsm.ChangeState(WaspDroneWander.i);
        }
    }

    public void doExecute(FSM<BaseCreature> fsm, WaspDrone entity)
    {
        if (entity.MostHated is EoSEntity)
        {
            EoSEntity pursuitEntity = (EoSEntity)entity.MostHated;
            steeringConfig.pursuitNav = pursuitEntity.nav;
            // The drone stays 5 units out on its current side of the target. For example, a drone
            // at x 12 with a target at 20 gives sign -1 and offset -5.
            steeringConfig.pursuitOffset.x = Mathf.Sign(entity.scriptedEntity.pos.x - pursuitEntity.pos.x) * 5.0f;
            fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);

            if (entity.MovementShake.expired()) {
              entity.scriptedEntity.vel = BaseCreature.rand.Direction() * 25;
              entity.MovementShake.reset();
            }
            // The fireTimer expiry only starts the Release animation; the spawn itself waits for
            // OnAnimationFrame.
            if (entity.fireTimer.expired())
            {
              entity.SetAnimation("Release");
              entity.fireTimer.reset();
            }
        }
    }

    public void OnAnimationFrame(FSM<BaseCreature> fsm, WaspDrone entity, string AnimationName, int frame, int loopcount)
    {
      // loopcount above 0 means Release has played through once. Walk replaces it right after, so
      // each Release yields one spawn.
      if (AnimationName == "Release" && loopcount > 0)
      {
        entity.CreateCreature();
        entity.SetAnimation("Walk");

      }
    }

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

public class WaspDroneWander : FState<BaseCreature>
{
    public WaspDroneWander()
    { }

    public static WaspDroneWander i = new WaspDroneWander();

    public void doEnter(FSM<BaseCreature> fsm, WaspDrone entity)
    {
      entity.StopLoop("WalgoIdleAggro");
      // A new wander-only configuration and a speed of 5 replace the Attack settings.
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

    public void OnHateChange(FSM<BaseCreature> fsm, WaspDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
          fsm.ChangeState(WaspDroneAttack.i);
        }
    }
}
