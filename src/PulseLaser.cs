/*
 * Defines an instant-hit laser tool. Fire applies damage immediately and records where the beam
 * started and ended. OnDraw uses that record to show the beam for 0.12 seconds after each shot.
 * Damage follows one of two paths. If the area just in front of the muzzle is blocked, entities
 * overlapping it are hit. Otherwise the beam raycasts against tiles, then against entities along
 * the shortened ray. The laser effect is created on equip and removed on unequip, and reloading
 * costs the owner energy.
 */
using UnityEngine;

[Factory("Tools", "PulseLaser")]
public class PulseLaser : ComponentBasedTool {
	#region Variables

	private Laser pulseLaser;

	private Vector3 lastRay;
	private Vector2 lastFirePosition;
	private Vector2 lastMuzzle;

	private double lastShotTime;


	private float projectileRange = 12f;

	#endregion

	public PulseLaser()
	{

	}

	#region public methods
	public override void OnEquip()
	{
		base.OnEquip();
		// The configured projectile lifetime is used as the beam length.
		this.projectileRange = data.projectileLife;

		if (this.data.KnockBack != 0)
		{
			this.KnockBack = this.data.KnockBack;

		}

		pulseLaser = this.owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(this.data.laserFX));
		this.lastRay = Vector3.zero;
	}

	protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
	{
		CheckAmmoEnergy(muzzlePosition);

		if (this.isFiring)
		{



			this.toolRenderer.Fire();
			this.lastShotTime = gc.system.Time;


			PlayStartSound();

			if (this.owner != null)
			{
				// At most five entities are collected; the first null slot marks the end of the
				// list.
				Entity[] entityArray = new Entity[5];
				Vector2 vector2 = Vector2.zero;
				Vector2 shotRay = Vector2.zero;
				Point point;

				point = new Point();

				vector2 = muzzleForward;

				shotRay = vector2 * this.projectileRange;

				float fRaycastLength = projectileRange;

				// Blocked muzzle: nearby entities are damaged directly and no tile raycast is
				// made.
				if (!this.IsWeaponAreaClear(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, muzzlePosition + muzzleForward, ref entityArray))
				{
					for (int e = 0; e < entityArray.Length; e++)
					{
						// Skipped: the owner's own faction, non-combat entity types, and dead or
						// zero-health entities.
						if (entityArray[e] == null)
							break;
						else if (entityArray[e].factionID == this.owner.factionID)
							continue;
						else if (entityArray[e].entityTypeID == (byte) EntityType.Projectile || entityArray[e].entityTypeID == (byte)EntityType.WorldItem || 

						         entityArray[e].entityTypeID == (byte)EntityType.Player || entityArray[e].entityTypeID == (byte)EntityType.Tracker ||

						         entityArray[e].entityTypeID == (byte)EntityType.Power)
							continue;

						if (entityArray[e]._killed || entityArray[e].health == 0)
						{
							continue;
						}

						else
						{
							// Each damage type with a nonzero amount gets its own DamageEntity
							// call, with the array index cast to DamageType.
							for (int h = 0; h < this.DamageByType.Length; ++h)
							{
								if (this.DamageByType[h] == 0)
									continue;

								this.DamageEntity(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, entityArray[e], (DamageType) h, (int) this.GetDamageRange((int) this.DamageByType[h], (int) this.stats.damageRange, false), DamageInfo.None, true);
							}
						}
					}
				}

				else
				{
					// fRaycastLength starts at the full range. The raycast returns the distance to
					// a blocking tile, which cuts the beam short.
					if (this.owner.currentWorld.collisionMap.raycastTest(muzzlePosition.x, muzzlePosition.y, shotRay.x, shotRay.y, true, new CollisionTest(this.owner.EOSWorld.IsLaserWeaponBlocked), out fRaycastLength, out point))
					{
						this.HitTile(muzzlePosition, point);
					}

					vector2 *= fRaycastLength;
					// A z of 0 means the beam ends on a tile or empty space rather than an entity.
					this.lastRay = new Vector3(muzzlePosition.x + vector2.x, muzzlePosition.y + vector2.y, 0.0f);
					this.owner.currentWorld.raycastEntities(muzzlePosition.x, muzzlePosition.y, vector2.x, vector2.y, null, ref entityArray);

					// Entities along the beam are each damaged in turn, so the beam passes through
					// them. Reaching the first null slot damages the placeable at the hit tile and
					// ends the loop. If all five slots are filled, that placeable step is never
					// reached.
					for (int index = 0; index < entityArray.Length; ++index)
					{
						if (entityArray[index] == null)
						{
							this.lastFirePosition = this.owner.pos;
							this.lastMuzzle = muzzlePosition;
							Placeable placeable = this.owner.EOSWorld.placeableLayer.GetPlaceable(point.GetHash());

							// Placeables with faction id 1 are not damaged.
							if (placeable != null && placeable.GetFactionID() != 1)
							{
								for (int h = 0; h < this.DamageByType.Length; ++h)
								{
									if (this.DamageByType[h] == 0)
										continue;

									// Placeables take the raw per-type amounts, without the
									// GetDamageRange spread used for entities.
									placeable.receiveDamage((DamageType) h, this.DamageByType[h], this.owner, true);
								}
							}

							break;
						}

						else if (entityArray[index].factionID == this.owner.factionID)
							continue;
						else if (entityArray[index].entityTypeID == (byte)EntityType.Projectile || entityArray[index].entityTypeID == (byte)EntityType.WorldItem || 
						         entityArray[index].entityTypeID == (byte)EntityType.Player || entityArray[index].entityTypeID == (byte)EntityType.Tracker ||
						         entityArray[index].entityTypeID == (byte)EntityType.Power)
							continue;

						if (entityArray[index]._killed || entityArray[index].health == 0)
						{

							continue;
						}

						else
						{
							// This pulls the beam end back to the entity. For example, with range
							// 12 and the first target 6 units away, shotRay is scaled by 0.5.
							// Setting z to 1 tells OnDraw the beam ended on a hit.
							shotRay *= Vector2.Distance(muzzlePosition, entityArray[index].pos) / this.projectileRange;
							this.lastRay = new Vector3(muzzlePosition.x + shotRay.x, muzzlePosition.y + shotRay.y, 1f);
							this.lastFirePosition = this.owner.pos;
							this.lastMuzzle = muzzlePosition;

							for (int h = 0; h < this.DamageByType.Length; ++h)
							{
								if (this.DamageByType[h] == 0)
									continue;

								this.DamageEntity(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, entityArray[index], (DamageType) h, (int) this.GetDamageRange((int) this.DamageByType[h], (int) this.stats.damageRange, false), DamageInfo.None, true);


							}
						}


					}
				}
			}
		}
	}



	public override void OnDraw()
	{
		base.OnDraw();
		Vector2 muzzlePosition = this.GetMuzzlePosition();


		if (this.pulseLaser == null)
			return;

		// The beam shows only within 0.12 seconds of the last shot, and only while the muzzle area
		// is clear.
		if (gc.system.Time - this.lastShotTime < 0.12 && this.IsWeaponAreaClear(this.owner.GetWeaponPivot() + this.owner.GetMuzzleForward(), muzzlePosition + this.owner.GetMuzzleForward()))
		{
			// Shifting by the owner's movement since firing keeps the beam attached to a moving
			// player.
			Vector2 vector2 = this.owner.pos - this.lastFirePosition;
			this.pulseLaser.SetPosition(this.lastMuzzle.x + vector2.x, this.lastMuzzle.y + vector2.y, this.lastRay.x + vector2.x, this.lastRay.y + vector2.y);
			this.pulseLaser.SetEndHit((double) this.lastRay.z == 1.0);
			this.pulseLaser.SetVisible(true);

			// The light is created the first time the beam is drawn and only toggled after that.
			if (this.pulseLaser.CoreLaserLight != null)
			{
				this.pulseLaser.ToggleLightOn(true);
			}

			else
			{
				this.pulseLaser.ActivateLight((EdgeDynamicWorld)this.owner.currentWorld, 1f, 3f);
				this.pulseLaser.ToggleLightOn(true);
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
		if (!(this.pulseLaser == null))
		{

			this.pulseLaser.DeactivateLight((EdgeDynamicWorld)this.owner.currentWorld);

			Laser.Remove(this.pulseLaser);
		}


		base.OnUnequip();
	}




	#endregion

	#region Pickup


	public override void OnReload()
	{

		int reloadCost = data.GetCustomInt("reloadcost");
		// With too little energy, an animation effect plays and the reload is cancelled. Otherwise
		// the cost is drained before the base reload runs.
		if (this.owner.energy < reloadCost)
		{
			AnimationEffect effect = new AnimationEffect(0.1f, -1.5f, "msprite/btn_textures", 32, 32, 0.2f, new int[4] { 0, 1, 2, 3 }, false);
			effect.transformFlip = false;
			this.owner.effects.addEffect(EffectDepth.NoLight, effect);

			return;
		}

		this.owner.drainEnergy(reloadCost, this.owner);

		base.OnReload();
	}
	#endregion

}
