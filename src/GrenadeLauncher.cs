/*
 * Grenade-launching tool built on ComponentBasedTool. OnEquip adds tool data to projectile
 * lifetime, knockback, proximity fuse and velocity and sets the area blast and light. Fire spawns
 * a projectile only for the local player's own weapon, and client players also send the shot over
 * the network. FireSpecial creates the bouncing grenade and gives it the proximity range read at
 * equip time.
 */
using UnityEngine;

[FactoryAttribute("Tools", "GrenadeLauncher")]
public class GrenadeLauncher : ComponentBasedTool
{
	private float proximityFuse;

	public override void OnEquip ()
	{
		base.OnEquip();
		
		// Added to the lifetime set by the base equip, not a replacement for it.
		projectileLifeTime += data.projectileLife;

		// A knockback or velocity of 0 in the data means unset, so they default to 10 and 30.
		if (data.KnockBack != 0)
			KnockBack = data.KnockBack;
		else
			KnockBack = 10;

		proximityFuse = data.GetCustomFloat("ProxFuse");
		projectileVelocity = data.GetCustomInt("velocity");

		if(projectileVelocity == 0)
			projectileVelocity = 30;


		projectileConfig.areaRange = 7f;
		projectileConfig.lightBrightness = 1f;
		projectileConfig.lightRadius = 8;
		projectileConfig.showAreaBlast = true;
	}
	
	protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
	{
		CheckAmmoEnergy(muzzlePosition);

		// CheckAmmoEnergy runs first, and it decides the firing state checked here.
		if (isFiring)
		{
			PlayStartSound();

			toolRenderer.Fire();
			
			if (owner != null && EGame.i.getLocalPlayer() == owner)
			{
				Vector2 muzzlePos = muzzlePosition;
				bool muzzleVisible = true;
				
				// When the space in front of the muzzle is blocked, the grenade spawns from a
				// point pulled back by the muzzle offset and is marked not visible, so it does not
				// start inside a wall.
				if(IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward) == false)
				{
					muzzlePos = muzzlePosition - muzzleForward * toolRenderer.muzzle.x;
					muzzleVisible = false;
				}
				
				// Direct and area damage each get their own roll from the same damage and range
				// stats.
				projectileConfig.healthDamageAmount = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);
				projectileConfig.areaHealthDamage = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);
				
				FireSpecial(muzzlePos, muzzleForward, muzzleVisible, null);
				
				if(gc.net.IsClient && owner.entityTypeID == (int) EntityType.Player)
				{
					((PlayerEntity) owner).Network.FireSpecialWeapon(muzzlePos, muzzleForward, muzzleVisible, null);
				}
			}
		}
	}

	public override void FireSpecial (Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
	{
		Vector2 muzzleP;
		Vector2 muzzleDir;
		float noProjectileDist;
		nProjectile proj;

		muzzleP = muzzlePosition;
		muzzleDir = muzzleForward;
		// A hidden spawn uses a distance of 0.5 instead of 0 when the projectile is created.
		noProjectileDist = visible? 0 : 0.5f;

		proj = CreateProjectile(muzzleP, muzzleDir, noProjectileDist);
		
		// The proximity fuse is handed to the projectile as its near-entity range.
		proj.nearEntityRange = proximityFuse;
		proj.minBouceVelocity = 0.05f;
		proj.bounciness = 0.55f;
	}
}
