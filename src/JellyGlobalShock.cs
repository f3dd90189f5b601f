/// <summary>
/// Global state that runs alongside the jelly's current state. Placeable damage dazes the jelly.
/// Touching a faction 1 entity plays a zap sound (at most once per soundCoolDown), blinks for 8 and
/// dazes the jelly. Touching anything else only starts a short friendly blink. A configured effect
/// is applied to a faction 1 entity at most once per applyEffectTimer period.
/// </summary>
public class JellyGlobalShock : FState<BaseCreature>
{
    public static JellyGlobalShock i = new JellyGlobalShock();

    public void OnPlaceableDamage(FSM<BaseCreature> fsm, Jelly jelly)
    {
        // The state check avoids re-entering JellyDazed, which would restart dazedTimer through
        // doEnter.
        if (fsm.CurrentState != JellyDazed.i)
        {
            fsm.ChangeState(JellyDazed.i);
        }
    }

    public void check(FSM<BaseCreature> fsm, Jelly jelly, Entity other)
    {
        if (other.factionID == 1)
        {
            if (jelly.soundCoolDown.expired())
            {
                jelly.soundCoolDown.reset();
                jelly.PlaySound("FX/PointOfInterest_Jelly_Zap", true);
            }

            jelly.blinkTime.set(8);
            jelly.blinkerOn = true;
            jelly.friendlyBlink = false;

            if (fsm.CurrentState != JellyDazed.i)
            {
                fsm.ChangeState(JellyDazed.i);
            }
        }
        else
        {
            jelly.blinkTime.set(BaseCreature.rand.Next(1, 3));
            jelly.blinkerOn = true;
            jelly.friendlyBlink = true;
        }

        // Three conditions must hold: the timer has expired, effectUsed is not the "none" default,
        // and the other entity is faction 1.
        if (jelly.applyEffectTimer.expired() && jelly.effectUsed != "none" && other.factionID == 1)
        {
            // The cast requires faction 1 entities to be EoSEntity instances.
            var target = (EoSEntity) other;
            jelly.PlaySound("FX/PointOfInterest_Jelly_Zap", true);
            target.ApplyEffect(jelly.effectUsed, jelly.scriptedEntity);
			if (fsm.CurrentState != JellyDazed.i)
			{
			    fsm.ChangeState(JellyDazed.i);
			}
			
			jelly.applyEffectTimer.reset();
        }
    }
}
