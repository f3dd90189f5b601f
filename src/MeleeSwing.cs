/*
 * Melee weapon that plays an override swing animation and deals damage once per swing, at
 * animation frame 2. The damage goes to enemy entities and placeables in front of the owner that
 * have a clear line from the hit point. OnEquip builds the sheet and reads the hit range and
 * sounds. Fire clears didDamage and starts the animation with OnOverrideFrame as its per-frame
 * callback. Frame 5 re-applies the sheet so the next swing can start.
 */
using UnityEngine;

using System.Collections.Generic;

[Factory("Tools", "MeleeSwing")]
public class MeleeSwing : ComponentBasedTool
{
	private AnimationSheet mySheet;

	/// <summary>
	/// Ensures frame 2 deals damage only once per swing; Fire resets it to false.
	/// </summary>
	private bool didDamage;

	private float hitRange;

	private SoundData hitSound;

	private SoundData missSound;

	private SoundData effectSound;

	public override void OnEquip()
	{
		base.OnEquip();
		if (data.KnockBack != 0f)
		{
			KnockBack = data.KnockBack;
		}
		// Frames are 128 by 160 pixels, and the frame layout string is passed through unchanged.
		mySheet = new AnimationSheet("Sheets/" + data.sprite, 128, 160, "1, 7, 7, 7, 7");
		owner.SetWeaponOverride(mySheet, stats.fireRate);
		// A missing or zero HitRange falls back to 2.6 world units.
		hitRange = data.GetCustomFloat("HitRange");
		if (hitRange == 0f)
		{
			hitRange = 2.6f;
		}
		// Each sound is looked up only when its custom string is non-empty; otherwise it stays
		// null and is skipped when a hit or miss would play it.
		string customString = string.Empty;
		customString = data.GetCustomString("HitSound");
		if (customString != string.Empty)
		{
			hitSound = EGame.i.getDatabase().getTangible<SoundData>(customString);
		}
		customString = data.GetCustomString("MissSound");
		if (customString != string.Empty)
		{
			missSound = EGame.i.getDatabase().getTangible<SoundData>(customString);
		}

		customString = data.GetCustomString("EffectSound");
		if (customString != string.Empty)
		{
			effectSound = EGame.i.getDatabase().getTangible<SoundData>(customString);
		}
	}

	public override void OnUnequip()
	{
		// Clears the override so the owner's normal weapon animation returns.
		owner.SetWeaponOverride(null, 0f);
		base.OnUnequip();
	}

	protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
	{
		// Melee uses no ammo, so a swing clears reloading and only sets endShotLock.
		reloading = false;
		endShotLock = true;
		didDamage = false;
		owner.FireWeaponOverride(OnOverrideFrame);
	}

