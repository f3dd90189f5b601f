/*
 * Two states for the docile jelly creature, each held as a single shared instance in its static i
 * field, so per-jelly data lives on the jelly and not in the state. The shock state reacts to
 * contact with another entity by setting the jelly's blink timing. For faction 1 entities it also
 * plays a sound, applies the jelly's effect on a timer and moves the machine to
 * DocileJellyDazed.i, and placeable damage dazes it too. The wander state sets up steering on
 * entry and switches to DocileJellyAttack.i when a hate target appears or a touched entity has the
 * jelly's target type.
 */
using UnityEngine;
using Lidgren.Network;
using Frontiers;

public class DocileJellyGlobalShock : FState<BaseCreature>
{
    public static DocileJellyGlobalShock i = new DocileJellyGlobalShock();

    public void OnPlaceableDamage(FSM<BaseCreature> fsm, DocileJelly jelly)
    {
        // The check keeps an already dazed jelly from being changed into the same state again.
        if (fsm.CurrentState != DocileJellyDazed.i)
            fsm.ChangeState(DocileJellyDazed.i);
    }

    public void check(FSM<BaseCreature> fsm, DocileJelly jelly, Entity other)
    {
        if (other.factionID == 1)
        {
            // The sound cooldown only limits this sound; the effect branch below plays the same
            // sound on its own timer.
            if (jelly.soundCoolDown.expired())
            {
                jelly.soundCoolDown.reset();
                jelly.PlaySound("doc-victim", true);
            }

            // Faction 1 contact gives a fixed 8 blink of the non-friendly kind; any other contact
            // gets a short friendly blink.
            jelly.blinkTime.set(8);
            jelly.blinkerOn = true;
            jelly.friendlyBlink = false;

            if (fsm.CurrentState != DocileJellyDazed.i)
                fsm.ChangeState(DocileJellyDazed.i);
        }
        else
        {
            jelly.blinkTime.set(BaseCreature.rand.Next(1, 3));
            jelly.blinkerOn = true;
            jelly.friendlyBlink = true;
        }

        // All three must hold at once: the apply timer has expired, an effect other than "none" is
        // set, and the entity is faction 1; the cast below throws if such an entity is not an
        // EoSEntity.
        if (jelly.applyEffectTimer.expired() && jelly.effectUsed != "none" && other.factionID == 1)
        {
            EoSEntity p = (EoSEntity)other;
            jelly.PlaySound("doc-victim", true);
            p.ApplyEffect(jelly.effectUsed, jelly.scriptedEntity);
            if (fsm.CurrentState != DocileJellyDazed.i)
                fsm.ChangeState(DocileJellyDazed.i);
            // Resetting only after the effect is applied means the next application waits a full
            // timer period from this contact.
            jelly.applyEffectTimer.reset();
        }       
    }
}

public class DocileJellyWander : FState<BaseCreature>
{
    public static DocileJellyWander i = new DocileJellyWander();


    public void doEnter(FSM<BaseCreature> fsm, DocileJelly jelly)
    {
        // Each entry replaces the steering configuration and picks a new random max speed, so a
        // jelly re-entering wander may drift at a different speed.
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration()
        {
            wanderRadius = 10f,
            wanderDistance = 1,
            wanderJitter = 0.25f,
            wanderPower = 1
        });
    
        jelly.SetAnimation("float");
        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Next(1, 4);
    }

   

    public void OnHateChange(FSM<BaseCreature> fsm, DocileJelly jelly, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
            fsm.ChangeState(DocileJellyAttack.i);
    }

    public void check(FSM<BaseCreature> fsm, DocileJelly jelly, Entity other)
    {
        if (other.entityTypeID == jelly.TargetEntityTypeID)
            fsm.ChangeState(DocileJellyAttack.i);
    }
}
