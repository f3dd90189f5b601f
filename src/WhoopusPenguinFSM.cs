/*
 * Three-state penguin AI. Wander-choice waits, then picks a random jump; jump runs the rocket jump
 * until landing; pursue-choice picks a tier by distance to the most hated target and jumps toward
 * it. After landing, the penguin goes to pursue if it has a target and to wander otherwise. Each
 * state is one shared static instance holding no data; timers, jump choice and direction live on
 * the WhoopusPenguin.
 */
using UnityEngine;

////// States

//LeaveJump func
public class WhoopusPenguinJump : FState<BaseCreature>
{
    public static WhoopusPenguinJump i = new WhoopusPenguinJump();
    /******************(on entering state)*******************/
    public void doEnter(FSM<BaseCreature> fsm, WhoopusPenguin entity)
    {
        // UseRocketPack reads the jumpSelection and directionSelect that the previous state set
        // just before switching here.
        entity.UseRocketPack(entity.jumpSelection, entity.directionSelect); //Use Rock PACKAY!!!
        entity.UpdateDirection(entity.directionSelect);
        entity.jumpBuffer.reset();
        entity.SetAnimation("rocket");
    }
    /*****************(on execution of state)*******************/
    public void doExecute(FSM<BaseCreature> fsm, WhoopusPenguin entity)
    {
        if (entity.jumpSetting != null)
        {
            // Once JumpSetting stops reporting a jump, StopRocketJump clears it; the landing check
            // below waits for that null jumpSetting.
            if (!entity.jumpSetting.IsJumping())
            {
                entity.StopRocketJump();
            }
        }

        // Every frame on the ground, motion is zeroed and horizontal max speed is held at 0, so
        // the penguin stays put between jumps.
        if (entity.scriptedEntity.standing)
        {
            entity.SetAnimation("idle");
            entity.UpdateDirection(entity.directionSelect);
            //cancel velocity
            entity.scriptedEntity.vel = Vector2.zero;
            entity.scriptedEntity.accel = Vector2.zero;
            entity.scriptedEntity.maxVel = new Vector2(0, 20);
        }

        // Leaving needs both standing and a cleared jump. With a target the penguin keeps chasing;
        // otherwise it returns to wandering.
        if (entity.scriptedEntity.standing && entity.jumpSetting == null)
        {
            if (entity.MostHated != null)
                fsm.ChangeState(WhoopusPenguinPursueChoice.i); //move to pursuit state
            else
                fsm.ChangeState(WhoopusPenguinWanderChoice.i); //move to wander state directly
        }
    }
}

//Pursue func
public class WhoopusPenguinPursueChoice : FState<BaseCreature>
{
    public static WhoopusPenguinPursueChoice i = new WhoopusPenguinPursueChoice();
    /******************(on entering state)*******************/
    public void doEnter(FSM<BaseCreature> fsm, WhoopusPenguin entity)
    {
        //cancel velocity
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0, 20);

        entity.SetAnimation("idle");
        entity.wanderTimer.reset();
    }
    /*****************(on execution of state)*******************/
    public void doExecute(FSM<BaseCreature> fsm, WhoopusPenguin entity)
    {
        if (entity.MostHated != null)
        {
            if (entity.wanderTimer.expired() && entity.scriptedEntity.standing)
            {
                // This vector points from the target to the penguin. When x <= -0.1 the target
                // lies to the right, giving direction 1. Otherwise direction is -1, including when
                // the target is almost straight above or below.
                Vector2 direction = (entity.scriptedEntity.pos - entity.MostHated.GetPosition()).normalized;
                //Using new jump settings, seeing if which jump should go
                if (distanceCheck(20, entity))
                {
                    entity.jumpSelection = 2;
                    entity.directionSelect = direction.x <= -0.1 ? 1 : -1;
                    fsm.ChangeState(WhoopusPenguinJump.i); //jump back to perform rocket imp
                }
                else if (distanceCheck(10, entity))
                {
                    entity.jumpSelection = 1;
                    entity.directionSelect = direction.x <= -0.1 ? 1 : -1;
                    fsm.ChangeState(WhoopusPenguinJump.i); //jump back to perform rocket imp
                }
                else if (distanceCheck(5, entity))
                {
                    entity.jumpSelection = 0;
                    entity.directionSelect = direction.x <= -0.1 ? 1 : -1;
                    fsm.ChangeState(WhoopusPenguinJump.i); //jump back to perform rocket imp
                }
                else if (distanceCheck(0, entity))
                {
                    entity.jumpSelection = 0;
                    entity.directionSelect = direction.x <= -0.1 ? 1 : -1;
                    fsm.ChangeState(WhoopusPenguinJump.i); //jump back to perform rocket imp
                }
            }
        }
        else
        {
            fsm.ChangeState(WhoopusPenguinWanderChoice.i);
        }
    }

    public bool distanceCheck(float _distance, WhoopusPenguin entity)
    {
        if (Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.pos) >= _distance)
            return true;
        else
            return false;
    }

}

//Choosing randomly state
public class WhoopusPenguinWanderChoice : FState<BaseCreature>
{
    public static WhoopusPenguinWanderChoice i = new WhoopusPenguinWanderChoice();

    /******************(on entering state)*******************/
    public void doEnter(FSM<BaseCreature> fsm, WhoopusPenguin entity)
    {
        entity.scriptedEntity.factionID = 1;

        //cancel velocity
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0, 20);

        entity.SetAnimation("idle");

        //set the timer time
        entity.wanderTimer.set(entity.wanderTimeSet);
    }
    /*****************(on execution of state)*******************/
    public void doExecute(FSM<BaseCreature> fsm, WhoopusPenguin entity)
    {
        if (entity.wanderTimer.expired() && entity.scriptedEntity.standing)
        {
            // Next(0, 3) yields tier 0, 1 or 2; the direction is a coin flip between 1 and -1.
            entity.jumpSelection = BaseCreature.rand.Next(0, 3);
            entity.directionSelect = BaseCreature.rand.NextDouble() > 0.5 ? 1 : -1;
            fsm.ChangeState(WhoopusPenguinJump.i); //jump back
        }
    }
}
