/*
 * Sets up a flying creature that ignores terrain and gravity, targets players, and records where
 * it spawned. Only the non-client side starts its state machine, in the wander state.
 */
using UnityEngine;

[Factory("Creatures", "BoneWing")]
public class BoneWing : BaseCreature
{
    public Vector2 startPos = Vector2.zero;


    public override void BaseCreature_OnInit()
    {
        scriptedEntity.useNaviator = false;
        targetEntityTypeID = (int)EntityType.Player;
        targetFactionID = 1;

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.ignoreTerrain = true;
        scriptedEntity.ignoreGravity = true;


        if (!gc.net.IsClient)
        {
            FSM.ChangeState(BoneWingWander.i);
        }
        scriptedEntity.nav.mass = 5;

        scriptedEntity.maxVel = new Vector2(50f, 50f);

        // Captured after the setup above; BoneWingWander measures its 50-unit patrol range from
        // this point.
        startPos = scriptedEntity.pos;

        SetAnimation("Default");
    }


}
