/*
 * Floating orb creature that ignores terrain and gravity and moves by its navigator. Its life
 * length comes from the LifeTime custom value. Its start state and the PlasmaBallOnHitGlobal
 * global state are set only when not a client. The global state runs beside whichever state is
 * current.
 */
using Lidgren.Network;
using Jurassic.Library;
using UnityEngine;

[FactoryAttribute("Creatures", "PlasmaTreeBall")]
public class PlasmaTreeBall : BaseCreature
{
	public float lifeTime;
	public Timer applyEffectTimer = new Timer(2.0);
	public Timer lifeTimer = new Timer(4.0);
	public Timer trackBuffer = new Timer(1.2f);

	public override void BaseCreature_OnInit()
	{
		scriptedEntity.useNaviator = true;
		targetFactionID = (int)Faction.Enemy;

		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.ignoreTerrain = true;
		scriptedEntity.ignoreGravity = true;
		// getFloat returns false when LifeTime is absent, and then 2 seconds is used.
		if (!scriptedEntity.data.customData.getFloat("LifeTime", out lifeTime, lifeTime))
		{
			lifeTime = 2.0f;
		}
		lifeTimer.set(lifeTime);

		if (!gc.net.IsClient)
		{
			this.FSM.ChangeState(PlasmaBallStart.i);
			this.FSM.SetGlobalState(PlasmaBallOnHitGlobal.i);
		}

		SetAnimation("bounce");
		PlaySound("OrbMove", true);
		scriptedEntity.nav.mass = 3f;
		scriptedEntity.nav.maxSpeed = 2f;
	}

	public override void BaseCreature_onKill()
	{
		PlaySound("PlasamaOrbDeath", true);
	}

	//*****************************ONRECIEVEDAMAGE************************************//

	public override void BaseCreature_recieveDamage(DamageType damageType, int amount, Entity from)
	{
		PlaySound("PlasamaOrbSmack", true);
	}

	//*****************************ONRECIEVEDAMAGE************************************//

	public void KillMe()
	{
		scriptedEntity.kill();
	}
}
