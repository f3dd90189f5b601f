/*
 * Defines a gravity-free, bouncing creature whose behaviour states live in NautilusWander and
 * NautilusAttack. On init it sets collision masks, bounce values and navigator mass and speed, and
 * only a non-client puts it into NautilusWander. Update starts a movement sound loop once
 * moveLoopDelay expires. Fire launches the creature's projectile diagonally to the side its
 * animation faces.
 */
using UnityEngine;

[Factory("Creatures", "Nautilus")]
public class Nautilus : BaseCreature
{
    /// <summary>
    /// NautilusAttack fires when this two-second timer expires and then resets it.
    /// </summary>
    public Timer fireTimer = new Timer(2.0);
    /// <summary>
    /// NautilusAttack gives the creature a random velocity burst each time this timer expires.
    /// </summary>
    public Timer MovementShake = new Timer(1.5);

    private AnimationEffect boomEffect;
    private ProjectileData projectileData;
    public Timer moveLoopDelay = new Timer(1.0);

    public override void BaseCreature_OnInit()
    {
        scriptedEntity.useNaviator = true;
        targetFactionID = 1;

        projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("nautilus-fTag");

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;

        scriptedEntity.bounciness = 1.2f;
        scriptedEntity.minBouceVelocity = 0.1f;
        scriptedEntity.ignoreGravity = true;

        scriptedEntity.nav.mass = 5.0f;
        scriptedEntity.nav.maxSpeed = 2.0f;

        // Only the non-client side picks the starting state.
        if (!gc.net.IsClient)
        {
            FSM.ChangeState(NautilusWander.i);
        }
    }

    public override void BaseCreature_Update()
    {
        if (moveLoopDelay.expired())
        {
            // The timer is reset and paused after it expires, so the loop is started once rather
            // than on every update.
            moveLoopDelay.reset();
            moveLoopDelay.pause();

            PlayLoop("nv_sound1");
        }

        if (boomEffect != null)
        {
            boomEffect.flipX = scriptedEntity.currentAnim.flipX;
            boomEffect.pos.x = ((boomEffect.flipX) ? 0.3f : 0f);
        }
    }

    public override void BaseCreature_onKill()
    {
        PlaySound("nv_sound3", true);
    }

    public override void BaseCreature_recieveDamage(DamageType damageType, int amount, Entity from)
    {
        PlaySound("nv_sound2", true);
    }

    public void Fire()
    {
        PlaySound("nv_sound0", true);

        // A flipped animation aims at 40 degrees, giving the direction (0.77, 0.64). Otherwise it
        // aims at 140 degrees, giving (-0.77, 0.64).
        float angle = (scriptedEntity.currentAnim.flipX ? 40f : 140f) * Mathf.Deg2Rad;
        Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

        ProjectileConfig projectileCfg = new ProjectileConfig
        {
            position = scriptedEntity.pos,
            muzzleForward = dir,
            fireSpeed = 40f,
            maxLifeTime = 3f,
            brightness = 0.78f,
            lightRadius = 3f
        };
        FireProjectile(projectileData, projectileCfg);
    }
}
