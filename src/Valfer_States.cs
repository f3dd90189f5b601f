/*
 * Holds the three states of the Valfer: wander, attack and dazed, each a single shared instance in
 * its static field i. Wander switches to attack when a hated target appears or check meets an
 * entity of the target type. Attack steers after the most hated target, returns to wander when
 * hate is cleared, and turns dazed after 0.75 seconds of terrain contact. Dazed wanders faster and
 * more erratically for dazedTime, then goes back to wander or attack depending on the state it
 * came from. Each state sets its own steering configuration and speed on entry.
 */
using System;
using UnityEngine;

public class ValferAttack : FState<BaseCreature> {
    public static ValferAttack i = new ValferAttack();

    public void doEnter(FSM<BaseCreature> fsm, Valfer entity) {
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration { wanderRadius = 10, wanderDistance = 1, wanderJitter = 0.25f, wanderPower = 1 });

        // Pursuit is configured before the speed is drawn, so the chase starts at a speed from
        // pursuteSpeedRange, 5 to 9 by default.
        UpdatePursuit(fsm, entity.MostHated);
        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(entity.pursuteSpeedRange.x, entity.pursuteSpeedRange.y);
        // Clears wall time from earlier chases so the 0.75 second limit counts only this pursuit.
        entity.wallGrindTime = 0;

        entity.SetAnimation("Valfer_Pursue");
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Valfer entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
        // A new target only retargets pursuit; losing every target drops back to wandering.
        if (newTarget != null) UpdatePursuit(fsm, newTarget);
        else fsm.ChangeState(ValferWander.i);
    }

    public void collideTerrain(FSM<BaseCreature> fsm, Valfer entity, TraceResult trace) {
        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, Valfer entity) {
        // lastTrace changes only on the next terrain collision, so time keeps adding up each tick
        // while the stored trace shows contact on either axis.
        if (entity.lastTrace.collision.x || entity.lastTrace.collision.y) {
            // At 60 frames per second the tick is about 0.0167 seconds, so the 0.75 threshold is
            // reached after about 45 frames of contact.
            entity.wallGrindTime += gc.system.tick;

            if (entity.wallGrindTime >= 0.75f) {
                fsm.ChangeState(ValferDazed.i);
            }
        }

    }

    void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target) {
        // Only EoSEntity targets have a nav to pursue; other targets keep the pursuit-free wander
        // configuration set in doEnter.
        if (target is EoSEntity) {
            EoSEntity et = target as EoSEntity;
            fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration {
                pursuitNav = et.nav,
                pursuitPower = 10 ,
                wanderRadius = 10,
                wanderDistance = 1,
                wanderJitter = 0.25f,
                wanderPower = 1
            });
        }
    }
}

public class ValferDazed : FState<BaseCreature> {
    public static ValferDazed i = new ValferDazed();

    public void doEnter(FSM<BaseCreature> fsm, Valfer entity) {
        // Wider radius, more jitter and five times the wander power of the other states give the
        // stumbling movement.
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration { wanderRadius = 14, wanderDistance = 1.2f, wanderJitter = 0.7f, wanderPower = 5 });
        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(entity.dazedSpeedRange.x, entity.dazedSpeedRange.y);

        // Starts the daze countdown from the loaded DazeTime, 1.5 seconds by default.
        entity.dazedTimer.set(entity.dazedTime);
    }

    public void doExecute(FSM<BaseCreature> fsm, Valfer entity) {

        if (entity.dazedTimer.expired()) {
            // Compares state instances by reference; coming from attack resumes attack, which sets
            // up pursuit of MostHated again.
            if(fsm.LastState == ValferWander.i)
                fsm.ChangeState(ValferWander.i);
            else
                fsm.ChangeState(ValferAttack.i);                
        }

    }
}

public class ValferWander : FState<BaseCreature> {
    public static ValferWander i = new ValferWander();

    public void doEnter(FSM<BaseCreature> fsm, Valfer entity) {
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration { wanderRadius = 10, wanderDistance = 1, wanderJitter = 0.25f, wanderPower = 1 });
        entity.SetAnimation("Valfer_Walk");
        // Wander speed is a random integer from BaseCreature.rand and ignores the loaded speed
        // ranges.
        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Next(1, 4);
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Valfer entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
        if (newTarget != null) {
            // The detection sound plays only on this wander-to-attack switch, not when an
            // attacking Valfer changes target.
            entity.PlaySound("KZV_Detected", true);
            fsm.ChangeState(ValferAttack.i);
        }
    }

    public void check(FSM<BaseCreature> fsm, Valfer entity, Entity other) {
        if (other.entityTypeID == entity.TargetEntityTypeID) fsm.ChangeState(ValferAttack.i);
    }

}
