/// <summary>
/// Pursuit state for the jelly. On entry it steers toward the hated target at a random speed from
/// pursuteSpeedRange. It retargets when hate moves to another target and falls back to JellyWander
/// when hate is cleared. Terrain hits are stored on the jelly, and enough wall contact sends it
/// into JellyDazed.
/// </summary>
public class JellyAttack : FState<BaseCreature>
{
    public static JellyAttack i = new JellyAttack();

    public void doEnter(FSM<BaseCreature> fsm, Jelly jelly)
    {
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderRadius = 10,
            wanderDistance = 1f,
            wanderJitter = 0.25f,
            wanderPower = 1f
        });
        // Plain wander steering is applied first, because UpdatePursuit changes nothing for a
        // target that is not an EoSEntity.
        UpdatePursuit(fsm, jelly.MostHated);

        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(jelly.pursuteSpeedRange.x,
            jelly.pursuteSpeedRange.y);

        // This reset keeps grind time from an earlier attack from shortening the next one.
        jelly.wallGrindTime = 0f;

        jelly.SetAnimation("fly");
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Jelly jelly, IAggroTarget oldTarget,
        IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
            UpdatePursuit(fsm, newTarget);
        }
        else
        {
            fsm.ChangeState(JellyWander.i);
        }
    }

    public void collideTerrain(FSM<BaseCreature> fsm, Jelly jelly, TraceResult trace)
    {
        jelly.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, Jelly jelly)
    {
        // lastTrace holds the latest trace passed to collideTerrain. Grind time adds one tick per
        // execution while either axis shows a collision, so a tick of 0.05 reaches the 0.75 limit
        // after 15 such executions.
        if (jelly.lastTrace.collision.x || jelly.lastTrace.collision.y)
        {
            jelly.wallGrindTime += gc.system.tick;
            if (jelly.wallGrindTime >= 0.75f)
            {
                fsm.ChangeState(JellyDazed.i);
            }
        }
    }

    private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
    {
        if (target is EoSEntity)
        {
            var cTarget = (EoSEntity) target;

            fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
            {
                pursuitNav = cTarget.nav,
                pursuitPower = 10f,
                wanderRadius = 10,
                wanderDistance = 1f,
                wanderJitter = 0.25f,
                wanderPower = 1f
            });
        }
    }
}
