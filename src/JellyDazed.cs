/// <summary>
/// Stunned state. On entry the jelly wanders with wide, jittery, strong steering at a random speed
/// from dazedSpeedRange. Once dazedTime has passed, it returns to JellyWander if that was the
/// previous state and otherwise to JellyAttack.
/// </summary>
public class JellyDazed : FState<BaseCreature>
{
    public static JellyDazed i = new JellyDazed();

    public void doEnter(FSM<BaseCreature> fsm, Jelly jelly)
    {
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderRadius = 14,
            wanderDistance = 1.2f,
            wanderJitter = 0.7f,
            wanderPower = 5f
        });
        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(jelly.dazedSpeedRange.x, jelly.dazedSpeedRange.y);
        // The timer restarts on every entry, so entering the state again restarts the full daze.
        jelly.dazedTimer.set(jelly.dazedTime);
    }

    public void doExecute(FSM<BaseCreature> fsm, Jelly jelly)
    {
        if (jelly.dazedTimer.expired())
        {
            if (fsm.LastState == JellyWander.i)
                fsm.ChangeState(JellyWander.i);
            else
                fsm.ChangeState(JellyAttack.i);
        }
    }
}
