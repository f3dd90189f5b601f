/*
 * Implements a charge-and-release tool. Each Fire call while the trigger is held adds one charge
 * tick, up to maxCharges, and replaces the charge animation with one whose frames advance with the
 * tick count. Releasing in OnMouseUp spends the ticks: they widen the search radius, set how many
 * beams may land and add bonus damage. The release damages entities in line of sight, sends
 * leftover beams to placeables and then resets the count. OnDraw shows the beams from targets and
 * altTargets for a short window after lastShotTime. OnEquip must run first to size the arrays,
 * create the lasers and read the per-charge tuning.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

[Factory("Tools", "ElectricCharge")]
public class ElectricCharge : ComponentBasedTool
{
	Quaternion Arc;
	Entity[] targets;
	Vector2[] altTargets;
	Laser[] shotgunLasers;
	double lastShotTime;
	int chargeTicks =0;
	AnimationEffect currentChargeFX;
	int maxCharges;
	float beamsPerCharge;
	float damagePerCharge;
	float distancePerCharge;
	float projectileRange = 2.0f;
	int numProjectiles = 10;
	string chargeFX = "";


	public ElectricCharge()
	{
	}
	
	public override void OnEquip()
	{
		base.OnEquip();
		projectileRange = data.projectileLife;
		// numProjectiles is not read from the data here, so every array keeps the initial length
		// of ten.
		targets = new Entity[numProjectiles];
		altTargets = new Vector2[numProjectiles];
		shotgunLasers = new Laser[numProjectiles];
		
		for(int i =0;i<shotgunLasers.Length;i++)
		{
			shotgunLasers[i] = owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(data.laserFX));
		}
		
		// Each tuning value falls back to a default when the data gives zero, so unset values give
		// 10 charges, 0.5 beams, 2.5 damage and 2 distance per charge.
		maxCharges = data.GetCustomInt("maxCharge");
		if(maxCharges == 0)
		{
			maxCharges = 10;
		}

		beamsPerCharge = data.GetCustomFloat("beamsPerCharge");
		if(beamsPerCharge ==0)
		{
			beamsPerCharge = .5f;
		}

		damagePerCharge = data.GetCustomFloat("damagePerCharge");
		if(damagePerCharge == 0)
		{
			damagePerCharge = 2.5f;
		}

		distancePerCharge = data.GetCustomFloat("distancePerCharge");
		if(distancePerCharge == 0)
		{
			distancePerCharge = 2f;
		}

		chargeFX = data.GetCustomString("chargeFX");
		if(chargeFX == string.Empty)
		{
			chargeFX = "electroball_charge";
		}

		ammoPerShot = 0;


		// An animation left from earlier use is marked done so it does not linger.
		if(currentChargeFX !=null)
		{
			currentChargeFX.done = true;
		}
	}


	public override void OnMouseUp()
	{
		base.OnMouseUp();
		if(owner==null)
		{
			return;
		}

		// Clamping here keeps every per-charge product below within maxCharges.
		if(chargeTicks>maxCharges)
		{
			chargeTicks = maxCharges;
		}

		if(currentChargeFX!=null)
		{
			currentChargeFX.done = true;
			currentChargeFX = null;
		}
		Vector2 muzzlePosition = owner.GetMuzzlePosition();
		Vector2 muzzleForward = owner.GetMuzzleForward();

		Vector2 localMuzzlePosition = owner.GetWeaponPivot();
		// lastShotTime opens OnDraw's display window for the beams made by this release.
		lastShotTime = gc.system.Time;
		toolRenderer.Fire();
		PlayStartSound();
		// The bonus damage is truncated: with the default 2.5 per charge, 3 ticks give 7 and 4
		// ticks give 10.
		int extraDamage = (int)(chargeTicks * damagePerCharge);
		for(int i=0;i<targets.Length;i++)
		{
			targets[i] = null;
		}
		Vector2 checkPos = muzzlePosition + muzzleForward;
		// If the space ahead of the muzzle is obstructed, the search and the rays start from the
		// weapon pivot plus forward instead.
		if(!IsWeaponAreaClear(localMuzzlePosition + muzzleForward, muzzlePosition + muzzleForward))
		{
			checkPos = localMuzzlePosition + muzzleForward;
		}
		// The radius grows with charge: the default range of 2 plus 4 ticks times 2 gives 10.
		// tempRange is later reused as the raycast's out value, after the search has already used
		// it.
		float tempRange = projectileRange + chargeTicks * distancePerCharge;
		Point tile = new Point();
		Entity[] targetArray = new Entity[25];
		// Beam budget: 4 ticks at 0.5 beams each give 2. A release with no ticks gives 0, so
		// neither the entity loop nor the placeable pass does anything.
		int beamsLeft = (int)(chargeTicks * beamsPerCharge);
		owner.currentWorld.getEntitiesInRange(checkPos, tempRange, null, ref targetArray);
		for(int i=0;i<targetArray.Length && beamsLeft > 0;i++)
		{
			if(targetArray[i] == null)
			{
				break;
			}
			if(targetArray[i].factionID == owner.factionID)
			{
				continue;
			}
			if(targetArray[i].entityTypeID == EntityType.WorldItem || targetArray[i].entityTypeID == EntityType.Holopet 
			   || targetArray[i].entityTypeID == EntityType.Player || targetArray[i].entityTypeID == EntityType.NPC)
			{
				continue;
			}

			Vector2 toEnemy = (targetArray[i].pos - checkPos);
			if(!owner.EOSWorld.collisionMap.raycastTest(checkPos.x, checkPos.y, 
			                                                toEnemy.x, toEnemy.y, 
			                                                true, 
			                                                owner.EOSWorld.IsLaserWeaponBlocked,
			                                                out tempRange,
			                                                out tile)
			    )
			{
				// Each entity with a clear line uses one beam. AddToList leaves the entity out if
				// every slot is full, but the budget is still reduced.
				AddToList(targetArray[i], ref targets);
				beamsLeft--;
			}
		}
		
		for(int i=0;i<targets.Length;i++)
		{
			// altTargets is cleared on each release before the placeable pass refills it from
			// index 0.
			altTargets[i] = Vector2.zero;
			if(targets[i] == null)
			{
				continue;
			}
			for(int j=0;j<DamageByType.Length;j++)
			{
				if(DamageByType[j] == 0)
					continue;
				// Each damage type's range is scaled by the tick count, and extraDamage is then
				// added on top.
				DamageEntity(checkPos, targets[i], (DamageType)(byte)j,GetDamageRange(DamageByType[j], (int)stats.damageRange*chargeTicks)+extraDamage, DamageInfo.None,  true);
			}
		}
		// Only unspent beams go to placeables. Each qualifying placeable with a clear line uses
		// one beam and takes the next altTargets slot.
		if(beamsLeft > 0)
		{
			int altIndex = 0;
			// The placeable area uses the base projectileRange rather than the charged radius, so
			// it stays a fixed square centred on checkPos.
			owner.EOSWorld.GetPlaceablesInAreaStep((int)(checkPos.x-projectileRange/2),(int) (checkPos.y-projectileRange/2),(int)projectileRange,(int)projectileRange,
			                                       (Placeable placeable) =>
			                                       {
				// Stops taking placeables once the budget or the altTargets array runs out, and
				// skips faction 1.
				if(beamsLeft <= 0 || altIndex >= altTargets.Length || placeable.GetFactionID() == 1)
				{
					return;
				}
				if(owner.EOSWorld.GetForeground(placeable.area[0].x,placeable.area[0].y) != TerrainType.PlaceableCollideB)
				{
					return;
				}
				
				if(!owner.EOSWorld.collisionMap.raycastTest(checkPos.x, checkPos.y, 
				                                            placeable.Middle.x-checkPos.x, 
				                                            placeable.Middle.y-checkPos.y, 
				                                            true, 
				                                            owner.EOSWorld.IsLaserPickBlocked,
				                                            out tempRange,
				                                            out tile))
				{
					altTargets[altIndex++] = placeable.Middle;
					beamsLeft--;
					for(int j=0;j<DamageByType.Length;j++)
					{
						if(DamageByType[j] == 0)
							continue;
						// Placeable damage uses the uncharged damage range and gets no
						// extraDamage.
						placeable.receiveDamage((DamageType)(byte)j, GetDamageRange(DamageByType[j], (int)stats.damageRange), owner, true);
					}
					
				}
			});
		}
		// Resetting the ticks makes the next press start charging from zero.
		chargeTicks = 0;
	}

	void AddToList(Entity e, ref Entity[] targets)
	{
		// Fills the first null slot; when every slot is taken, the entity is not added.
		for(int i =0; i < targets.Length;i++)
		{
			if(targets[i] == null)
			{
				targets[i] = e;
				return;
			}
		}
	}
	
	protected override void Fire(UnityEngine.Vector2 muzzlePosition, UnityEngine.Vector2 muzzleForward)
	{
		// Fire runs repeatedly while the trigger is held. Each call adds a tick until maxCharges
		// is reached, after which the animation keeps showing the last three frames.
		if(chargeTicks < maxCharges)
		{
			chargeTicks++;
		}
		// The previous animation is ended before a new one is made, so only one charge animation
		// exists at a time.
		if(currentChargeFX!=null)
		{
			currentChargeFX.done = true;
		}

		// Three frames per tick: tick 1 shows frames 0 to 2, and tick 4 shows 9 to 11.
		int[] frames = new int[]{chargeTicks*3 - 3,chargeTicks*3 - 2,chargeTicks*3 - 1};

		currentChargeFX = new AnimationEffect(muzzlePosition.x, muzzlePosition.y, chargeFX, 64, 64, .066f, 
		                                      frames, true);
		owner.currentWorld.spriteEffects.addEffect(EffectDepth.Last, currentChargeFX);
	}

	public override void OnDraw()
	{
		base.OnDraw();

		Vector2 target = Vector2.zero;
		Vector2 muzzlePos = GetMuzzlePosition();

		if(currentChargeFX != null)
		{
			currentChargeFX.pos = muzzlePos;
		}

		if(shotgunLasers==null)
		{
			return;
		}
		// Beams stay visible for 0.2 time units after a release. After that, the targets are
		// cleared and every laser is hidden with its light off.
		if(gc.system.Time - lastShotTime > .2)
		{
			for(int i=0;i<targets.Length;i++)
			{
				targets[i] = null;
				if(shotgunLasers[i]!=null)
				{
					shotgunLasers[i].SetVisible(false);
					shotgunLasers[i].SetEndHit(false);
					if (shotgunLasers[i].CoreLaserLight != null) {
						shotgunLasers[i].ToggleLightOn(false);
					}
				}
			}

			return;
		}
		// j walks altTargets separately from i. Placeables were stored from index 0, so each empty
		// entity slot takes the next stored placeable in order.
		int j = 0;
		for(int i=0;i<targets.Length;i++)
		{	
			if(shotgunLasers[i]==null)
			{
				continue;
			}
			// set shotgunLasers[i] position and active
			if(targets[i] == null)
			{
				// A zero entry means no placeable, so the beam collapses to the muzzle and is
				// hidden.
				if(altTargets[j] == Vector2.zero)
				{
					target = muzzlePos;
				}
				else
				{
					target = altTargets[j++];
				}
			}
			else
			{
				target = targets[i].pos + targets[i].size/2;
			}


			shotgunLasers[i].SetPosition(muzzlePos.x, muzzlePos.y, target.x, target.y);
			if(target!=muzzlePos)
			{
				shotgunLasers[i].SetVisible(true);
				shotgunLasers[i].SetEndHit(true);
			}
			else
			{
				shotgunLasers[i].SetVisible(false);
				shotgunLasers[i].SetEndHit(false);
			}

			// The light is created on the first draw and reused after that; it is switched on for
			// hidden slots as well.
			if (shotgunLasers[i].CoreLaserLight != null) {
				shotgunLasers[i].ToggleLightOn(true);
			} else {
				shotgunLasers[i].ActivateLight((EdgeDynamicWorld)owner.currentWorld, 1.0f, 3.0f);
				shotgunLasers[i].ToggleLightOn(true);
			}
		}
	}
	
	public override void OnUnequip()
	{
		if(shotgunLasers!=null)
		{
			for(int i=0;i<shotgunLasers.Length;i++)
			{
				if(shotgunLasers[i]!=null)
				{
					// Each laser's light is removed from the current world before the laser
					// itself.
					shotgunLasers[i].DeactivateLight((EdgeDynamicWorld)owner.currentWorld);
					Laser.Remove(shotgunLasers[i]);			
				}
			}
		}
		base.OnUnequip();
	}
}
