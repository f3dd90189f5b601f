/*
 * Two FSM states steer a DocileCrab. The attack state runs at CHASE_SPEED toward the most hated
 * target, and the wander state patrols at WANDER_SPEED, turning at drops. In each state,
 * collideTerrain stores the latest TraceResult in crab.lastTrace and may hop the crab when it
 * walks into a wall while standing; doExecute then reads lastTrace to time how long the crab
 * grinds against a wall before turning back. OnHateChange moves between the states: gaining a
 * target enters attack, and losing it returns to wander. Jumps write a negative vel.y, so a
 * smaller y is higher.
 */
using UnityEngine;

namespace Frontiers
{
	/// <summary>
	/// Shared singleton; all per-crab state lives on the DocileCrab, and the state itself holds
	/// only constants.
	/// </summary>
	public class DocileCrabAttack : FState<BaseCreature>
	{
        /// <summary>
        /// Attack turns away from a wall after 1 s, while wander waits 2 s and then turns only on a
        /// coin flip.
        /// </summary>
        private const float MAX_WALL_TIME = 1.0f;   // How long in seconds he'll wait on the wall before turning around
        /// <summary>
        /// The target must be more than this many units above the crab before the crab tries a
        /// jump.
        /// </summary>
        private const float PLAYER_OFFSET = 3f;

        public static DocileCrabAttack i = new DocileCrabAttack();
        
