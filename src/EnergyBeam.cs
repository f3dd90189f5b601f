/*
 * Implements a continuous beam weapon with unlimited ammo. Fire handles hits each shot: it damages
 * entities blocking the muzzle directly, or raycasts the tile map up to the weapon range, damages
 * the tile, the entities along the clipped beam and any non-player placeable at the hit point.
 * OnDraw renders the laser separately, growing it over a short timer after each press and hiding
 * it once shots stop. A looping sound starts with firing and is stopped on release, when not
 * firing, and on unequip.
 */
using UnityEngine;
using System.Collections.Generic;

[Factory("Tools","EnergyBeam")]
public class EnergyBeam : ComponentBasedTool
{
    /// <summary>
    /// Replaced in OnEquip by the tool data's projectileLife.
    /// </summary>
    private float projectileRange = 12f;
    Laser pulseLaser;
    /// <summary>
    /// Game time of the last shot; OnDraw keeps the beam visible for two fire intervals after it.
    /// </summary>
    double lastShotTime;
    SoundInstance loopSound;

    /// <summary>
    /// Drives the grow-in animation of the beam; paused on mouse release and restarted on the next
    /// shot.
    /// </summary>
    Timer beamLengthen = new Timer(0);
    string singleLoop = string.Empty;

    public EnergyBeam()
        : base()
    {
    }

    public override void OnEquip()
    {       
        base.OnEquip();

        // The beam reaches as far as a projectile with this lifetime, in world units.
        projectileRange = data.projectileLife;

        if (data.KnockBack != 0)
            KnockBack = data.KnockBack;

        pulseLaser = owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(data.laserFX));

        //INFINITE AMMO
        ammoPerShot = 0;
        setLoadedAmmo(1);

        // Grow time is 80% of the fire rate, capped at 0.25 s: a fire rate of 0.1 gives 0.08 s,
        // while 0.5 gives 0.4, which is clamped to 0.25.
        beamLengthen.set(Mathf.Clamp(stats.fireRate * 0.8f, 0, 0.25f));

