/*
 * Wander state for GatlinSpider. It moves in its current direction at wander speed and often jumps
 * when blocked by terrain. After pressing into a wall for at least two seconds, each update has a
 * 50% chance to turn it around. It switches to the attack state as soon as it has a hate target.
 */
using UnityEngine;
				
public class GatlinSpiderWander : FState<BaseCreature>
{
    const float MAX_WALL_TIME = 2f;

	public GatlinSpiderWander() { }
	
	public static GatlinSpiderWander i = new GatlinSpiderWander();
	
	public void doEnter(FSM<BaseCreature> fsm, GatlinSpider entity) 
	{
        entity.scriptedEntity.maxVel = new Vector2(8, 20);
        // Keeps the direction sign from whichever state ran before and applies wander speed; a
        // sign of 0 counts as rightward.
        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.wallGrindTime = 0;
    }

    public void collideTerrain(FSM<BaseCreature> fsm, GatlinSpider entity, TraceResult trace)
    {
        // Jumps at an 80% chance per horizontal wall collision while standing, using jumpPower
        // with no random spread.
        if (trace.collision.x && entity.scriptedEntity.standing && (BaseCreature.rand.NextDouble() > 0.2))
        {
            entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
        }

        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, GatlinSpider entity)
    {
        if(entity.lastTrace.collision.x)
        {
            entity.wallGrindTime += gc.system.tick;

            // Past 2 seconds the flip is rolled each update, so the spider usually turns within a
            // few updates rather than exactly at 2 seconds.
            if (entity.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > .5)
            {
                entity.scriptedEntity.accel.x = entity.WANDER_SPEED * (-Mathf.Sign(entity.scriptedEntity.accel.x));
                entity.wallGrindTime = 0;
            }
        }
        else
        {
            entity.wallGrindTime = 0;
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, GatlinSpider entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
            fsm.ChangeState(GatlinSpiderAttack.i);
    }
}
