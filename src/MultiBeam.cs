/*
 * Fires several instant beams per shot instead of projectiles. OnEquip reads the beam count, range
 * and spacing from the tool data and creates one laser and one lastRays slot per beam. Fire traces
 * each beam, damages the entities and placeables it reaches, and records the beam's end offset and
 * hit flag in lastRays. For 0.12 seconds after lastShotTime, OnDraw uses those records to place
 * and light the lasers; after that it hides them. OnUnequip removes the lasers, and OnReload
 * charges energy before a reload is allowed.
 */
using Lidgren.Network;
using UnityEngine;

[Factory("Tools", "MultiBeam")]
public class MultiBeam : ComponentBasedTool
{
    Laser[] shotgunLasers; //one beam per projectile, spearing from shotgun`s heat sinks
    /// <summary>
    /// Fire stores muzzleForward scaled by the traced length here, so x and y are an offset from
    /// the beam's own start point, which OnDraw adds back. The z value is set to 1 only when at
    /// least one entity lay on the beam.
    /// </summary>
    Vector3[] lastRays; //x, y - direction of a beam; z - if it was hit
    /// <summary>
    /// Fire stamps this from gc.system.Time on each shot, and OnDraw measures the visibility window
    /// from it.
    /// </summary>
    double lastShotTime;

    /// <summary>
    /// These defaults only hold until OnEquip overwrites them from the tool data.
    /// </summary>
    float projectileRange = 12;
    float projectileOffset = 0.5f;
    int numProjectiles = 5;

