/*
 * A slow, bouncy, gravity-free creature hostile to the player faction. OnInit sets up collision,
 * physics and its projectile, and only on the non-client side starts the wander state. Every
 * update it checks a 5-second pulse to apply an area effect to nearby players. The attack state
 * calls Fire, which launches two projectiles from front and back points on the side facing the
 * target.
 */
using UnityEngine;

[FactoryAttribute("Creatures", "MassiveJelly")]
public class MassiveJelly : BaseCreature
{

	private ProjectileData projectileData;
	public Timer fireTimer = new Timer(1.5);
	public Timer effectPulse = new Timer(5);
	public string aoeEffect = "EffectMassiveJelly";
	
	public Timer moveLoopDelay = new Timer(1);

	public override void BaseCreature_OnInit ()
	{
		scriptedEntity.useNaviator = true;
		targetFactionID = (int) Faction.Player;
		projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("CreatureMassiveJelly");

		scriptedEntity.mask= CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.bounciness = 1.2f;
		scriptedEntity.minBouceVelocity = 0.1f;
		scriptedEntity.ignoreGravity = true;
		scriptedEntity.nav.mass = 5;
		scriptedEntity.nav.maxSpeed = 2;
		// Only the non-client side starts the state machine.
		if (!gc.net.IsClient) 
			this.FSM.ChangeState (MassiveJellyWander.i);
	}

	public override void BaseCreature_Update ()
	{
		if (effectPulse.expired())
		{
			ApplyAoEEffect();
			effectPulse.reset();
		}
	}

	public override void BaseCreature_OnHateChange (IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null)
		{
			PlaySound("Alarmed", true);
		}
	}
	
	public void ApplyAoEEffect()
	{
		AggroTarget[] targets = GetAggroTargets();
		
		foreach (AggroTarget target in targets)
		{
			
			if (target.target == null)
				continue;
			// Affects only targets within half the aggro range that belong to the player faction,
			// have an EoS entity and have the Player entity type.
			if (Vector2.Distance(target.target.GetPosition(), scriptedEntity.GetPosition()) < this.CreatureData.aggroRange / 2f && target.target.GetFactionID() == (int)Faction.Player && target.target.GetEoSEntity() != null)
			{
				EoSEntity eoa = (EoSEntity) target.target;
				if (eoa.entityTypeID == (int) EntityType.Player)
					eoa.ApplyEffect(aoeEffect, scriptedEntity);
			}
		}
	}
	
	public void Fire()
	{
		if (MostHated == null)
			return;

		Vector2 lightOffset = Vector2.zero;
		Vector2 front = Vector2.zero;
		Vector2 back = Vector2.zero;
		Vector2 middle = this.scriptedEntity.pos + (this.scriptedEntity.size/2);

		// The side is chosen from the target's x against pos.x, not the body centre; equal x uses
		// the left-side offsets. For example, target x 12 against pos.x 10 gives front = middle +
		// (0.875, 0.125) and muzzle direction (0.5, 0.5).
		if (MostHated.GetPosition().x > scriptedEntity.pos.x)
		{
			lightOffset = new Vector2(0.5f,0.5f);
			front =  middle + new Vector2(0.875f,0.125f); 
			back = middle + new Vector2(1.6875f, -0.0625f);
		}
		else 
		{
			lightOffset = new Vector2(-0.5f,0.5f);
			front =  middle + new Vector2(-1f,0.1875f); 
			back = middle + new Vector2(-2.125f, -0.0625f);
		}

		// Both shots share direction, speed 30, lifetime 1 and light settings; only the spawn
		// point differs.
		ProjectileConfig pConfig = new ProjectileConfig{
			position = front,
			muzzleForward = lightOffset,
			fireSpeed = 30,
			maxLifeTime = 1,
			brightness = 0.78f,
			lightRadius = 3,
		};

		FireProjectile(projectileData, pConfig);

		ProjectileConfig pConfig2 = new ProjectileConfig{
			position = back,
			muzzleForward = lightOffset,
			fireSpeed = 30,
			maxLifeTime = 1,
			brightness = 0.78f,
			lightRadius = 3,
		};
		
		FireProjectile(projectileData, pConfig2);
	}
}
