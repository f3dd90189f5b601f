/*
 * Chase state for zombies: it drives toward the most hated target, jumps at walls and toward
 * higher targets, and reverses after grinding a wall for MAX_WALL_TIME. It returns to ZombieWander
 * when hate is lost. It shares wallGrindTime, lastTrace and jumpTimer with the zombie, and the
 * other states set these too.
 */
using UnityEngine;

public class ZombieAttack : FState<BaseCreature>
{
    public static ZombieAttack i = new ZombieAttack();

    private const float MAX_WALL_TIME = 1f;
    private const float PLAYER_OFFSET = 3f;

    public void doEnter(FSM<BaseCreature> fsm, Zombie zombie)
    {
        // Keeps the current direction but at chase speed; Mathf.Sign returns 1 for zero, so a
        // zombie with no acceleration starts toward positive x.
        zombie.scriptedEntity.accel.x = zombie.CHASE_SPEED * Mathf.Sign(zombie.scriptedEntity.accel.x);
        zombie.wallGrindTime = 0;
        // Random jump delay of under two seconds.
        zombie.jumpTimer.set(BaseCreature.rand.NextDouble()*2);

        zombie.SetAnimation("Idle");
    }

    public void collideTerrain(FSM<BaseCreature> fsm, Zombie zombie, TraceResult trace)
    {
        if (trace.collision.x && zombie.scriptedEntity.standing)
        {
            // Hitting a wall while standing triggers an immediate jump.
            zombie.scriptedEntity.vel.y = -TheJumpPower(20, zombie);
        }

        zombie.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, Zombie zombie)
    {
        // See if we are grinding on a wall
        if (zombie.lastTrace.collision.x)
        {
            zombie.wallGrindTime += gc.system.tick;

            // After MAX_WALL_TIME of continuous wall contact, the acceleration flips.
            if (zombie.wallGrindTime >= MAX_WALL_TIME)
            {
                // Go the other direction
                zombie.scriptedEntity.accel.x = -zombie.scriptedEntity.accel.x;
                zombie.wallGrindTime = 0;
            }
        }
        else
        {
            zombie.wallGrindTime = 0;

            // Make the zombie move left and right towards the player
            if (zombie.MostHated != null)
            {
                if (zombie.scriptedEntity.standing)
                {
                    // Direction is the sign of the x offset to the target.
                    zombie.scriptedEntity.accel.x = zombie.CHASE_SPEED * Mathf.Sign(zombie.MostHated.GetPosition().x - zombie.scriptedEntity.pos.x);
                }

                // jump when the player is higher than us
                if (zombie.scriptedEntity.standing)
                {
                    // Smaller y counts as higher here, so this fires when the target is more than
                    // PLAYER_OFFSET above; about 70% of these checks jump, and the timer restarts
                    // either way.
                    if (zombie.MostHated.GetPosition().y < zombie.scriptedEntity.pos.y - PLAYER_OFFSET && zombie.jumpTimer.expired())
                    {
                        if (BaseCreature.rand.NextDouble() > 0.3)
                        {
                            zombie.scriptedEntity.vel.y = -TheJumpPower(20, zombie);
                        }

                        zombie.jumpTimer.set(BaseCreature.rand.NextDouble() * 2);
                    }
                }
            }
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Zombie zombie, IAggroTarget oldTarget, IAggroTarget newTarget) {
        // stop attacking :(
        if(newTarget == null) {
            fsm.ChangeState(ZombieWander.i);
        }
    }

    public float TheJumpPower(float powerVariance, Zombie zombie)
    {
        // Result is the creature's jumpPower plus a random amount under 20, e.g. 30 gives 30 to
        // just under 50.
        float toReturn = zombie.CreatureData.jumpPower;
        toReturn += (float)(BaseCreature.rand.NextDouble() * 20);
        return toReturn;
    }
}
