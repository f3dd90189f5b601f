/*
 * Drives a continuous multi-beam tool: while the trigger is held, Fire picks up to numProjectiles
 * hostile entities near the muzzle and damages each with every nonzero damage type, falling back
 * to a placeable for the first empty slot. OnDraw runs separately and turns the targets and
 * altTargets arrays that Fire filled into laser positions, lights and a looping sound, so those
 * arrays are the state shared between damage and rendering. OnEquip must run first, because it
 * sizes the arrays and creates one laser per slot. OnMouseUp and OnUnequip stop the charge effect
 * and the sound, and OnUnequip also removes the lasers.
 */
using UnityEngine;
using System.Collections.Generic;

[Factory("Tools", "ElectricBeam")]
public class ElectricBeam : ComponentBasedTool
{
	Quaternion Arc;
	Entity[] targets;
	Vector2[] altTargets;
	Laser[] shotgunLasers;
	AnimationEffect currentChargeFX;
	SoundInstance loopSound;
	float projectileRange = 10;
	int numProjectiles = 3;

	string singleLoop = "";

	public ElectricBeam()
	{
	}
	
	public override void OnEquip()
	{
		base.OnEquip();
		// Both the search radius and the slot count come from the tool data, so the three arrays
		// below share the length numProjectiles.
		projectileRange = data.projectileLife;
		numProjectiles = data.shotsPerFire;
		targets = new Entity[numProjectiles];
		altTargets = new Vector2[numProjectiles];
		shotgunLasers = new Laser[numProjectiles];
		
		for(int i =0;i<shotgunLasers.Length;i++)
		{
			shotgunLasers[i] = owner.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(data.laserFX));
		}


		ammoPerShot = 0;
		setLoadedAmmo(1);

