using UnityEngine;

public class ZombieWander : FState<BaseCreature>
    {
    public static ZombieWander i = new ZombieWander();

    private const float MAX_WALL_TIME = 2f;

    // Get some kind of random action
    public void doEnter(FSM<BaseCreature> fsm, Zombie zombie)
        {
        // 50/50, move left or right
        if (BaseCreature.rand.NextDouble() > 0.5) {
            zombie.scriptedEntity.accel.x = -zombie.WANDER_SPEED;
        }
        else {
            zombie.scriptedEntity.accel.x = zombie.WANDER_SPEED;
        }

        zombie.wallGrindTime = 0;

        zombie.SetAnimation("Idle");
        }

    public void collideTerrain(FSM<BaseCreature> fsm, Zombie zombie, TraceResult trace)
    {
        // 80% chance to jump at a wall while standing, using base jumpPower with none of the
        // attack bonus.
        if (trace.collision.x && zombie.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2) {
            zombie.scriptedEntity.vel.y = -zombie.CreatureData.jumpPower;
        }

        zombie.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, Zombie zombie)
        {
        // make it able to switch directions if it gets stuck on a wall
        if (zombie.lastTrace.collision.x)
        {
            zombie.wallGrindTime += gc.system.tick;

            // After 2 s against a wall, each tick has a 50% chance to turn. Time keeps building
            // until it does.
            if (zombie.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > 0.5f)
            {
                // Go the other direction
                // This needs to have the absolute value so that -1 * -1 doesn't go the same way as before
                zombie.scriptedEntity.accel.x = zombie.WANDER_SPEED * -Mathf.Sign(zombie.scriptedEntity.accel.x);
                zombie.wallGrindTime = 0;
            }
        }
        else
        {
            zombie.wallGrindTime = 0;
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Zombie zombie, IAggroTarget oldTarget, IAggroTarget newTarget) {
        // Check if newTarget has anything in it, if so attack player
        if(newTarget != null) {
            // Any new target switches to attacking.
            fsm.ChangeState(ZombieAttack.i);
        }
    }
}
