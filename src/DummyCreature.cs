/*
 * A test creature that takes its facing and gravity setting from creature custom data and its
 * health from the creature data. It plays the impact sound on every hit and the death sound only
 * if one is set. Only when not a client does it enter DummyIdle, which flips the sprite according
 * to Facing.
 */
using UnityEngine;

[Factory("Creatures", "DummyCreature")]
public class DummyCreature : BaseCreature {

    public string Facing = "Right";


    public override void BaseCreature_OnInit()
    {
        CustomTangibleLoad();
        targetEntityTypeID = (byte)EntityType.Player;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1;
        scriptedEntity.maxVel = new Vector2(0, 20);
        // Both maximum and current health come from the data, so the creature spawns at full
        // health.
        scriptedEntity.maxHealth = CreatureData.Health;
        scriptedEntity.health = CreatureData.Health;

        // Clients never set the starting state themselves.
        if (!gc.net.IsClient)
        {
            FSM.ChangeState(DummyIdle.i);
        }
    }

    public override void BaseCreature_recieveDamage(DamageType damageType, int amount, Entity from)
    {
        PlaySound(CreatureData.impactSound, true);
    }

    public override void BaseCreature_onKill()
    {
        if (this.CreatureData.deathSound != string.Empty)
            PlaySound(CreatureData.deathSound, true);
    }

    public void CustomTangibleLoad()
    {
        // The default is "Right"; only the exact string "Left" flips the sprite in DummyIdle.
        CreatureData.customData.getString("Facing", out Facing, "Right");

        if (CreatureData.GetCustomBool("ignoresGravity"))
        {
            scriptedEntity.ignoreGravity = true;
        }
        
    }

}
