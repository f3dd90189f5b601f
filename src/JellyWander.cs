/// <summary>
/// Idle drifting state: gentle wander steering, the "flyClose" animation and a whole-number speed
/// from rand.Next(1, 4). It switches to JellyAttack when the jelly gains a hated target or touches
/// an entity of its target type.
/// </summary>
public class JellyWander : FState<BaseCreature>
{
    public static JellyWander i = new JellyWander();

    public void doEnter(FSM<BaseCreature> fsm, Jelly jelly)
    {
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderRadius = 10,
            wanderDistance = 1f,
            wanderJitter = 0.25f,
            wanderPower = 1f
        });

        jelly.SetAnimation("flyClose");

        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Next(1, 4);
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Jelly jelly, IAggroTarget oldTarget,
        IAggroTarget newTarget)
    {
        // A null new target leaves the jelly wandering.
        if (newTarget != null)
        {
            fsm.ChangeState(JellyAttack.i);
        }
    }

    public void check(FSM<BaseCreature> fsm, Jelly jelly, Entity other)
    {
        if (other.entityTypeID == jelly.TargetEntityTypeID)
        {
            fsm.ChangeState(JellyAttack.i);
        }
    }
}
