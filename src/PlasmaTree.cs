/*
 * Stationary creature that spawns orb creatures at its own position and hands them its current
 * target. Init reads OrbNumber and OrbType from custom data before looking up the orb data, so a
 * custom orb type takes effect. It starts the PlasmaIdle state only when not a client.
 */
using Lidgren.Network;
using Jurassic.Library;
using UnityEngine;

[FactoryAttribute("Creatures", "PlasmaTree")]
public class PlasmaTree : BaseCreature
{
	public CreatureData orbData;
	public int orbNumber;
	public int orbNumberCheck = 5;
	public float hateStorage;
	public Timer fireTimer = new Timer(1.0);
	public Timer plasmaCoolDown = new Timer(5.0);
	public string orbProjectile = "ProjPlasmaBall";

	public override void BaseCreature_OnInit()
	{
		targetFactionID = (int)Faction.Enemy;

		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.gravityFactor = 1f;
		// A maximum x speed of zero keeps the tree in place while gravity still applies.
		scriptedEntity.maxVel = new Vector2(0f, 20f);
		aggroIndicatorOffset = new Vector2(0f, -1.5f);

		CustomTangibleLoad();

		scriptedEntity.maxHealth = CreatureData.Health;
		scriptedEntity.health = CreatureData.Health;

		// Saves the starting nearHate value.
		hateStorage = nearHate;
		orbData = EGame.i.getDatabase().getTangible<CreatureData>(orbProjectile);

		if (!gc.net.IsClient)
		{
			this.FSM.ChangeState(PlasmaIdle.i);
		}
	}



	public override void BaseCreature_recieveDamage(DamageType damageType, int amount, Entity from)
	{
		PlaySound(CreatureData.impactSound, true);
	}

	public override void BaseCreature_onKill()
	{
		PlaySound(CreatureData.deathSound, true);
	}

	public void CreateCreature()
	{
		// Without a target no orb is spawned.
		if (MostHated == null)
		{
			return;
		}

		Creature creature = EGame.i.getCreatureFactory().Create(orbData, scriptedEntity.currentWorld, scriptedEntity.pos.x, scriptedEntity.pos.y, false);
		// The spawned creature's script is cast to PlasmaTreeBall, so orbData must name a creature
		// built with that script.
		if (creature != null)
		{
			((PlasmaTreeBall)creature.script).SetMostHated(MostHated);
		}
	}
	
	
	//*******************************CUSTOMTANGIBLE************************************//

	public void CustomTangibleLoad()
	{
		// Missing keys fall back to five orbs and ProjPlasmaBall.
		CreatureData.customData.getInt("OrbNumber", out orbNumberCheck, 5);
		CreatureData.customData.getString("OrbType", out orbProjectile, "ProjPlasmaBall");
	}

	//*******************************CUSTOMTANGIBLE************************************//
}
