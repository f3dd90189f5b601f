/*
 * Fires a single beam from the muzzle toward the owner's target position, stopping at the first
 * blocking tile or at projectileRange, and damages things at the end point. For the local player
 * only, Fire damages one entity near the end point, the placeable at the tile the ray reported
 * and, optionally, terrain formations. OnDraw recomputes the beam each frame from the current
 * positions and shows it for twice the fire rate after lastShotTime, so the visible beam follows
 * the aim between shots. OnEquip creates the laser and reads the tuning, and OnUnequip removes the
 * laser.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

[Factory("Tools", "EndpointBeam")]
public class EndpointBeam : ComponentBasedTool
{
	Laser pulseLaser;
	double lastShotTime;
	float projectileRange = 12.0f;
	int formationDamage = 0;
	Timer replaySounds = new Timer(0);
	float endPointRange = 0.0f;

	public EndpointBeam(){}

	public override void OnEquip()
	{
		base.OnEquip();
		projectileRange = data.projectileLife;

		// KnockBack keeps its inherited value unless the data gives a nonzero one.
		if(data.KnockBack != 0)
		{
			KnockBack = data.KnockBack;
		}

		pulseLaser = owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(data.laserFX));
		float time;
		// The start sound repeats at most once per soundUpdateTime, 1.2 by default; forceDone lets
		// the first shot play it immediately.
		data.customData.getFloat("soundUpdateTime", out time, 1.2f);
		replaySounds.set(time);
		replaySounds.forceDone();
		formationDamage = data.GetCustomInt("formationDamage");
		endPointRange = data.GetCustomFloat("endPointRange");
		// Zero means unset and becomes a radius of 1 around the end point.
		if(endPointRange == 0.0f)
		{
			endPointRange = 1.0f;
		}
	}
	
	protected override void Fire(UnityEngine.Vector2 muzzlePosition, UnityEngine.Vector2 muzzleForward)
	{
		reloading = false;
		endShotLock = true;
		toolRenderer.Fire();

		lastShotTime = gc.system.Time;
		// While the timer is still running, repeated Fire calls stay silent.
		if(replaySounds.expired())
		{
			replaySounds.reset();
			PlayStartSound();
		}

		Entity[] targets = new Entity[5];
		Vector2 beamStart = muzzlePosition;
		Vector2 endPoint = owner.GetTargetPosition();
		Vector2 laserVec = (endPoint-muzzlePosition);
		// weaponBlocked is true when the area is clear. When the area is not clear, the beam
		// starts behind the muzzle by the renderer's muzzle offset.
		bool weaponBlocked = IsWeaponAreaClear(muzzlePosition - muzzleForward*toolRenderer.muzzle.x, muzzlePosition + muzzleForward);
		//Make sure nothing blocks the beginning of the laser
		if(!weaponBlocked)
		{
			beamStart = muzzlePosition - muzzleForward*toolRenderer.muzzle.x;
		}

		Point tile = new Point();
		float tempRange = 0.0f;
		if (owner.currentWorld.collisionMap.raycastTest(beamStart.x, beamStart.y, 
		                                     laserVec.x, laserVec.y, 
		                                     true, 
		                                     owner.EOSWorld.IsLaserWeaponBlocked,
		                                     out tempRange,
		                                     out tile))
		{
			// On a hit, the end point lies along the aim at the nearer of the hit distance and
			// projectileRange: a hit at 8 with a range of 12 ends at 8.
			endPoint = beamStart + laserVec.normalized*Mathf.Min(tempRange, projectileRange);
		}
		else
		{
			// Without a hit, the aim is capped at projectileRange, so aiming 20 away with a range
			// of 12 ends 12 along.
			laserVec = Vector2.ClampMagnitude(laserVec, projectileRange);
			endPoint = laserVec+beamStart;			
		}
		//search for targets
		if(owner != null && owner == EGame.i.getLocalPlayer())
		{
			// The damage lookups run only on the local player's instance.
			owner.currentWorld.getEntitiesInRange(endPoint,endPointRange, null, ref targets);
			//Only take damage from 1 target
			for(int i =0; i<targets.Length;i++)
			{
				if(targets[i] == null)
				{
					break;
				}
				// Dead or zero-health entities are skipped. The first entity with no B collision
				// between beamStart and its centre takes the damage and ends the loop.
				if(targets[i]._killed || targets[i].health == 0)
				{
					continue;
				}

				Point endEntity = new Point();
				tempRange = 0.0f;
				Vector2 endPointToTargetVec = (targets[i].pos + targets[i].size/2.0f - beamStart);
				if(!owner.currentWorld.collisionMap.raycastCollision(beamStart.x, beamStart.y, 
				                                          endPointToTargetVec.x, 
				                                          endPointToTargetVec.y, 
				                                          out tempRange,
				                                          out endEntity,
				                                          CollisionType.B))
				{
					for(int j=0;j<DamageByType.Length;j++)
					{
						if(DamageByType[j] == 0)
							continue;
						DamageEntity(beamStart, targets[i], (DamageType)(byte)j, GetDamageRange(DamageByType[j], (int)stats.damageRange));
					}

					break;
				}
			}

			//Placeable on the beam
			Placeable target = owner.EOSWorld.placeableLayer.GetPlaceable(tile.GetHash());
			// tile comes from the first raycast, so this looks up the placeable at the tile that
			// stopped the beam; faction 1 is spared.
			if(target != null && target.GetFactionID() != 1)
			{
				for(int j=0;j<DamageByType.Length;j++)
				{
					if(DamageByType[j] == 0)
						continue;
					// Placeables take the raw DamageByType value without GetDamageRange.
					target.receiveDamage((DamageType)(byte)j, DamageByType[j], owner, true);
				}
			}
			if(formationDamage > 0)
			{
				// When formationDamage is configured, it is applied at the end point's integer
				// coordinates.
				owner.EOSWorld.formationManager.DamageFormation((int)endPoint.x, (int)endPoint.y, owner.EOSWorld, formationDamage, 1, owner);
			}
		}
	}
	
	public override void OnDraw()
	{
		base.OnDraw();
		if(pulseLaser == null)
		{
			return;
		}
		// The beam stays shown for twice the fire rate after the last shot; a fire rate of 0.1
		// gives 0.2.
		if(gc.system.Time - lastShotTime < stats.fireRate*2)
		{
			Vector2 beamStart = owner.GetMuzzlePosition();
			Vector2 endPoint = owner.GetTargetPosition();
			Vector2 laserVec = (endPoint-beamStart);
			bool weaponBlocked = IsWeaponAreaClear(beamStart - owner.GetMuzzleForward()*toolRenderer.muzzle.x, beamStart + owner.GetMuzzleForward());
			if(!weaponBlocked)
			{
				// With the muzzle area obstructed, the beam collapses to zero length.
				endPoint = beamStart;
			}
			else
			{
				Point tile = new Point();
				float tempRange = 0.0f;
				if (owner.currentWorld.collisionMap.raycastTest(beamStart.x, beamStart.y, 
				                                                laserVec.x, laserVec.y, 
				                                                true, 
				                                                owner.EOSWorld.IsLaserWeaponBlocked,
				                                                out tempRange,
				                                                out tile))
				{
					// On a hit, the drawn end snaps to the hit tile's coordinates, while Fire uses
					// the hit distance along the aim.
					endPoint.x = tile.x;
					endPoint.y = tile.y;
				}
				else
				{
					laserVec = Vector2.ClampMagnitude(laserVec, projectileRange);
					endPoint = laserVec+beamStart;			
				}
			}
			pulseLaser.SetPosition(beamStart.x, beamStart.y, endPoint.x, endPoint.y);
			pulseLaser.SetVisible(true);
			pulseLaser.SetEndHit(true);
			if (pulseLaser.CoreLaserLight != null) {
				pulseLaser.ToggleLightOn(true);
			} else {
				pulseLaser.ActivateLight((EdgeDynamicWorld)owner.currentWorld, 1.0f, 3.0f);
				pulseLaser.ToggleLightOn(true);
			}
		}
		else
		{
			pulseLaser.SetVisible(false);
			pulseLaser.ToggleLightOn(false);
		}
	}
	public override void OnReload()
	{
		// You can't reload this weapon!
	}

	public override void OnUnequip()
	{
		if(pulseLaser != null)
		{
			// The light is removed from the current world before the laser is removed.
			pulseLaser.DeactivateLight((EdgeDynamicWorld)owner.currentWorld);
			Laser.Remove(pulseLaser);
		}
		base.OnUnequip();
	}
}
