/*
 * The firing state of ArtillaBear. Entering it stops the bear and sets its max speed to 0. Each
 * execute replays "Attack" whenever FireRate expires. Frame 5 of the animation fires once per
 * play, under FireLock. Frame 9 clears the lock and returns to idle. After the third shot, frame 9
 * also resets ShotTracker, restarts the cooldown and switches to ArtillaBearFollow.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class ArtillaBearAttack : FState<BaseCreature>
{
    public static ArtillaBearAttack i = new ArtillaBearAttack();

    public void doEnter(FSM<BaseCreature> fsm, ArtillaBear entity)
    {
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        fsm.agent.scriptedEntity.nav.maxSpeed = 0f;
    }

    public void doExecute(FSM<BaseCreature> fsm, ArtillaBear entity)
    {
        if (entity.FireRate.expired())
        {
            entity.FireRate.reset();
            entity.SetAnimation("Attack");
        }
    }

    public void OnAnimationFrame(FSM<BaseCreature> fsm, ArtillaBear entity, string AnimationName, int frame, int loopcount)
    {
        if (AnimationName == "Attack")
        {
            if (frame == 5 && !entity.FireLock)
            {
                entity.FireLock = true;
                entity.Fire();
            }
            if (frame == 9)
            {
                entity.FireLock = false;
                entity.SetAnimation("idle");
                // Three Attack plays, one shot each, end the volley.
                if (entity.ShotTracker >= 3)
                {
                    entity.ShotTracker = 0;
                    entity.AttackCoolDown.reset();
                    fsm.ChangeState(ArtillaBearFollow.i);
                }
            }
        }
    }
}
