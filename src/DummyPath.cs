/*
 * A creature without gravity that patrols sideways. Each update forces its velocity to xDirection
 * on x and to zero on y. A terrain hit on the x axis reverses the sign of xDirection.
 */
using UnityEngine;

[Factory("Creatures", "DummyPath")]
public class DummyPath : BaseCreature {

    /// <summary>
    /// Signed speed: 10 moves right at 10, and after a wall hit it becomes -10 and moves left.
    /// </summary>
    private float xDirection = 10;

    public override void BaseCreature_OnInit()
    {
        aggroRange = 0;
        targetFactionID = 1;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        SetAnimation("float");
        scriptedEntity.bounciness = 0;
        scriptedEntity.ignoreGravity = true;
    }

    public override void BaseCreature_Update()
    {
        scriptedEntity.vel.x = xDirection;
        scriptedEntity.vel.y = 0;
    }

    public override void BaseCreature_OnCollideTerrain(TraceResult trace)
    {
        if (trace.collision.x)
        {
            xDirection = -xDirection;
        }
    }

    public void CustomTangibleLoad()
    {
        // Reads movementSpeed with a default of 10 in place of the starting value; a negative
        // setting starts the patrol in the other direction.
        CreatureData.customData.getFloat("movementSpeed", out xDirection, 10);
    }
}
