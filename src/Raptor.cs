/*
 * Sets up a raptor at init: collision masks, full gravity, and chase and wander speeds from custom
 * data with fallbacks of 20 and 10. Each raptor then gets random extra speed and a random starting
 * direction. Outside clients it enters the wander state.
 */
using UnityEngine;

[Factory("Creatures", "Raptor")]
public class Raptor : BaseCreature
{
    public TraceResult lastTrace;
    public float wallGrindTime;
    public Timer jumpTimer = new Timer(1.5);
    public Timer burstCoolDown = new Timer(2d);
    public Timer burstOfSpeed = new Timer(1d);

    public float CHASE_SPEED;
    public float WANDER_SPEED;
    public float BURST_SPEED;
    public int maxXvel;

    public override void BaseCreature_OnInit()
    {
        targetFactionID = 1;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;
        scriptedEntity.maxVel = CreatureData.maxVel;

        if (!scriptedEntity.data.customData.getFloat("chaseSpeed", out CHASE_SPEED, CHASE_SPEED))
            CHASE_SPEED = 20f;
        if (!scriptedEntity.data.customData.getFloat("wanderSpeed", out WANDER_SPEED, WANDER_SPEED))
            WANDER_SPEED = 10f;

        // NextDouble is below 1, so wander 10 becomes 10 to under 15, and chase 20 becomes 20 to
        // under 35.
        WANDER_SPEED += (float)(rand.NextDouble() * 5d);
        CHASE_SPEED += (float)(rand.NextDouble() * 15d);
        scriptedEntity.accel.x = rand.NextDouble() > 0.5 ? -WANDER_SPEED : WANDER_SPEED;

        if (!gc.net.IsClient)
            FSM.ChangeState(RaptorWander.i);
    }
}