	public void OnOverrideFrame(int index)
	{
		if (index == 2 && !didDamage)
		{
			didDamage = true;
			// Starts at the owner's middle, then moves one unit down and one unit toward the
			// facing side. For pos (10, 5), size (2, 4) facing right, (11, 7) becomes (12, 6).
			Vector2 hitCenter = owner.pos + owner.size / 2f;
			Vector2 offset = default(Vector2);
            float hitDistance = 0f;
            Point hitPoint;
            hitPoint = default(Point);
			hitCenter.y -= 1f;
			if (owner.Flipped)
			{
				hitCenter.x -= 1f;
			}
			else
			{
				hitCenter.x += 1f;
			}
			// Collects entities from two range queries; Contains keeps an entity found by both
			// from being damaged twice.
			List<Entity> targets = new List<Entity>();
			Entity[] entities = new Entity[20];
			owner.currentWorld.getEntitiesInRange(hitCenter, hitRange, null, ref entities);
			for (int i = 0; i < entities.Length; i++)
			{
				if (entities[i] == null)
				{
					break;
				}
				// Keeps only other factions that are in front. Facing right with owner x 10, an
				// entity at 10.6 passes and one at 10.3 is dropped; facing left, x must be at most
				// 9.5.
				if (entities[i].factionID != owner.factionID && !(owner.Flipped && entities[i].pos.x > owner.pos.x - 0.5f) && !(!owner.Flipped && entities[i].pos.x < owner.pos.x + 0.5f))
				{
					offset = entities[i].pos - hitCenter;
					// An entity counts only when the raycast from hitCenter toward it reports no
					// collision.
					if (!owner.EOSWorld.collisionMap.raycastCollision(hitCenter.x, hitCenter.y, offset.x, offset.y, out hitDistance, out hitPoint, CollisionType.None) && !targets.Contains(entities[i]))
					{
						targets.Add(entities[i]);
					}
				}
			}
			// A second query from one unit higher, back at the owner's middle height, catches
			// targets the lower sample missed.
			hitCenter.y += 1f;
			owner.currentWorld.getEntitiesInRange(hitCenter, hitRange, null, ref entities);
			for (int j = 0; j < entities.Length; j++)
			{
				if (entities[j] == null)
				{
					break;
				}
				if (entities[j].factionID != owner.factionID && !(owner.Flipped && entities[j].pos.x > owner.pos.x - 0.5f) && !(!owner.Flipped && entities[j].pos.x < owner.pos.x + 0.5f))
				{
					offset = entities[j].pos - hitCenter;
					if (!owner.EOSWorld.collisionMap.raycastCollision(hitCenter.x, hitCenter.y, offset.x, offset.y, out hitDistance, out hitPoint, CollisionType.None) && !targets.Contains(entities[j]))
					{
						targets.Add(entities[j]);
					}
				}
			}
			for (int k = 0; k < targets.Count; k++)
			{
				// Every damage type with a non-zero amount in DamageByType is applied separately,
				// with the array index cast to DamageType.
				for (int l = 0; l < DamageByType.Length; l++)
				{
					if (DamageByType[l] == 0)
					{
						continue;
					}
					DamageEntity(owner.GetMuzzlePosition(), targets[k], (DamageType)(byte)l, GetDamageRange(DamageByType[l], (int)stats.damageRange, false), DamageInfo.None, true);
				}
			}
            // At most five placeables are considered, and the first null ends the scan.
            Placeable[] placeables = new Placeable[5];
			hitCenter.y -= 1f;
			// The lower hit point is used again. The square area is hitRange + 1 truncated, so 2.6
			// gives 3 by 3, and the distance check below trims it to the real range.
			owner.EOSWorld.GetPlaceablesInArea((int)hitCenter.x, (int)hitCenter.y, (int)hitRange + 1, (int)hitRange + 1, ref placeables);
			for (int m = 0; m < placeables.Length; m++)
			{
				if (placeables[m] == null)
				{
					break;
				}
				if (placeables[m].GetFactionID() != owner.factionID && !(Vector2.Distance(placeables[m].Middle, hitCenter) > hitRange))
				{
					offset = placeables[m].Middle - hitCenter;
					if (!owner.EOSWorld.collisionMap.raycastCollision(hitCenter.x, hitCenter.y, offset.x, offset.y, out hitDistance, out hitPoint, CollisionType.None))
					{
						for (int n = 0; n < DamageByType.Length; n++)
						{
							if (DamageByType[n] != 0)
							{
								placeables[m].receiveDamage((DamageType)(byte)n, GetDamageRange(DamageByType[n], (int)stats.damageRange, false), owner, true);
							}
						}
					}
				}
			}
			// The miss sound depends only on entity targets; hitting only placeables still counts
			// as a miss.
			if (targets.Count == 0)
			{
				if (missSound != null)
				{
					gc.system.sound.Play(missSound, hitCenter);
				}
			}
			else
			{
				if (hitSound != null)
				{
					gc.system.sound.Play(hitSound, hitCenter);
				}
				if (effectSound != null)
				{
					gc.system.sound.Play(effectSound, hitCenter);
				}
			}
		}
		// Re-applying the sheet on frame 5 readies the override for the next Fire.
		if (index == 5)
		{
			owner.SetWeaponOverride(mySheet, stats.fireRate);
		}
	}

	/// <summary>
	/// Reloading only releases the shot lock; there is nothing to refill.
	/// </summary>
	public override void OnReload()
	{
		reloading = false;
		endShotLock = true;
	}
}
