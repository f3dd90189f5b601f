/*
 * Defines a thrown grenade tool. Its projectile sticks where it hits terrain and then pulses an
 * area effect on a timer until its ground lifetime runs out. OnEquip reads radius, pulse interval,
 * ground life and velocity from custom data, using fixed defaults wherever a value is zero. Fire
 * acts only for the local owner. It sets direct hit damage to zero so all damage comes from the
 * area effect, and on a client it forwards the shot over the network. Landing sets customInt to 1,
 * which OnProjectileUpdate checks before pulsing.
 */
using UnityEngine;


[Factory("Tools", "PulseGrenade")]
public class PulseGrenade : ComponentBasedTool
{
	#region Variables

	private int pulseRange;
	private float pulseTimer;
	private int groundLife;

	private string explosionSound = string.Empty;

	#endregion



	#region unityMethods

	public override void OnEquip()
	{
		base.OnEquip();

		if (this.data.KnockBack != 0)
		{
			this.KnockBack = this.data.KnockBack;
		}

		else
		{
			this.KnockBack = 10f;
		}

		this.projectileLifeTime += data.projectileLife;

		this.pulseRange = data.GetCustomInt("radius");


		// Zero means unset, so each setting gets its own default.
		if (this.pulseRange == 0)
		{
			pulseRange = 10;
		}

		this.pulseTimer = data.GetCustomFloat("duration");


		if (this.pulseTimer == 0)
		{
			pulseTimer = 5f;
		}

		this.groundLife = data.GetCustomInt("groundlife");


		if (this.groundLife == 0)
		{
			groundLife = 30;
		}

		this.projectileVelocity = data.GetCustomInt("velocity");

		if (this.projectileVelocity == 0f)
		{
			projectileVelocity = 35f;
		}

		projectileConfig.areaRange = pulseRange;
		projectileConfig.showAreaBlast = true;
		projectileConfig.destoryOnTerrainCollide = false;
		projectileConfig.lightBrightness = 1f;
		projectileConfig.lightRadius = 5f;

		this.explosionSound = data.GetCustomString("explosionSound");


	}

	protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
	{
		CheckAmmoEnergy(muzzlePosition);

		if (this.isFiring)
		{
			this.PlayStartSound();
			this.toolRenderer.Fire();

			if (this.owner != null && EGame.i.getLocalPlayer() == this.owner)
			{
				Vector2 muzzle = muzzlePosition;
				bool visible = true;

				// If the space in front of the muzzle is blocked, the projectile starts behind the
				// muzzle, pulled back by the renderer's muzzle offset, and is marked not visible.
				if (!this.IsWeaponAreaClear(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
				{
					muzzle = muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x;
					visible = false;

				}

				projectileConfig.healthDamageAmount = 0;
				projectileConfig.areaHealthDamage = this.GetDamageRange((int) this.stats.damage, (int) this.stats.damageRange, true);
				this.FireSpecial(muzzle, muzzleForward, visible, (EoSEntity)null);

				if (gc.net.IsClient && this.owner.entityTypeID == (byte)EntityType.Player)
				{
					((PlayerEntity)this.owner).Network.FireSpecialWeapon(muzzle, muzzleForward, visible, (EoSEntity) null);
				}
			}
		}
	}

	public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
	{
		float visTime;

		// A hidden projectile passes 0.5 to CreateProjectile instead of 0.
		if (visible)
		{
			visTime = 0.0f;
		}

		else
		{
			visTime = 0.5f;
		}

		nProjectile proj = base.CreateProjectile(muzzlePosition, muzzleForward, visTime);

	}

	protected override void OnProjectileCollideTerrain(nProjectile projectile)
	{
		// Stopping motion, gravity and size leaves the projectile fixed where it landed. The
		// custom timer starts the first pulse countdown, and the expire timer limits how long it
		// stays on the ground.
		projectile.accel = Vector2.zero;
		projectile.vel = Vector2.zero;
		projectile.gravityFactor = 0;
		projectile.customInt = 1;
		projectile.customTimer.set(pulseTimer);
		projectile.expireLifeTimer.set(groundLife);
		projectile.size = Vector2.zero;


		base.OnProjectileCollideTerrain(projectile);
	}

	protected override void OnProjectileUpdate(nProjectile projectile)
	{
		base.OnProjectileUpdate(projectile);
		// Only landed projectiles pulse. Resetting the timer sets up the next pulse, so the
		// defaults give a pulse about every 5 seconds during a 30-second ground life.
		if (projectile.customInt == 1 && projectile.customTimer.expired())
		{



			projectile.customTimer.reset();

			projectile.DoAreaEffect();


			if(explosionSound != string.Empty)
			{

				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(explosionSound), projectile.pos);
			}


		}

	}


	#endregion






}
