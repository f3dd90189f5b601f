/*
 * Creature that moves freely while unclaimed. Once a player activates it, it follows that player
 * and regularly buffs nearby players until its lifetime runs out. Activation turns off its
 * collision, sets faction 1 and enables auto-cleanup. It also makes the activator the most-hated
 * target, so the follow state steers toward them, and restarts the lifetime.
 */
using UnityEngine;

[Factory("Creatures", "BuffBot")]
public class BuffBot : BaseCreature
{
    public Timer applyEffectTimer = new Timer(5);
    /// <summary>
    /// 15 × 60 = 900 timer units, restarted on activation; BuffBotFollow kills the creature when
    /// this expires.
    /// </summary>
    public Timer lifeTime = new Timer(15 * 60);

    public string buffId = string.Empty;

    public override void BaseCreature_OnInit()
    {
        scriptedEntity.useNaviator = false;
        targetEntityTypeID = (int)EntityType.Player;
        targetFactionID = 1;

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.ignoreTerrain = false;
        scriptedEntity.ignoreGravity = true;

        faceMostHated = false;

        scriptedEntity.bounciness = 1;
        scriptedEntity.minBouceVelocity = 0.01f;

        if (!gc.net.IsClient)
        {
            FSM.ChangeState(BuffBotFlee.i);
        }

        SetAnimation("Default");

        ((Creature)scriptedEntity).allowAutoCleanup = false;

        buffId = scriptedEntity.data.GetCustomString("buffId");

        // An empty custom string falls back to the default buff id.
        if(buffId == string.Empty)
        {
            buffId = "LuckyPower";
        }
    }

    public override void BaseCreature_Update()
    {
        // The sprite is flipped while the bot moves right.
        scriptedEntity.currentAnim.flipX = scriptedEntity.vel.x > 0 ? true : false;
    }

    public override void OnActivated(PlayerEntity activator)
    {
        base.OnActivated(activator);

        SetMostHated(activator);
        ((Creature)scriptedEntity).allowAutoCleanup = true;

        scriptedEntity.ignoreTerrain = true;
        scriptedEntity.mask = CollisionType.None;
        scriptedEntity.checkAgaints = CollisionType.None;
        scriptedEntity.factionID = 1;

        lifeTime.reset();

        if (!gc.net.IsClient)
        {
            FSM.ChangeState(BuffBotFollow.i);
        }
    }
}