        singleLoop = data.GetCustomString("singleLoop");
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);

        if (isFiring)
        {
            // A paused timer means the trigger was released, so a new press restarts the grow-in.
            if (beamLengthen.isPaused())
                beamLengthen.reset();

            toolRenderer.Fire();
            lastShotTime = gc.system.Time;

            // The loop sound is started only once per burst and only when the data names one.
            if (loopSound == null && singleLoop != string.Empty)
                loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(singleLoop), muzzlePosition);
        
            if (owner != null)
            {
                //DO THE RAYCAST HERE!!!
                Entity[] entities = new Entity[5];
                Vector2 direction = Vector2.zero;
                Vector2 range = Vector2.zero;
                Point tpoint = new Point();

                //weapon range
                direction = muzzleForward;
                range = direction * (projectileRange);
                float distance = projectileRange;
                    
                // When something blocks the space between the weapon body and the muzzle, those
                // entities take the hit directly and no raycast is made.
                if(!IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward, ref entities))
                {
                    for (int e = 0; e < entities.Length; e++)
                    {
                        if (entities[e] == null)
                            break;

                        for (int i = 0; i < DamageByType.Length; i++)
                        {
                            if (DamageByType[i] == 0)
                                continue;

                            // Each nonzero entry of DamageByType is applied as its own DamageType,
                            // with the amount varied by GetDamageRange using the weapon's
                            // damageRange.
                            DamageEntity(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, entities[e], (DamageType)(byte)i, GetDamageRange(DamageByType[i], (int)stats.damageRange));
                        }
                    }
                }
                else
                {
                    // A tile hit shortens distance to the hit; the beam direction is scaled by it
                    // so entities behind the wall are not hit.
                    if (owner.currentWorld.collisionMap.raycastTest(muzzlePosition.x, muzzlePosition.y, range.x, range.y, true, new CollisionTest(owner.EOSWorld.IsLaserWeaponBlocked), out distance, out tpoint))
                        HitTile(muzzlePosition, tpoint);

                    direction *= distance;
              
                    owner.currentWorld.raycastEntities(muzzlePosition.x, muzzlePosition.y, direction.x, direction.y, null, ref entities);

                    for (int i = 0; i < entities.Length; i++)
                    {
                        if (entities[i] == null)
                            break;

                        for (int j = 0; j < DamageByType.Length; j++)
                        {
                            if (DamageByType[j] == 0)
                                continue;

                            DamageEntity(muzzlePosition, entities[i], (DamageType)(byte)j, GetDamageRange(DamageByType[j], (int)stats.damageRange));
                        }
                    }

                    // The placeable at the tile hit point is damaged only when it is not on the
                    // player faction.
                    Placeable placeable = owner.EOSWorld.placeableLayer.GetPlaceable(tpoint.GetHash());
                
                    //HACK: TO AVOID FLYING OBJECTS DAMAGING OTHER FLYING OBJECTS BETTER IMPLEMENT IT THIS WAY
                    if (placeable != null && placeable.GetFactionID() != Faction.Player)
                    {
                        for (int i = 0; i < DamageByType.Length; i++)
                        {
                            if (DamageByType[i] == 0)
                                continue;

                            placeable.receiveDamage((DamageType)(byte)i, DamageByType[i], owner);
                        }
                    }
                }
            }
        }
        else
        {
            // Releasing fire stops the loop sound so it does not keep playing.
            if (loopSound != null)
            {
                loopSound.Stop();
                loopSound = null;
            }
        }
    }

    public override void OnMouseUp()
    {
        base.OnMouseUp();

        // Pausing marks the release so the next Fire restarts the grow-in.
        beamLengthen.pause();

        if (loopSound != null)
        {
            loopSound.Stop();
            loopSound = null;
        }
    }

    public override void OnDraw()
    {
        base.OnDraw();
        if (pulseLaser == null)
            return;

        // The beam stays drawn for twice the fire rate after the last shot, for example 0.2 s at a
        // fire rate of 0.1.
        if (gc.system.Time - lastShotTime < stats.fireRate*2)
        {
            // A blocked muzzle hides the beam entirely, matching the direct-hit branch in Fire.
            if (!IsWeaponAreaClear(owner.GetWeaponPivot() + owner.GetMuzzleForward(), owner.GetMuzzlePosition() + owner.GetMuzzleForward()))
            {
                pulseLaser.SetVisible(false);
                return;
            }

            Vector2 direction = Vector2.zero;
            Vector2 range = Vector2.zero;

            Vector2 muzzlePosition = GetMuzzlePosition();
            Point closestPoint = new Point();

            if (loopSound != null)
                loopSound.Position = muzzlePosition;

            //weapon range
            direction = GetMuzzleForward();

            //don't fire the full range if it is still lengthening
            if (beamLengthen.expired())
                range = direction * (projectileRange);
            else
                range = direction * (projectileRange) * beamLengthen.ratio() ;

            float dist = projectileRange;

            // The drawn beam is clipped at the first blocking tile, using the same blocking test
            // as Fire.
            if (owner.currentWorld.collisionMap.raycastTest(muzzlePosition.x, muzzlePosition.y, range.x, range.y, true, new CollisionTest(owner.EOSWorld.IsLaserWeaponBlocked), out dist, out closestPoint))
                range = direction * dist;
        
            pulseLaser.SetPosition(muzzlePosition.x, muzzlePosition.y, muzzlePosition.x + range.x, muzzlePosition.y + range.y);
            pulseLaser.SetVisible(true);

            if (pulseLaser.CoreLaserLight != null)
                pulseLaser.ToggleLightOn(true);
            else
            {
                // The light is created the first time the beam is drawn and only toggled after
                // that.
                pulseLaser.ActivateLight((EdgeDynamicWorld)owner.currentWorld, 1, 3);
                pulseLaser.ToggleLightOn(true);
            }
        }
        else
        {
            pulseLaser.SetVisible(false);
            pulseLaser.ToggleLightOn(false);
        }
    }

    public override void OnUnequip()
    {
        if (pulseLaser != null)
        {
            // The light is released from the world before the laser is removed, and the sound is
            // stopped before base cleanup.
            pulseLaser.DeactivateLight((EdgeDynamicWorld)owner.currentWorld);
            Laser.Remove(pulseLaser);
    
        }

        if (loopSound != null)
        {
            loopSound.Stop();
            loopSound = null;
        }

        base.OnUnequip();
    }
}