		// Key that OnDraw looks up in the database to start the looping sound.
		singleLoop = data.GetCustomString("loopSound");
	}
	
	protected override void Fire(UnityEngine.Vector2 muzzlePosition, UnityEngine.Vector2 muzzleForward)
	{
		CheckAmmoEnergy(muzzlePosition);

		if(isFiring)
		{
			// The charge animation is created once per press and reused on later Fire calls;
			// OnMouseUp clears it so the next press builds a new one. Its frame list runs 0 to 11
			// and back down, so the loop pulses.
			if(currentChargeFX==null)
			{
				currentChargeFX = new AnimationEffect(muzzlePosition.x, muzzlePosition.y, "electroball_charge", 64, 64, .066f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 }, true);
				owner.currentWorld.spriteEffects.addEffect(EffectDepth.Last, currentChargeFX);
			}
			// Slots are cleared on every call, so a target that has left range or line of sight
			// loses its beam on the next tick.
			for(int i=0;i<targets.Length;i++)
			{
				targets[i] = null;
			}
			if(owner != null)
			{
				Vector2 checkPos = muzzlePosition + muzzleForward;
				float tempRange = 0;
				Point tile = new Point();
				// The ten-slot buffer is passed by ref to the range search and is read until its
				// first null entry.
				Entity[] targetArray = new Entity[10];

				owner.currentWorld.getEntitiesInRange(checkPos, projectileRange, null, ref targetArray);
				// If the space in front of the muzzle is obstructed, the raycasts start behind the
				// muzzle by the renderer's muzzle offset instead; the entity search above has
				// already used the forward point.
				if(!IsWeaponAreaClear(muzzlePosition - muzzleForward*toolRenderer.muzzle.x, checkPos))
				{
					checkPos = muzzlePosition - muzzleForward*toolRenderer.muzzle.x;
				}
				for(int i=0;i<targetArray.Length;i++)
				{
					if(targetArray[i] == null)
					{
						break;
					}
					// Skips allies, killed entities, world items, holopets, players and NPCs.
					if(targetArray[i].factionID == owner.factionID)
					{
						continue;
					}
					if(targetArray[i]._killed)
					{
						continue;
					}
					if(targetArray[i].entityTypeID == EntityType.WorldItem || targetArray[i].entityTypeID == EntityType.Holopet 
					   || targetArray[i].entityTypeID == EntityType.Player || targetArray[i].entityTypeID == EntityType.NPC)
					{
						continue;
					}
					// An entity with a clear line of sight from checkPos goes into the first empty
					// slot, and a blocked one is skipped. Entities are taken in search order, so
					// with three slots the first three visible enemies are kept.
					for(int j=0;j<targets.Length;j++)
					{
						if(targets[j] == null)
						{
							Vector2 toEnemy = (targetArray[i].pos - checkPos);
							if(!owner.currentWorld.collisionMap.raycastTest(checkPos.x, checkPos.y, 
							                                                toEnemy.x, toEnemy.y, 
							                                                true, 
							                                                owner.EOSWorld.IsLaserWeaponBlocked,
							                                                out tempRange,
							                                                out tile)
							    )
							{
								targets[j] = targetArray[i];
								break;
							}

						}
					}
				}

				for(int i=0;i<targets.Length;i++)
				{
					// altTargets is reset for each slot reached, so OnDraw reads zero for that
					// slot unless the placeable scan below stores a point.
					altTargets[i] = Vector2.zero;
					if(targets[i] == null)
					{
						// Scans a square of side projectileRange centred on checkPos: with range
						// 10 and checkPos (50, 20), the area starts at (45, 15) and spans 10 by
						// 10.
						owner.EOSWorld.GetPlaceablesInAreaStep((int)(checkPos.x-projectileRange/2),(int) (checkPos.y-projectileRange/2),(int)projectileRange,(int)projectileRange,
                                           (Placeable placeable) =>
                                           {
													// Placeables of faction 1, and those whose first
													// tile is not PlaceableCollideB foreground, are
													// ignored.
													if(placeable.GetFactionID() == 1)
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
														// Every qualifying placeable with a clear line is
														// damaged, and altTargets[i] ends up holding the
														// middle of the last one visited, which OnDraw uses
														// as the beam end.
														altTargets[i] = placeable.Middle;
														for(int j=0;j<DamageByType.Length;j++)
														{
															if(DamageByType[j] == 0)
																continue;
					                                      	placeable.receiveDamage((DamageType)(byte)j, GetDamageRange(DamageByType[j], (int)stats.damageRange), owner, true);
														}
																						
													}
                                           });

						// Slots fill from the front, so every slot after the first empty one is
						// also empty; stopping here limits each Fire to one placeable scan.
						break;
					}

					for(int k=0;k<DamageByType.Length;k++)
					{
						if(DamageByType[k] == 0)
							continue;
						// Damage is applied once for each nonzero entry in DamageByType, with each
						// amount passed through GetDamageRange using the stat's damage range.
						DamageEntity(muzzlePosition, targets[i], (DamageType)(byte)k, GetDamageRange(DamageByType[k], (int)stats.damageRange));
					}
				}
			}
		}
		else
		{
			// A Fire call while not firing also stops the loop sound, in addition to the check in
			// OnDraw.
			if(loopSound!=null)
			{
				loopSound.Stop();
				loopSound = null;
			}
		}
	}
	
	public override void OnMouseUp()
	{
		if(currentChargeFX!=null)
		{
			// Marking the effect done ends the charge animation, and clearing the field makes the
			// next press create a fresh one.
			currentChargeFX.done = true;
			currentChargeFX = null;
		}
		if(loopSound!=null)
		{
			loopSound.Stop();
			loopSound = null;
		}
	}
	
	public override void OnDraw()
	{
		base.OnDraw();
		
		Vector2 target = Vector2.zero;
		Vector2 muzzlePos = GetMuzzlePosition();

		// shotgunLasers stays null until OnEquip runs, so a draw before equip only does the base
		// draw.
		if(shotgunLasers==null)
		{
			return;
		}
		if(currentChargeFX != null)
		{
			currentChargeFX.pos = muzzlePos;
		}
		// The loop sound plays only while firing with an entity in the first slot; a beam that
		// reaches only a placeable stays silent.
		if(isFiring && targets[0]!=null)
		{
			if(loopSound == null)
			{
				// The sound is started once and then moved each frame to follow the muzzle.
				loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(singleLoop), muzzlePos);
			}
			else
			{
				loopSound.Position = muzzlePos;
			}
		}
		else
		{
			if(loopSound!=null)
			{
				loopSound.Stop();
				loopSound = null;
			}
		}
		for(int i=0;i<targets.Length;i++)
		{	
			if(shotgunLasers[i]==null)
			{
				continue;
			}
			if(!isFiring)
			{
				shotgunLasers[i].SetVisible(false);
				shotgunLasers[i].SetEndHit(false);
				shotgunLasers[i].ToggleLightOn(false);
			}
			else
			{
				// set shotgunLasers[i] position and active
				if(targets[i] == null)
				{
					// Each slot's end point is chosen in this order: the entity, then the stored
					// placeable middle, then the muzzle. A zero vector counts as no placeable.
					if(altTargets[i] != Vector2.zero)
					{
						target = altTargets[i];
					}
					else
					{
						target = muzzlePos;
					}
				}
				else
				{
					// Aims at the entity's position offset by half its size.
					target = targets[i].pos + targets[i].size/2;
				}
				shotgunLasers[i].SetPosition(muzzlePos.x, muzzlePos.y, target.x, target.y);
				// A slot aimed at the muzzle has zero length, so it is hidden rather than drawn.
				if(target==muzzlePos)
				{
					shotgunLasers[i].SetVisible(false);
					shotgunLasers[i].SetEndHit(false);
				}
				else
				{
					shotgunLasers[i].SetVisible(true);
					shotgunLasers[i].SetEndHit(true);
				}
				
				// The light is created against the current world on first use and reused after
				// that; it is switched on even for hidden slots.
				if (shotgunLasers[i].CoreLaserLight != null) {
					shotgunLasers[i].ToggleLightOn(true);
				} else {
					shotgunLasers[i].ActivateLight((EdgeDynamicWorld)owner.currentWorld, 1.0f, 3.0f);
					shotgunLasers[i].ToggleLightOn(true);
				}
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
					// Each laser's light is taken down in the current world before the laser is
					// removed.
					shotgunLasers[i].DeactivateLight((EdgeDynamicWorld)owner.currentWorld);
					Laser.Remove(shotgunLasers[i]);			
				}
			}
		}
		if(loopSound!=null)
		{
			loopSound.Stop();
			loopSound = null;
		}
		if(currentChargeFX!=null)
		{
			currentChargeFX.done = true;
		}
		base.OnUnequip();
	}
}
