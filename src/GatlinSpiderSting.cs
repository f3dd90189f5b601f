/*
 * Sting state: it stops the creature, plays the Sting animation and, once that animation has
 * completed a loop, fires, switches back to the crawl animation and returns to the attack state.
 */
using UnityEngine;

public class GatlinSpiderSting : FState<BaseCreature>
{
	public GatlinSpiderSting() { }
	
	public static GatlinSpiderSting i = new GatlinSpiderSting();
	
	public void doEnter(FSM<BaseCreature> fsm, Scord entity) 
	{
        entity.SetAnimation("Sting");
        entity.scriptedEntity.vel = Vector2.zero;
        // A zero max velocity keeps the creature in place for the whole sting, not only on the
        // first frame.
        entity.scriptedEntity.maxVel = Vector2.zero;
    }

    public void OnAnimationFrame(FSM<BaseCreature> fsm, Scord entity, string AnimationName, int frame, int loopcount)
    {
        // loopcount is 0 during the first play, so firing waits until the Sting animation has
        // looped at least once.
        if (AnimationName == "Sting" && loopcount != 0)
        {
            entity.Fire();
            entity.SetAnimation("Crawl");
            fsm.ChangeState(GatlinSpiderAttack.i);
        }
    }
}