    public override void OnEquip()
    {
        base.OnEquip();
        projectileRange = data.projectileLife;
        projectileOffset = data.coneAngle;
        numProjectiles = data.shotsPerFire;
        // An even count is raised by one so the spread has a beam on the centre line. With 4 beams
        // the offsets would be 1.5, 0.5, -0.5 and -1.5 spacings, and none would be at 0. With 5
        // beams they are 2, 1, 0, -1 and -2.
        if(numProjectiles % 2 == 0)
        {
            numProjectiles = data.shotsPerFire + 1;
        }
        // A KnockBack of zero in the data falls back to 2.5.
        if (data.KnockBack != 0)
            KnockBack = data.KnockBack;
        else
            KnockBack = 2.5f; // These need ot be here.
        // Both arrays are sized after the odd adjustment, so Fire and OnDraw can index them with
        // the same ray number.
        shotgunLasers = new Laser[numProjectiles];
        lastRays = new Vector3[numProjectiles];
        for (int i = 0; i < shotgunLasers.Length; i++)
        {
            // Each beam gets its own laser, built from the LaserData named by data.laserFX.
            shotgunLasers[i] = owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(data.laserFX));
        }
    }
    override protected void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);
        if(isFiring){
            // This restarts the 0.12 second draw window in OnDraw.
            lastShotTime = gc.system.Time;
            toolRenderer.Fire();
            PlayStartSound();
            if (owner != null) //can this even be null in godmode/ghostmode? maybe, I don`t know.
            {
                /*raytrace entities and damage each one of them*/
                Entity[] entities = new Entity[20];
                Vector2 endposition = Vector2.zero;
                Vector2 startposition = Vector2.zero;
                Point hitpoint;
                hitpoint = new Point();

                float traceLengthReturn = 0;

                for (int ray = 0; ray < numProjectiles; ray++) {
                    // Both branches start from this pair of points. The start is pulled back from
                    // the muzzle by toolRenderer.muzzle.x along the forward direction, and the end
                    // is one step ahead of the muzzle. IsWeaponAreaClear tests the span between
                    // them.
                    startposition = muzzlePosition - muzzleForward * toolRenderer.muzzle.x;
                    endposition = muzzlePosition + muzzleForward;

                    // The record is cleared first. In the blocked branch it stays zero, so OnDraw
                    // draws that beam with zero length.
                    lastRays[ray] = new Vector3(0, 0, 0);
                    // In the blocked branch, only the short span around the muzzle is traced.
                    // Entities on it are damaged, then a placeable at the collision point is
                    // damaged.
                    if (!IsWeaponAreaClear(startposition, endposition)) {
                        // The raycasts take a start point plus an offset, as in the clear branch,
                        // so the end point is turned into a delta from the start here.
                        endposition -= startposition;
                        if (owner.currentWorld.raycastEntities(startposition.x, startposition.y, endposition.x, endposition.y, null, ref entities) > 0) {
                            //if raycast hit something, damage it
                            for (int j = 0; j < entities.Length; j++) {
                                if (entities[j] == null)
                                    break;
                                for (int i = 0; i < DamageByType.Length; i++) {
                                    if (DamageByType[i] == 0)
                                        continue;
                                    DamageEntity(startposition, entities[j], (DamageType)((byte)i), GetDamageRange(DamageByType[i], (int)this.stats.damageRange, false), DamageInfo.None, true);
                                }
                            }

                            // A placeable is looked up only when raycastTest reports a collision.
                            // IsLaserWeaponBlocked decides which tiles stop the trace.
                            Placeable thePlaceable = owner.currentWorld.collisionMap.raycastTest(startposition.x, startposition.y, endposition.x, endposition.y, true, new CollisionTest(owner.EOSWorld.IsLaserWeaponBlocked), out traceLengthReturn, out hitpoint) ? owner.EOSWorld.GetPlaceable(hitpoint.x, hitpoint.y) : null;
                            // Placeables with faction ID 1 take no damage. The same rule applies
                            // in the clear branch.
                            if (thePlaceable != null && thePlaceable.GetFactionID() != 1) {
                                for (int i = 0; i < DamageByType.Length; i++) {
                                    if (DamageByType[i] == 0)
                                        continue;
                                    thePlaceable.receiveDamage((DamageType)((byte)i), DamageByType[i], owner, true);
                                }
                            }
                        }
                    }
                    else {
                        // This is the full-range delta before it is shortened by the tile trace.
                        endposition = muzzleForward * projectileRange;
                        // With 5 beams and a spacing of 0.5, ray 0 gets (2 - 0) * 0.5 = 1.0, ray 2
                        // gets 0, and ray 4 gets -1.0. OnDraw uses the same formula so each drawn
                        // beam starts where it was traced.
                        float yOffset = ((numProjectiles - 1f) / 2f - ray) * projectileOffset;
                        // Each beam starts from the owner's muzzle, shifted sideways by yOffset.
                        Vector2 dest = owner.GetExtraMuzzlePosition(new Vector2(0, yOffset));
                        // When a tile blocks the beam, HitTile is applied at the hit point.
                        // traceLengthReturn then supplies the length used to shorten the beam.
                        if (owner.currentWorld.collisionMap.raycastTest(dest.x, dest.y, endposition.x, endposition.y, true, new CollisionTest(owner.EOSWorld.IsLaserWeaponBlocked), out traceLengthReturn, out hitpoint)) {
                            HitTile(muzzlePosition, hitpoint);
                        }
                        // cut endposition down.

                        endposition = muzzleForward * traceLengthReturn;

                        // The shortened offset is saved for OnDraw, with z cleared until an entity
                        // is found.
                        lastRays[ray] = new Vector3(endposition.x, endposition.y, 0);

                        // Entities are searched only along the shortened beam, so nothing behind
                        // the blocking tile is hit. The returned count is not used, and the loop
                        // relies on the null terminator instead.
                        owner.currentWorld.raycastEntities(dest.x, dest.y, endposition.x, endposition.y, null, ref entities);
                        for (int i = 0; i < entities.Length; i++) {
                            if (entities[i] == null)
                                break;
                            // This flag makes OnDraw call SetEndHit(true) for this beam.
                            lastRays[ray].z = 1;
                            //damage each one of them.
                            for (int j = 0; j < DamageByType.Length; j++) {
                                if (DamageByType[j] == 0)
                                    continue;
                                // Damage is applied from muzzlePosition, not from the offset start
                                // point dest.
                                DamageEntity(muzzlePosition, entities[i], (DamageType)((byte)j), GetDamageRange(DamageByType[j], (int)this.stats.damageRange, false), DamageInfo.None, true);
                            }
                        }

                        startposition = muzzleForward * traceLengthReturn;

                        // The placeable is looked up at the trace's hit point, and the same
                        // faction rule as the blocked branch applies.
                        Placeable thePlaceable = owner.EOSWorld.GetPlaceable(hitpoint.x, hitpoint.y);
                        if (thePlaceable != null && thePlaceable.GetFactionID() != 1) {
                            //DEAL WITH PLACEABLE DAMAGEABLE
                            for (int j = 0; j < DamageByType.Length; j++) {
                                if (DamageByType[j] == 0)
                                    continue;
                                thePlaceable.receiveDamage((DamageType)((byte)j), DamageByType[j], owner, true);
                            }
                        }
                    }

                }
            }
        }
        else
        {
            // When not firing, the tool reloads if the owner has at least ammoPerShot ammo, and
            // otherwise plays the out-of-ammo effect. The reload path casts owner to PlayerEntity,
            // so it needs a player owner.
            if (getOwnerAmmoCount() >= ammoPerShot)
            {
                isFiring = false;
                ((PlayerEntity)owner).Reload();
            }
            else
            {
                doOutOfAmmoEffect();
            }
        }
    }

    public override void OnDraw()
    {
        base.OnDraw();
        Vector2 dest = Vector2.zero;
        // Before OnEquip has created the lasers, there is nothing to draw.
        if (shotgunLasers == null || shotgunLasers[0] == null)
            return;
        if (gc.system.Time - lastShotTime < 0.12) //lasers persist on screen for 0.12 second after every shot
        {
            for (int i = 0; i < shotgunLasers.Length; i++)
            {
                if (shotgunLasers[i] == null)
                    continue;
                // This repeats the offset formula from Fire, so the laser's start matches the
                // traced start.
                float yOffset = ((numProjectiles - 1f) / 2f - i) * projectileOffset;
                dest = owner.GetExtraMuzzlePosition(new Vector2(0, yOffset));
                // The beam end is the start plus the x and y offset stored by Fire.
                shotgunLasers[i].SetPosition(dest.x, dest.y, dest.x + lastRays[i].x, dest.y + lastRays[i].y);
                shotgunLasers[i].SetEndHit(lastRays[i].z == 1);
                shotgunLasers[i].SetVisible(true);
                // Light on laser
                if (shotgunLasers[i].CoreLaserLight != null)
                {
                    shotgunLasers[i].ToggleLightOn(true);
                }
                else
                {
                    shotgunLasers[i].ActivateLight((EdgeDynamicWorld)owner.currentWorld, 1f, 3f);
                    shotgunLasers[i].ToggleLightOn(true);
                }
            }
        }
        else
        {
            // Once the window has passed, every created laser is hidden and its light switched off
            // on each draw.
            for (int i = 0; i < shotgunLasers.Length; i++)
            {
                if (shotgunLasers[i] != null)
                {
                    shotgunLasers[i].SetVisible(false);
                    shotgunLasers[i].ToggleLightOn(false);
                }
            }
        }
    }
    public override void OnUnequip()
    {
        // Lights are deactivated and lasers removed before base.OnUnequip runs, while
        // owner.currentWorld is still used for the deactivation.
        if (shotgunLasers != null)
        {
            for (int i = 0; i < shotgunLasers.Length; i++)
            {
                if (shotgunLasers[i] != null)
                {
                    shotgunLasers[i].DeactivateLight((EdgeDynamicWorld)owner.currentWorld);
                    Laser.Remove(shotgunLasers[i]);
                }
            }
        }
        base.OnUnequip();
    }

    public override void OnReload()
    {
        // The energy cost comes from the custom int CUSTOM_MAX_ENERGY_COST. With a cost of 30 and
        // 20 energy, only the reload-fx animation plays and the method returns without reloading.
        // With 40 energy, 30 is drained and the base reload runs.
        int i = this.data.GetCustomInt("CUSTOM_MAX_ENERGY_COST");
        if (this.owner.energy < i)
        {
            AnimationEffect effect = new AnimationEffect(0.1f, -1.5f, "reload-fx", 32, 32, 0.2f, new int[]{
                0, 
                1, 
                2, 
                3
            }, false);
            effect.transformFlip = false;
            this.owner.effects.addEffect(EffectDepth.NoLight, effect);
            return;
        }
        this.owner.drainEnergy(i, this.owner);
        base.OnReload();
    }
}
