/*
 * Drives an automatic tower on a hardpoint: it finds the nearest creature, keeps it while it lives
 * and stays close, and fires at it on a timer. OnUpdate runs the search on aggroTimer only when no
 * target is held, then drops dead or distant targets, then shoots once shootTimer has expired and
 * the target is in range. OnCreated must run before any shot, because it builds the projectile
 * config that FireProjectile reuses. OnMessage fires in a direction read from a network message.
 */
using Lidgren.Network;
using UnityEngine;

public class ProjectileTower : TowerScript
{
    const float FireRate = 1.75f;
    const float TargetingTime = 1.75f;
    const int Damage = 160;
    const float TargetingRange = 10f;
    const float aggroTick = 2f;

    Creature attackTarget;
    ProjectileData projdata;
    nProjectileConfiguration projectileConfig;

    Timer shootTimer = new Timer(FireRate);
    Timer aggroTimer = new Timer(aggroTick);

    /// <summary>
    /// This is a reusable buffer filled by getEntitiesInRange. The scan below treats the first null
    /// as the end of the results.
    /// </summary>
    Entity[] nearCreatures = new Entity[64];

    public ProjectileTower()
    {
    }

    public override void OnCreated(TowerHardpoint hardpoint)
    {
        projdata = EGame.i.getDatabase().getTangible<ProjectileData>("TowerProjectile");
        projdata.impactSound = "TowerProjectileImpact";

        projectileConfig = new nProjectileConfiguration();
        projectileConfig.spriteSheet = projdata.sprite;
        projectileConfig.animFrames = projdata.animFrames;
        projectileConfig.damageType = DamageType.Explosive;
        projectileConfig.size = projdata.colliderSize;
        projectileConfig.knockBackStrength = TargetingRange;
        projectileConfig.impactSprite = projdata.impactFX;
        projectileConfig.impactFrameCount = projdata.impactFrames;
        projectileConfig.impactFps = 0.05f;
        projectileConfig.impactSound = projdata.impactSound;
        projectileConfig.impactSpritePixelSize = projdata.baseImpactSize;

        // An upgrade value of 0 picks the base sheet and any other value picks the upgraded one.
        // OnUpgraded always switches to the upgraded sheet.
        if (hardpoint.UpgradeValue == 0)
        {
            sprite = new Animation(new AnimationSheet("TowerBase", 64, 64, "TowerSheet"), 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, false);
        }
        else
        {
            sprite = new Animation(new AnimationSheet("TowerUpgraded", 64, 64, "TowerSheet"), 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, false);
        }
    }

    public override void OnUpgraded(TowerHardpoint hardpoint, int newUpgradeValue)
    {
        sprite = new Animation(new AnimationSheet("TowerUpgraded", 64, 64, "TowerSheet"), 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, false);
    }

    public override void OnMessage(TowerHardpoint hardpoint, NetIncomingMessage msg)
    {
        // C# evaluates arguments left to right, so the first float read becomes x and the second
        // becomes y.
        FireProjectile(hardpoint, new Vector2(msg.ReadFloat(), msg.ReadFloat()));
    }

    public override void OnUpdate(TowerHardpoint hardpoint)
    {
        //look for the closest creature when we have nothing to shoot at
        if (aggroTimer.expired() && attackTarget == null)
        {
            hardpoint.placeable.world.getEntitiesInRange(hardpoint.placeable.GetPosition(), 20f, null, ref nearCreatures);

            // The scan starts from int.MaxValue so any creature beats it. It compares squared
            // distances, so no square root is taken.
            float closest = int.MaxValue;
            for (int i = 0; i < nearCreatures.Length; i++)
            {
                if (nearCreatures[i] == null)
                    break;

                if (nearCreatures[i].entityTypeID != EntityType.Creature)
                    continue;

                float distance = (nearCreatures[i].pos - hardpoint.placeable.GetPosition()).sqrMagnitude;
                if (distance < closest)
                {
                    closest = distance;
                    attackTarget = nearCreatures[i] as Creature;
                }
            }

            shootTimer.reset();
            aggroTimer.reset();
        }

        if (attackTarget != null && attackTarget._killed)
        {
            attackTarget = null;
        }

        //drop targets that wandered too far away
        if (attackTarget != null)
        {
            float distance = (attackTarget.pos - hardpoint.placeable.GetPosition()).sqrMagnitude;
            // 200 squared is about 14.1 units. A target found by the 20-unit search is dropped at
            // once if it is farther than that.
            if (distance > 200f)
            {
                attackTarget = null;
            }
        }

        if (attackTarget != null && shootTimer.expired())
        {
            // The firing check uses 100 squared, which is 10 units. A target between 10 and about
            // 14.1 units is kept but not shot at until it comes closer.
            if ((attackTarget.pos - hardpoint.placeable.GetPosition()).sqrMagnitude < 100f)
            {
                // The direction is normalized and scaled to length 100 before it is passed on.
                FireProjectile(hardpoint, (attackTarget.GetPosition() - hardpoint.placeable.GetPosition()).normalized * 100f);
                shootTimer.reset();
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("TowerFire"), hardpoint.placeable.Middle);
            }
        }
    }

    void FireProjectile(TowerHardpoint hardpoint, Vector2 fireDirection)
    {
        Vector2 position = hardpoint.placeable.GetPosition();
        // Damage scales linearly with the upgrade value: 160 at value 0 and 320 at value 1.
        projectileConfig.healthDamageAmount = Damage * (1 + hardpoint.UpgradeValue);

        nProjectile projectile = nProjectile.CreateProjectile(position, fireDirection, 0.5f, null, projectileConfig, hardpoint.placeable.world);
        projectile.factionID = 1;
        projectile.size = Vector2.one;
    }
}
