/*
 * A repair tool that works entirely in OnDraw. While the left trigger is held, it clamps the aim
 * to a maximum reach and picks a target with HasValidTarget. It then repairs that target each time
 * a timer runs out and shows a health bar for damaged tiles. HasValidTarget stores its choice in
 * shared fields (targetTile, targetPlaceable, targetDeployable) that HealthBarOnTile and
 * RepairTarget read later in the same frame. The previous frame's trigger state is tracked to play
 * a start or stop sound only when the trigger changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Factory("Tools", "RepairGun")]
public class RepairGun : Tool
{
    Timer repairTimer = new Timer(0f);
    Laser healLaser;

    /// <summary>
    /// Reusable buffer for entities under the aim point; up to 8 are examined.
    /// </summary>
    Entity[] overEntities = new Entity[8];
    Deployable targetDeployable;
    Placeable targetPlaceable;
    /// <summary>
    /// A value of 0,0 means no tile target; HasValidTarget resets it to this on each call.
    /// </summary>
    Point targetTile;

    RepairData repairData;

    AnimationEffect healthBar;
    AnimationEffect repairEffect;

    SpriteEffectManager effects;
    SoundInstance loopSound;

    /// <summary>
    /// The trigger state from the previous OnDraw, used to detect a press or a release.
    /// </summary>
    bool wasLeftTriggerDown;

    public override void OnEquip()
    {
        repairData = (RepairData)data;
        // The repair interval comes from the data, so OnEquip expects the tool data to be a
        // RepairData.
        repairTimer.set(repairData.repairRate);

        toolRenderer.offset = new Vector2(-0.2f, -0.8f);
        toolRenderer.muzzle = new Vector2(1.3f, 0.1f);
        toolRenderer.pivot = new Vector2(-0.1f, -0.4f);
        toolRenderer.setToolPart(ToolPart.Frame, "product/art/enties/tools/tools_" + data.sprite);

        effects = new SpriteEffectManager();
        repairEffect = new AnimationEffect(0f, 0f, "hit-repair", 32, 32, 0.11f, new int[] { 0, 1, 2, 3 }, true);
        repairEffect.visible = false;
        effects.addEffect(EffectDepth.Last, repairEffect);

        healthBar = new AnimationEffect(owner.pos.x + 0.5f, owner.pos.y + -1f, "healthbar", 
														64, 12, 0.11f, new int[] { 10, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, true );

        healthBar.visible = false;
        if (owner.EOSWorld != null)
            owner.EOSWorld.spriteEffects.addEffect(EffectDepth.Last, healthBar);

        if (owner.EOSWorld != null)
            healLaser = owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(data.laserFX));
    }

    public override void OnDraw()
    {
        Vector2 startLaserPos = owner.GetMuzzlePosition();
        Vector2 endPosition = owner.GetTargetPosition();
        Vector2 translation = endPosition - startLaserPos;

        bool actuallyHit = false;

        if (owner.LeftTriggerDown)
        {
            // Limits the beam to repairMaxDistance. With a reach of 16, an aim 20 units away is
            // pulled back to 16 units in the same direction.
            if (translation.magnitude > repairData.repairMaxDistance)
                endPosition = translation.normalized * repairData.repairMaxDistance + startLaserPos;

            // This call also refreshes the target fields used below by HealthBarOnTile and
            // RepairTarget.
            actuallyHit = owner.EOSWorld != null && HasValidTarget(endPosition);

            if (healLaser != null)
            {
                healLaser.SetPosition(startLaserPos.x, startLaserPos.y, endPosition.x, endPosition.y);
                healLaser.SetEndHit(actuallyHit);
                healLaser.SetVisible(true);
            }

            if (owner.EOSWorld == null)
                return;
			
			if( owner.EOSWorld.map.tileHealther != null )
			{                   
                TileDamageType tmpType = owner.EOSWorld.map.tileHealther.GetDamageType(targetTile.x, targetTile.y);
                if (tmpType == TileDamageType.Blast || tmpType == TileDamageType.Repairing )
                {
                    // Both coordinates must be non-zero, because HasValidTarget leaves 0,0 when no
                    // tile was chosen.
                    if (targetTile.x != 0 && targetTile.y != 0)
                    {
                        Vector2 curHealthSheet = HealthBarOnTile();

                        if (healthBar != null && healthBar.visible)
                        {
                            // Uses the current and maximum health from HealthBarOnTile. For
                            // example, 30 of 120 gives 2.5, which rounds up to frame 3.
                            healthBar.setFrame(Mathf.CeilToInt((curHealthSheet.x / curHealthSheet.y) * 10.0f));
                        }
                    }
                    else
                        healthBar.visible = false;
                }
                else
                    healthBar.visible = false;
            }

            // Repairs only when a valid target is under the beam and the interval has passed, then
            // restarts the interval.
            if (actuallyHit && repairTimer.expired())
            {
                RepairTarget();
                repairTimer.reset();
            }

			// On the frame the trigger is first pressed, any previous sound is stopped and the
			// looping repair sound starts.
			if (!wasLeftTriggerDown)
			{
				if (loopSound != null)
				{
					loopSound.Stop();
					loopSound = null;
				}
				
				loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("repairGunSound"), owner.pos);
				loopSound.loop = true;
			}
        }
        else
        {
            if (healLaser != null)
                healLaser.SetVisible(false);

            healthBar.visible = false;

            // The timer is reset while the trigger is up, so a fresh hold has to wait before it
            // reaches a repair tick.
            repairTimer.reset();

			if (wasLeftTriggerDown)
			{
				if (loopSound != null)
				{
					loopSound.Stop();
					loopSound = null;
				}
				// The stop sound is kept in loopSound, so a quick press after release cuts it off.
				loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("repairGunSoundStop"), owner.pos);
				loopSound.loop = false;
			}
        }

		wasLeftTriggerDown = owner.LeftTriggerDown;
    }

    /// <summary>
    /// Returns the current tile health in x and the maximum in y. The bar is shown only while
    /// health, clamped to 0..max, is below the maximum. When the cell has no foreground, the
    /// maximum stays 0.
    /// </summary>
    private Vector2 HealthBarOnTile()
    {
        int maxCurHealth = 0;

        int tmpHealth = owner.EOSWorld.GetTileHealth(targetTile.x, targetTile.y);

        if (owner.EOSWorld.GetForeground(targetTile.x, targetTile.y) != TerrainType.Empty)
            maxCurHealth = owner.EOSWorld.map.tileHealther.GetStartHealth(owner.EOSWorld.GetForeground(targetTile.x, targetTile.y));

        int realHealth = Mathf.Clamp(tmpHealth, 0, maxCurHealth);

        healthBar.pos = owner.GetTargetPosition();
        healthBar.visible = realHealth != maxCurHealth;

        Vector2 ret = Vector2.zero;
        ret.x = tmpHealth;
        ret.y = maxCurHealth;

        return ret;
    }

    void RepairTarget()
    {
        // Only the local player's own gun applies repairs.
        if (EGame.i.getLocalPlayer() != this.owner)
            return;

        // The priority is a tile, then a placeable, then a deployable, matching the order in which
        // HasValidTarget looks for them.
        if (targetTile.x != 0 && targetTile.y != 0)
            owner.EOSWorld.DoRepairTile(targetTile.x, targetTile.y, repairData.repairPerTick, true);
        else if (targetPlaceable != null)
            targetPlaceable.receiveRepair(repairData.repairPerTick, owner);
        else if (targetDeployable != null)
            targetDeployable.receiveRepair(repairData.repairPerTick, owner);
    }

    /// <summary>
    /// Clears the previous target and then picks the first match in this order: a damaged tile, a
    /// damaged placeable of the owner's faction, and finally a living deployable of the owner's
    /// faction below full health under the point. Returns whether anything was found.
    /// </summary>
    bool HasValidTarget(Vector2 pos)
    {
        targetDeployable = null;
        targetPlaceable = null;
        targetTile.x = 0;
        targetTile.y = 0;

        if (owner.EOSWorld.IsTileDamaged((int)pos.x, (int)pos.y))
        {
            targetTile.x = (int)pos.x;
            targetTile.y = (int)pos.y;
            return true;
        }

        Placeable tmpPlace = owner.EOSWorld.placeableLayer.GetPlaceable(new Point((int)pos.x, (int)pos.y));
        if (tmpPlace != null && tmpPlace.IsDamaged() && tmpPlace.GetFactionID() == owner.factionID)
        {
            targetPlaceable = tmpPlace;
            return true;
        }

        owner.EOSWorld.getEntitiesAtPoint(pos, owner, ref overEntities, false);

        foreach (Entity e in overEntities)
        {
            // A null entry marks the end of the entities that were found.
            if (e == null)
                break;

            if (e._killed)
                continue;

            if (e.entityTypeID != EntityType.Deployable)
                continue;

            if (e.factionID != owner.factionID)
                continue;

            if ( e.health == e.maxHealth)
                continue;

            targetDeployable = ((Deployable)e);
            return true;
        }
        return false;
    }

    public override void OnUnequip()
    {
        if (healLaser != null)
            Laser.Remove(healLaser);

        healthBar.done = true;
        healthBar = null;

        if (loopSound != null)
        {
            loopSound.Stop();
            loopSound = null;
        }
        // Resetting the flag makes the next equip play the start sound on its first press.
        wasLeftTriggerDown = false;

        toolRenderer.clear();
    }
}
