/*
 * NPC turret that runs only on the host. Each time its fire timer expires, it looks through nearby
 * entities for a visible, non-docile faction-2 creature and fires a projectile that leads it. A
 * target is kept between shots until it dies, reaches zero health or leaves line of sight. update
 * also chooses the animation: Talk for a while after activation, Fire briefly after each shot with
 * Fire taking priority, and it flips the sprite toward the last target.
 */
using UnityEngine;

[Factory("NPCs", "Buster")]
public class Buster : NPCScript
{
    NPC npc;
    Creature currentTarget;
    bool lastFlip;
    Timer fireTimer = new Timer(1.5f);
    Timer talkTimer = new Timer(10);
    /// <summary>
    /// 0.22 × 1.8 = 0.396, how long the Fire animation is held after a shot.
    /// </summary>
    Timer animTimer = new Timer(0.22f * 1.8f);
    float projectileSpeed = 20f;

    Vector2 muzzlePoint = Vector2.zero;

    string projectileGUID = "BusterShot";

    public override void init()
    {

        base.init();

        npc = (NPC)scriptedEntity;

        npc.ignoreTerrain = false;
        npc.gravityFactor = 1;
        npc.nearEntityRange = 30;

        // The muzzle sits 2 below the body centre; its x is set for each shot by facing.
        muzzlePoint.y = -2;
    }

    public override void OnAnchored(Placeable placeable)
    {
        npc.pos = npc.GetAnchor().Middle + new Vector2(0, -1.5f);
    }

    public override void collideTerrain(TraceResult trace)
    {
        NPC npc = (NPC)scriptedEntity;
        base.collideTerrain(trace);
    }

    public override void update()
    {
        if (gc.net.IsClient)
            return;

        string curAnim = "Default";

        if (!talkTimer.expired())
        {
            curAnim = "Talk";
        }

        if (fireTimer.expired())
        {
            // A stale or hidden target is dropped and a new one is searched; otherwise the current
            // target is kept.
            if (currentTarget == null || currentTarget._killed || currentTarget.wasMurdered || currentTarget.health == 0 || !GetLineOfSight(npc.pos, currentTarget.pos))
            {
                currentTarget = null;

                // nearEntities is read up to its first null. The first visible faction-2 creature
                // that is not docile wins; a docile one resets currentTarget and the scan
                // continues.
                for (int i = 0; i < npc.nearEntities.Length; i++)
                {
                    if (npc.nearEntities[i] == null)
                        break;

                    if (npc.nearEntities[i].entityTypeID != (int)EntityType.Creature || npc.nearEntities[i].factionID != 2)
                        continue;

                    if (!GetLineOfSight(npc.pos, npc.nearEntities[i].pos))
                        continue;

                    currentTarget = (Creature)npc.nearEntities[i];

                    if (((CreatureData)currentTarget.data).docile)
                    {
                        currentTarget = null;
                    }
                    else
                        break;
                }

            }

            if (currentTarget != null)
            {
                // A target to the right flips the sprite and uses muzzle x 0; a target to the left
                // uses -2.
                if (currentTarget.pos.x > npc.pos.x)
                {
                    lastFlip = true;
                    muzzlePoint.x = 0f;
                }
                else
                {
                    lastFlip = false;
                    muzzlePoint.x = -2f;
                }

                animTimer.reset();

                Fire();
            }




            // Restarted whether or not a shot was fired, so the scan runs once per period.
            fireTimer.reset();
        }

        if (!animTimer.expired())
        {
            curAnim = "Fire";
        }

        // The animation is only swapped and rewound when it changes, so a playing animation is not
        // restarted each frame.
        if (npc.currentAnim != npc.anims[curAnim])
        {
            npc.currentAnim = npc.anims[curAnim];
            npc.currentAnim.rewind();
        }

        npc.currentAnim.flipX = lastFlip;


    }

    public bool GetLineOfSight(Vector2 start, Vector2 end)
    {
        Vector2 diff = end - start;

        float length = 0f;
        Point hitPoint;
        // Any collision on the segment from start along diff blocks sight.
        if (npc.EOSWorld.collisionMap.raycastCollision(start.x, start.y, diff.x, diff.y, out length, out hitPoint))
        {
            return false;
        }

        return true;
    }

    void Fire()
    {

        // Get target ahead position
        float distance = Vector2.Distance(npc.pos + npc.size / 2, currentTarget.pos + currentTarget.size / 2);
        // Lead time is distance / 20. For example, 10 units gives 0.5, so the aim point is the
        // target centre plus half its velocity.
        float time = distance / projectileSpeed;
        Vector2 vectorPreJ = currentTarget.pos + currentTarget.size / 2 + currentTarget.vel * time;
        Vector2 firePos = npc.pos + npc.size / 2 + muzzlePoint;
        Vector2 fireForward = (vectorPreJ - firePos).normalized;

        ProjectileConfig projectileConfig = new ProjectileConfig();
        projectileConfig.position = firePos;
        // The scaled direction goes into muzzleForward, while fireSpeed is set separately to 40.
        projectileConfig.muzzleForward = fireForward * projectileSpeed;
        projectileConfig.fireSpeed = 40;

        projectileConfig.maxLifeTime = 3;

        projectileConfig.brightness = 0.78f;
        projectileConfig.lightRadius = 3f;

        projectileConfig.damageRange = 2;

        projectileConfig.maxLifeTime = 3;

        ProjectileData projectileData = EGame.i.getDatabase().getTangible<ProjectileData>(projectileGUID);

        // Collision masks are set to Both on the fetched projectile data just before firing.
        projectileData.checkAgianst = CollisionType.Both;
        projectileData.mask = CollisionType.Both;
        npc.FireProjectile(projectileData, projectileConfig);
    }

    public void SetMuzzle(Vector2 m)
    {
        muzzlePoint = m;
    }


    public override void OnActivated(PlayerEntity player)
    {
        if (gc.net.IsClient)
            return;

        // Activation restarts the talk timer, so update shows Talk until it expires.
        talkTimer.reset();
    }


}
