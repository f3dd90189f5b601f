/*
 * Drives a stationary gun NPC on the server: each update it chooses an animation, and when the
 * fire timer runs out it keeps or replaces its target, faces it and fires a leading shot. A target
 * is kept only while it is alive and in clear line of sight; otherwise the nearby entity list is
 * scanned for the first non-docile creature of faction 2 that can be seen. Being activated by a
 * player restarts the talk timer, which swaps the idle animation for the duration of that timer.
 * Fire relies on currentTarget and muzzlePoint, both set in update just before it is called.
 */
using UnityEngine;
using System;

[Factory("NPCs", "Turk")]
public class Turk : NPCScript
{
    Timer fireTimer = new Timer(2);
    Timer talkTimer = new Timer(10);
    /// <summary>
    /// Started at each shot; while it runs the attack animation is forced, so its length sets how
    /// long the attack pose lasts.
    /// </summary>
    Timer animTimer = new Timer(0.527999997138977);

    float projectileSpeed = 20;
    Vector2 muzzlePoint = Vector2.zero;

    NPC npc;
    Creature currentTarget = null;
    bool lastFlip = false;
    String projectileGUID = "dyna.sci.mill.1#39ba1ca1aebf4849ae5aeaf3c19c53d4";

    public Turk()
        : base()
    {

    }

    public override void init()
    {

        base.init();
        this.npc = (NPC)this.scriptedEntity;
        this.npc.ignoreTerrain = false;
        this.npc.gravityFactor = 1.0f;
        this.npc.nearEntityRange = 30.0f;
        // Lowers the muzzle; its x is set per shot in update, depending on which way the NPC
        // faces.
        this.muzzlePoint.y = -0.8f;
    }

    public override void OnAnchored(Placeable placeable)
    {
        // Puts the NPC at the middle of its anchor, shifted by -1.5 on y.
        this.npc.pos = this.npc.GetAnchor().Middle + new Vector2(0.0f, -1.5f);
    }

    public override void collideTerrain(TraceResult trace)
    {
        NPC npc = (NPC)this.scriptedEntity;

        base.collideTerrain(trace);
    }

    public override void update()
    {
        // Targeting, firing and animation choice run only when not a client.
        if (gc.net.IsClient == true)
        {
            return;
        }

        // Animation priority is set by the order of assignments: the attack animation (if
        // animTimer is still running) overrides robotIdle (talk timer running), which overrides
        // the default.
        String animStateName = "antIdleState";

        if (this.talkTimer.expired() == false)
        {
            animStateName = "robotIdle";
        }

        if (fireTimer.expired() == true)
        {
            // Any of these conditions drops the target and starts a fresh search; a target is kept
            // between shots only while it is still valid and visible.
            if (this.currentTarget == null ||
                    this.currentTarget._killed == true ||
                    this.currentTarget.wasMurdered == true ||
                    this.currentTarget.health == 0 ||
                    this.GetLineOfSight(this.npc.pos, this.currentTarget.pos) == false)
            {
                this.currentTarget = null;

                for (int i = 0; i < this.npc.nearEntities.Length; i++)
                {
                    // The first null entry is treated as the end of the filled part of the array.
                    if (this.npc.nearEntities[i] == null)
                    {
                        break;
                    }

                    if (this.npc.nearEntities[i].entityTypeID != EntityType.Creature)
                    {
                        continue;
                    }
                    if (this.npc.nearEntities[i].factionID != 2)
                    {
                        continue;
                    }

                    if (this.GetLineOfSight(this.npc.pos, this.npc.nearEntities[i].pos) == false)
                    {
                        continue;
                    }
                    this.currentTarget = (Creature)this.npc.nearEntities[i];

                    // A docile creature is cleared and the scan continues, so the chosen target is
                    // the first visible, non-docile faction 2 creature.
                    if (((CreatureData)this.currentTarget.data).docile == true)
                    {
                        this.currentTarget = null;
                        continue;
                    }

                    break;
                }
            }

            if (this.currentTarget != null)
            {
                // A target to the right flips the sprite and uses muzzle x 0; a target to the left
                // keeps it unflipped and shifts the muzzle to -2.
                if (this.currentTarget.pos.x > this.npc.pos.x)
                {
                    this.lastFlip = true;
                    muzzlePoint.x = 0.0f;
                }
                else
                {
                    this.lastFlip = false;
                    muzzlePoint.x = -2.0f;
                }

                this.animTimer.reset();
                this.Fire();
            }

            // Reset whether or not a target was found, so the search runs once per fire timer
            // period, not every frame.
            fireTimer.reset();
        }

        if (this.animTimer.expired() == false)
        {
            animStateName = "robotAttack";
        }

        // Switches and rewinds only when the animation actually changes, so a running animation is
        // not restarted every frame.
        if (this.npc.currentAnim != this.npc.anims[animStateName])
        {
            this.npc.currentAnim = this.npc.anims[animStateName];
            this.npc.currentAnim.rewind();
        }

        this.npc.currentAnim.flipX = this.lastFlip;
    }


    public bool GetLineOfSight(Vector2 start, Vector2 end)
    {
        Vector2 aimVector = end - start;
        Point p;
        float hit;

        // Casts a ray from start along the full offset to end; any reported collision counts as
        // blocked.
        var didHit = this.npc.EOSWorld.collisionMap.raycastCollision(
            start.x, start.y,
            aimVector.x, aimVector.y,
            out hit,
            out p,
            CollisionType.None);

        return didHit == false;
    }

    void Fire()
    {
        // Aims ahead of the target. Example: center-to-center distance 10 at projectileSpeed 20
        // gives 0.5 flight time; a target moving at (4, 0) is aimed 2 units ahead of its center.
        var distance = Vector2.Distance(this.npc.pos + this.npc.size / 2.0f, this.currentTarget.pos + this.currentTarget.size / 2.0f);
        var maxFlightTime = distance / this.projectileSpeed;
        var aimCurrentTarget = this.currentTarget.pos + this.currentTarget.size / 2.0f + this.currentTarget.vel * maxFlightTime;

        Vector2 dir;
        // The shot starts from the NPC's center plus the muzzle offset chosen in update.
        Vector2 pos = this.npc.pos + this.npc.size / 2.0f + this.muzzlePoint;

        Vector2 diff = aimCurrentTarget - pos;

        dir = diff.normalized;


        ProjectileConfig proj = new ProjectileConfig()
        {
            position = pos,
            muzzleForward = dir * this.projectileSpeed,
            fireSpeed = 40.0f,
            maxLifeTime = 3.0f,
            brightness = 0.78f,
            lightRadius = 3.0f,
            damageRange = 2,
        };
        proj.maxLifeTime = 3.0f;

        // The projectile data is fetched again on every shot, and its collision fields are set
        // before firing.
        ProjectileData projData = EGame.i.getDatabase().getTangible<ProjectileData>(this.projectileGUID);
        projData.checkAgianst = CollisionType.Both;
        projData.mask = CollisionType.Both;



        this.npc.FireProjectile(projData, proj);
    }

    public void SetMuzzle(Vector2 m)
    {
        this.muzzlePoint = m;
    }

    public override void OnActivated(PlayerEntity player)
    {
        if (gc.net.IsClient == true)
        {
            return;
        }

        // Only restarts the talk timer, which makes update show robotIdle until the timer runs
        // out.
        this.talkTimer.reset();
    }
}
