/*
 * Chase state for GatlinSpider. It steers toward the most hated target at chase speed and jumps
 * when the target is well above it. It reverses direction after pressing into a wall for one
 * second. When a target is in range and the spider is on the ground with its attack pause expired,
 * it switches to the sting state. It returns to wandering when the target is lost.
 */
using UnityEngine;
				
public class GatlinSpiderAttack : FState<BaseCreature>
{
    const float MAX_WALL_TIME = 1f;
    const float PLAYER_OFFSET = 3f;

	public GatlinSpiderAttack() { }
	
	public static GatlinSpiderAttack i = new GatlinSpiderAttack();
	
	public void doEnter(FSM<BaseCreature> fsm, GatlinSpider entity) 
	{
        entity.scriptedEntity.maxVel = new Vector2(8, 20);
        // Keeps the current direction sign and sets the chase speed; Mathf.Sign(0) is 1, so zero
        // acceleration becomes rightward.
        entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.wallGrindTime = 0;
        // Sets the first random jump delay, in [0, 2) seconds.
        entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));

    }

    public void collideTerrain(FSM<BaseCreature> fsm, GatlinSpider entity, TraceResult trace)
    {
        // Jumps over a wall only when blocked horizontally while standing.
        if (trace.collision.x == true && entity.scriptedEntity.standing)
        {
            entity.scriptedEntity.vel.y = -TheJumpPower(20, entity);
        }

        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, GatlinSpider entity)
    { 
        
        // Note that doExecute keeps running after this state change during the same call, so the
        // wall and chase logic below still runs once.
        if (entity.MostHated != null && !entity.hasJumped && Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.GetPosition()) < entity.attackRange && entity.attackPause.expired())
        {
			fsm.ChangeState(ScordSting.i);
		}

        // Uses the trace stored by collideTerrain. For example, with tick 0.02 the spider must
        // stay blocked for 50 updates before it turns around.
        if(entity.lastTrace.collision.x)
        {
            entity.wallGrindTime += gc.system.tick;

            if(entity.wallGrindTime >= MAX_WALL_TIME)
            {
                entity.scriptedEntity.accel.x = -entity.scriptedEntity.accel.x;
                entity.wallGrindTime = 0;
            }
        }
        else
        {
            entity.wallGrindTime = 0;
			
			if(entity.MostHated != null)
			{
                // Chase direction changes only while standing, so a jump keeps its direction in
                // the air.
                if (entity.scriptedEntity.standing)
				    entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.MostHated.GetPosition().x - entity.scriptedEntity.pos.x);
				
                if (entity.scriptedEntity.standing)
				{
					// A smaller y means higher up here, so this jumps when the target is more than
					// 3 units above. Even when the 30% roll skips the jump, the timer still
					// resets.
					if(entity.MostHated.GetPosition().y < entity.scriptedEntity.pos.y - PLAYER_OFFSET && entity.jumpTimer.expired())
					{
                        if (BaseCreature.rand.NextDouble() > 0.3)
						    entity.scriptedEntity.vel.y = -TheJumpPower(20, entity);
						
                        entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));
					}
				}
			}
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, GatlinSpider entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget == null)
            fsm.ChangeState(ScordWander.i);
    }
	
	public float TheJumpPower(float powerVariance, GatlinSpider crab)
	{
        // Adds a random 0–20 to the creature data's jumpPower; for example, jumpPower 15 gives a
        // value in [15, 35), applied as negative vel.y.
        float variance = crab.CreatureData.jumpPower + ((float)BaseCreature.rand.NextDouble() * 20);
		
		return variance;
	}
}
