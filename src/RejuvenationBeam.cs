/*
 * Drives a continuous healing beam. On each shot it casts a ray from the muzzle toward the owner's
 * aim point. A damaged tile or placeable that the ray hits is repaired, and at most one living
 * creature, player or holopet near the beam's end is healed. OnDraw repeats the same raycast every
 * frame to place the visible laser and the tile health bar. OnUpdate starts and stops the looping
 * sound from the left trigger. OnEquip must run first: it creates the laser, the health bar and
 * the heal amount that the other methods read, and OnUnequip releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Factory("Tools", "RejuvenationBeam")]
public class RejuvenationBeam : ComponentBasedTool
{        
    Laser pulseLaser;
    double lastShotTime;
    /// <summary>
    /// Radius around the beam's end point that is searched for entities to heal.
    /// </summary>
    float endPointRange;
    SoundInstance loopSound;
    string singleLoop = string.Empty;
    /// <summary>
    /// Largest value in DamageByType, set in OnEquip; both the tile repair and the entity heal
    /// amounts are derived from it.
    /// </summary>
    int healingAmount;
    AnimationEffect healthBar;
    /// <summary>
    /// Beam length when the ray hits nothing; OnEquip overwrites this default with the data's
    /// projectile life.
    /// </summary>
    float projectileRange = 12f;

    public override void OnEquip()
    {
        base.OnEquip();
        // The projectile life value is used here as a distance in world units, not as a time.
        projectileRange = data.projectileLife;
        if (data.KnockBack != 0f)
            this.KnockBack = data.KnockBack;

        if (owner.EOSWorld != null)
            pulseLaser = owner.EOSWorld.laserManager.AddLaser( EGame.i.getDatabase().getTangible<LaserData>( data.laserFX ) );

        // A missing or zero custom value falls back to a radius of 1.
        endPointRange = data.GetCustomFloat("endPointRange");
        if (endPointRange == 0f) endPointRange = 1.0f;

        // The shot costs no ammo, and one round is kept loaded.
        ammoPerShot = 0;
        setLoadedAmmo(1);

        singleLoop = data.GetCustomString("singleLoopSound");

        // Keeps the highest per-type damage. The field starts at 0, so negative or zero entries
        // leave it at 0.
        for (int i = 0; i < DamageByType.Length; i++)
        {
            if (DamageByType[i] > healingAmount)
                healingAmount = DamageByType[i];
        }

        // The health bar starts hidden and is only shown while the beam is on a tile of a
        // repairable damage type; OnDraw moves it and sets its frame.
        healthBar = new AnimationEffect(owner.pos.x + 0.5f, owner.pos.y + -1f, "healthbar",
                                                64, 12, 0.11f, new int[] { 10, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, true);

        healthBar.visible = false;
        if (owner.EOSWorld != null)
            owner.EOSWorld.spriteEffects.addEffect(EffectDepth.Last, healthBar);
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);

        reloading = false; // Needs ammo before we can set this to false
        endShotLock = true; // Prevent input reading (for AI tools...) before end event

        if (isFiring)
        {
            toolRenderer.Fire();

            lastShotTime = gc.system.Time;
            Entity[] nearbyEntities = new Entity[5];

            Vector2 startLaserPos = muzzlePosition;
            Vector2 endPosition = owner.GetTargetPosition();

            Vector2 worldTranslation = endPosition - muzzlePosition;


            // Checks the strip from behind the muzzle to just past it. If that strip is blocked,
            // the beam starts from a point pulled back along the facing by the muzzle's x offset,
            // so it does not begin inside a wall.
            bool areaFreeToShootGun = IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward);
            if (!areaFreeToShootGun)
                startLaserPos = muzzlePosition - muzzleForward * toolRenderer.muzzle.x;

            Point hitPoint = new Point();
            float hitDistance = 0;
            if (owner.currentWorld.collisionMap.raycastTest(startLaserPos.x, startLaserPos.y, worldTranslation.x, worldTranslation.y,
                                                            true, new CollisionTest(owner.EOSWorld.IsLaserWeaponBlocked), out hitDistance, out hitPoint))
            {
                // Stops the beam at the hit distance along the aim direction, so healing happens
                // at the obstacle and not at the cursor.
                endPosition = startLaserPos + worldTranslation.normalized * hitDistance;

                TileDamageType tmpType = owner.EOSWorld.map.tileHealther.GetDamageType(hitPoint.x, hitPoint.y);
                if (tmpType == TileDamageType.Blast || tmpType == TileDamageType.Repairing)
                {
                    if (healthBar != null)
                        healthBar.visible = true;

                    // Repair per shot is healingAmount / 10 (integer division) clamped to 1..25.
                    // For example, 120 gives 12, 400 gives 25 and 5 gives 1.
                    owner.EOSWorld.DoRepairTile(hitPoint.x, hitPoint.y, Mathf.Clamp(healingAmount / 10, 1, 25), true);
                }
                else
                    if (healthBar != null)
                        healthBar.visible = false;



                Placeable placedPlaceable = owner.EOSWorld.placeableLayer.GetPlaceable(hitPoint.GetHash());
                if ( placedPlaceable != null )
                {
                    placedPlaceable.receiveRepair(GetDamageRange(healingAmount * 2, healingAmount), owner);
                }
            }
            else
            {
                // On a miss the beam is capped at projectileRange. A cursor 20 units away with a
                // range of 12 ends 12 units along the same direction.
                worldTranslation = Vector2.ClampMagnitude(worldTranslation, projectileRange);
                endPosition = worldTranslation + startLaserPos;

                // The float end point is truncated to a tile coordinate to look up a placeable
                // there.
                Point tp = new Point((int)endPosition.x, (int)endPosition.y);
                Placeable placedPlaceable = owner.EOSWorld.placeableLayer.GetPlaceable(tp.GetHash());
                if (placedPlaceable != null)
                {
                    placedPlaceable.receiveRepair(GetDamageRange(healingAmount * 2, healingAmount), owner);
                }
            }


            #region TargetedHeal

            if (owner != null)
            {
                // The buffer holds 5 entries, so at most five entities near the end point are
                // considered.
                owner.currentWorld.getEntitiesInRange(endPosition, endPointRange, null, ref nearbyEntities);
                for (int i = 0; i < nearbyEntities.Length; i++)
                {
                    // A null entry marks the end of the filled part of the buffer.
                    if (nearbyEntities[i] == null)
                        break;

                    if (nearbyEntities[i]._killed || nearbyEntities[i].health == 0)
                        continue;

                    // Only creatures, players and holopets can receive healing; other entity types
                    // are skipped.
                    if (nearbyEntities[i].entityTypeID != EntityType.Creature && nearbyEntities[i].entityTypeID != EntityType.Player && nearbyEntities[i].entityTypeID != EntityType.Holopet)
                        continue;

                    float hDist;
                    Point hPoint;

                    Vector2 betweenVect = (nearbyEntities[i].pos + nearbyEntities[i].size / 2.0f) - startLaserPos;
                    // Skips a candidate when terrain lies between the beam's start and the
                    // candidate's centre, so healing does not pass through walls.
                    if (owner.currentWorld.collisionMap.raycastCollision(startLaserPos.x, startLaserPos.y, betweenVect.x, betweenVect.y,
                                                                         out hDist, out hPoint, CollisionType.Both))
                        continue;


                    // Only a non-client sends the heal. A client still runs the search, but it has
                    // no effect there.
                    if ( !gc.net.IsClient )
                        ((EoSEntity)nearbyEntities[i]).sendReceiveHeal(GetDamageRange(healingAmount, healingAmount / 2, true), owner);
                    // Stops after the first entity that qualifies, so each shot heals at most one
                    // entity.
                    break;
                }
            }
            #endregion
        }
        else
        {
            // When not firing, the loop sound is stopped and released so that OnUpdate can start a
            // new one on the next press.
            if (loopSound != null)
            {
                loopSound.Stop();
                loopSound = null;
            }

            if (healthBar != null)
                healthBar.visible = false;
        }
    }

    public override void OnDraw()
    {
        base.OnDraw();

        if (pulseLaser == null)
            return;

        if (isFiring)
        {
            Vector2 startLaserPos = owner.GetMuzzlePosition();
            Vector2 endPosition = owner.GetTargetPosition();

            Vector2 worldTranslation = endPosition - startLaserPos;
            // When the muzzle area is blocked, the drawn beam collapses to zero length at its
            // start point.
            if (!IsWeaponAreaClear(startLaserPos - owner.GetMuzzleForward() * toolRenderer.muzzle.x, startLaserPos + owner.GetMuzzleForward()))
                endPosition = startLaserPos;
            else
            {
                Point hitPoint = new Point();
                float hitDistance = 0;
                if (owner.currentWorld.collisionMap.raycastTest(startLaserPos.x, startLaserPos.y, worldTranslation.x, worldTranslation.y,
                                                                             true, new CollisionTest(owner.EOSWorld.IsLaserWeaponBlocked), out hitDistance, out hitPoint))
                {
                    // The drawn end snaps to the integer coordinates of the hit tile, while Fire
                    // uses the exact hit distance.
                    endPosition.x = hitPoint.x;
                    endPosition.y = hitPoint.y;

                    if (healthBar != null && healthBar.visible)
                    {
                        healthBar.pos = endPosition;

                        int tileHealth = owner.EOSWorld.GetTileHealth(hitPoint.x, hitPoint.y);
                        // 100 is the fallback maximum when the hit cell has no foreground terrain.
                        int maxHealth = 100;
                        if (owner.EOSWorld.GetForeground(hitPoint.x, hitPoint.y) != TerrainType.Empty)
                            maxHealth = owner.EOSWorld.map.tileHealther.GetStartHealth(owner.EOSWorld.GetForeground(hitPoint.x, hitPoint.y));

                        // The frame is the health fraction times 10, rounded up. For example, 45
                        // of 100 gives 4.5, which rounds up to frame 5.
                        healthBar.setFrame(Mathf.CeilToInt((float)tileHealth / (float)maxHealth * 10.0f));
                    }
                }
                else
                {
                    worldTranslation = Vector2.ClampMagnitude(worldTranslation, projectileRange);
                    endPosition = worldTranslation + startLaserPos;
                }
            }

            pulseLaser.SetPosition(startLaserPos.x, startLaserPos.y, endPosition.x, endPosition.y);
            pulseLaser.SetVisible(true);
            pulseLaser.SetEndHit(true);
            // The laser light is created the first time it is needed and only toggled on later
            // frames.
            if (pulseLaser.CoreLaserLight != null)
                pulseLaser.ToggleLightOn(true);
            else
            {
                pulseLaser.ActivateLight((EdgeDynamicWorld)owner.currentWorld, 1f, 3f);
                pulseLaser.ToggleLightOn(true);
            }
        }
        else
        {
            pulseLaser.SetVisible(false);
            pulseLaser.ToggleLightOn(false);
        }
    }

    public override void OnUpdate()
    {
        if (owner.LeftTriggerDown)
        {
            Vector2 startLaserPos = owner.GetMuzzlePosition();

            // Starts the loop sound once per trigger hold; after that, each update only moves it
            // to the muzzle.
            if (loopSound == null && singleLoop != String.Empty)
                loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(singleLoop), startLaserPos);

            if (loopSound != null)
                loopSound.Position = startLaserPos;
        }
        else
        {
            if (loopSound != null)
            {
                loopSound.Stop();
                loopSound = null;
            }

            // Releasing the trigger hides the health bar on every update. This relies on OnEquip
            // having created it.
            healthBar.visible = false;
        }
        base.OnUpdate();
    }

    public override void OnReload()
    {
    }

    public override void OnUnequip()
    {
        // The light is deactivated before the laser is removed, so the world's light is released
        // along with it.
        if (pulseLaser != null)
        {
            pulseLaser.DeactivateLight((EdgeDynamicWorld)owner.currentWorld);
            Laser.Remove(pulseLaser);
        }
        if (loopSound != null)
        {
            loopSound.Stop();
            loopSound = null;
        }

        if (healthBar != null)
        {
            healthBar.done = true;
            healthBar = null;
        }
        base.OnUnequip();
    }
}