        public void doEnter(FSM<BaseCreature> fsm, DocileCrab crab)
        {
            // Turn on his check list and reset the wall grind time.
            crab.scriptedEntity.checkAgaints = CollisionType.Both;
            // Keeps the current heading but switches to chase speed. Unity's Mathf.Sign returns 1
            // for zero, so a crab with no acceleration heads right.
            crab.scriptedEntity.accel.x = crab.CHASE_SPEED * Mathf.Sign(crab.scriptedEntity.accel.x);
            crab.wallGrindTime = 0;
            // The first target-driven jump is allowed after a random 0 to 2 s.
            crab.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));
        }

        public void collideTerrain(FSM<BaseCreature> fsm, DocileCrab crab, TraceResult trace)
        {
            // More obvious wall check y
            if (trace.collision.x && crab.scriptedEntity.standing){
                // Wall hop: jump power plus up to 20 extra, negated so the crab goes up.
                crab.scriptedEntity.vel.y = -crab.TheJumpPower(20, crab);
            }
            // Kept for doExecute, which runs its wall timer from the last recorded trace.
            crab.lastTrace = trace;
        }

        public void doExecute(FSM<BaseCreature> fsm, DocileCrab crab)
        {
			// While the last trace hit a wall sideways, time accumulates by the frame tick until
			// it reaches MAX_WALL_TIME and the heading flips. For example, twenty 0.05 s ticks
			// reverse the crab.
			if(crab.lastTrace.collision.x){
                crab.wallGrindTime += gc.system.tick;
                if (crab.wallGrindTime >= MAX_WALL_TIME)
                {
                    crab.scriptedEntity.accel.x = -crab.scriptedEntity.accel.x;
                    crab.wallGrindTime = 0;
                }
            }
			else{
				crab.wallGrindTime = 0;
				if(crab.MostHated != null){
					// Adds 1.0 hate to the target on every frame that it is tracked.
					crab.AddHate(crab.MostHated, 1.0f);
                    // Heading changes only while standing, so a crab in mid-jump keeps its
                    // direction.
                    if (crab.scriptedEntity.standing)
                        crab.scriptedEntity.accel.x = crab.CHASE_SPEED * Mathf.Sign(crab.MostHated.GetPosition().x - crab.scriptedEntity.pos.x);
                    if (crab.scriptedEntity.standing)
                    {
                        // When the target is more than PLAYER_OFFSET above and the timer is done,
                        // the crab jumps with a 70% chance. The timer is re-armed either way, so a
                        // failed roll still waits another 0 to 2 s.
                        if (crab.MostHated.GetPosition().y < crab.scriptedEntity.pos.y - PLAYER_OFFSET && crab.jumpTimer.expired())
                        {
                            if (BaseCreature.rand.NextDouble() > 0.3)
                            {
                                crab.scriptedEntity.vel.y = -crab.TheJumpPower(20, crab);
                            }
                            crab.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));
                        }
                    }
				}
			}
        }

        public void OnHateChange(FSM<BaseCreature> fsm, DocileCrab crab, IAggroTarget oldTarget, IAggroTarget newTarget)
        {
            if (newTarget == null)
                fsm.ChangeState(DocileCrabWander.i);
        }
	}

    //---------------------------------------------------------------------

    /// <summary>
    /// Docile Crab Wander
    /// Wanders about, turning at cliffs and hopping at walls.
    /// </summary>
    public class DocileCrabWander : FState<BaseCreature>
    {
        public static DocileCrabWander i = new DocileCrabWander();

        private const float MAX_WALL_TIME = 2.0f; 

        public void doEnter(FSM<BaseCreature> fsm, DocileCrab crab)
        {
            // Turns contact checks off while wandering and drops to wander speed on the same
            // heading.
            crab.scriptedEntity.checkAgaints = CollisionType.None;
            crab.scriptedEntity.accel.x = crab.WANDER_SPEED * Mathf.Sign(crab.scriptedEntity.accel.x);
            crab.wallGrindTime = 0;
        }

        public void collideTerrain(FSM<BaseCreature> fsm, DocileCrab crab, TraceResult trace)
        {
            // More obvious wall check y
            if (trace.collision.x && crab.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2){
                crab.scriptedEntity.vel.y = -crab.TheJumpPower(10, crab);
            }
            crab.lastTrace = trace;
        }

        public void doExecute(FSM<BaseCreature> fsm, DocileCrab crab)
        {
            // Random cliff checks.
            if (crab.scriptedEntity.standing && crab.CheckTheCliff(5, 4) > 0 && crab.cliffCheck.expired())
            {
                crab.cliffCheck.reset();
                // A crab with smartness 0.8 turns back 80% of the time and rebounds at 0.75 of its
                // speed. Otherwise it keeps going, with its speed scaled by 1.05 - 0.8 = 0.25.
                if (BaseCreature.rand.NextDouble() < crab.smartness)
                {//switch directions
                    crab.scriptedEntity.vel.x = -crab.scriptedEntity.vel.x * 0.75f;
                    crab.scriptedEntity.accel.x = crab.WANDER_SPEED * -Mathf.Sign(crab.scriptedEntity.accel.x);
                }
                else//proceed at an angle
                {
                    crab.scriptedEntity.vel.x = crab.scriptedEntity.vel.x * (1.05f - crab.smartness);
                    // While smartness is below 1.05 the factor is positive, so the sign and the
                    // heading are unchanged; only the magnitude resets to WANDER_SPEED.
                    crab.scriptedEntity.accel.x = crab.WANDER_SPEED * Mathf.Sign(crab.scriptedEntity.accel.x * (1.05f - crab.smartness));
                }
            }


            if (crab.lastTrace.collision.x){
                crab.wallGrindTime += gc.system.tick;
                // After 2 s against a wall, each frame has a 50% chance to turn around, and half
                // of those turns also hop with up to 12 extra power.
                if (crab.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > 0.5)
                {
                    crab.scriptedEntity.accel.x = crab.WANDER_SPEED * -Mathf.Sign(crab.scriptedEntity.accel.x);
                    if (BaseCreature.rand.NextDouble() > 0.5)
                    {
                        crab.scriptedEntity.vel.y = -crab.TheJumpPower(12, crab);
                    }
                    crab.wallGrindTime = 0;
                }
            }
            else{
                crab.wallGrindTime = 0;
            }
        }

        public void OnHateChange(FSM<BaseCreature> fsm, DocileCrab crab, IAggroTarget oldTarget, IAggroTarget newTarget)
        {
            if (newTarget != null)
                fsm.ChangeState(DocileCrabAttack.i);
        }
    }
}
