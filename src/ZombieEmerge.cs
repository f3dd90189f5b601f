using UnityEngine;

public class ZombieEmerge : FState<BaseCreature>
{
    public static ZombieEmerge i = new ZombieEmerge();

    public void doExecute(FSM<BaseCreature> fsm, Zombie zombie)
    {
        // For some reason the zombies are spawning then clipping while loading, keeping timer paused until they touch the ground, trying to solve this way for now
        if (zombie.emergeTimer.isPaused() && zombie.scriptedEntity.standing)
        {
            zombie.emergeTimer.set(0.8f);
            zombie.PlaySound("sound/growback_b", true);

            zombie.SetAnimation("Emerge");
            zombie.scriptedEntity.currentAnim.rewind();
        }

        // Once the 0.8 s emerge has run, the zombie starts wandering.
        if (!zombie.emergeTimer.isPaused() && zombie.emergeTimer.expired()) {
            fsm.ChangeState(ZombieWander.i);
        }
    }
}
