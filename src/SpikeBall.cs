using UnityEngine;

[Factory("Creatures", "SpikeBall")]
/* This is the behavior for the spikeball. The are wall traveling */
/* Depend on the direction of travel */
public class SpikeBall : BaseCreature
{

    //Setting the spikeball's velocity.
    private float xDirection = 10f;

    public override void BaseCreature_OnInit()
    {

        // The ball does not aggro and ignores damage; it only shuttles sideways.
        aggroRange = 0;
        targetFactionID = 1;
        ((Creature)scriptedEntity).allowAutoCleanup = false;

        scriptedEntity.ignoreDamage = true;
        scriptedEntity.mask = CollisionType.None;
        scriptedEntity.checkAgaints = CollisionType.Both;
    }
    /* When the scrpited entity collides with the terrain, check if the collision is on the x axis.
     * If so, change the velocity to the oppisite direction.
     * Ie: from left to right, vice versa.
     * When scrptedEntity collides with the terrain colide the opposite from the opposite velocity*/
    public override void BaseCreature_Update()
    {
        // Horizontal speed is rewritten every frame, so xDirection alone decides it; vertical
        // velocity is left untouched here.
        scriptedEntity.vel.x = xDirection;
    }
    /* On the X axis, if the object collides with the terrain, reverse the velocity. */
    public override void BaseCreature_OnCollideTerrain(TraceResult trace)
    {
        // Only side hits flip the direction; floor and ceiling hits do not.
        if (trace.collision.x)
        {
            xDirection = -xDirection;
        }
    }
}
