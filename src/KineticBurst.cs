/*
 * Tool component that makes every hit or terrain collision of a projectile deal kinetic damage to
 * players and creatures around the impact point. OnDamageTarget and OnCollideTerrain both call
 * ApplyDamage, which gathers entities within radius 6 of the projectile, shows a blast indicator
 * there and damages each qualifying entity by rank × 1.35, truncated.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "KineticBurst")]

public class KineticBurst : ToolComponent
{
	public override string[] BlackList 
	{
		get
		{
			return new string[0];
		}
	}
	
	public override string GetName(int rank)
	{
		return "Kinetic Burst";
	}
	
	public override string GetDescription(int rank)
	{
		return "Adds " + (int)(rank*1.35f) + "% Kinetic At Collision";
	}
	
	public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
	{
		ApplyDamage(projectile,data);
	}
	
	public override void OnEquipped(ToolComponentData data)
	{
		AoEComponentPower = 1 * data.rank;
		AoEComponentSound = "DamageBonus";
		
		base.OnEquipped(data);
	}

	override public void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result) 
	{		
		// Damage is applied before the base collision handling runs.
		ApplyDamage(projectile,data);
		
		base.OnCollideTerrain(data, projectile, result);
		
	}
	
	public override void OnProjectileCheck(ToolComponentData data, nProjectile projectile, Entity check) 
	{
		base.OnProjectileCheck(data, projectile, check);
	}
	
	public void ApplyDamage(nProjectile Myprojectile,ToolComponentData Mydata) 
	{
		// Fixed buffer of 64 slots for the range query; empty slots are skipped below.
		Entity[] entities = new Entity[ 64 ];
		Myprojectile.currentWorld.getEntitiesInRange( Myprojectile.pos, 6f, null, ref entities);
		BlastIndicator.SetIndicator(6,Myprojectile.pos.x,Myprojectile.pos.y,(EdgeDynamicWorld)Myprojectile.currentWorld);
		
		foreach(Entity entity in entities)//This will get all the entities in a given Area with a given Radius//
		{
			if (entity == null) continue;
			
			// Only players and creatures take damage; rank 5 deals (int)6.75 = 6, credited to the
			// component's owner.
			if (entity.entityTypeID == (byte)EntityType.Player ||entity.entityTypeID == (byte)EntityType.Creature )//Check if this is a player or a creature.//
			{
				((EoSEntity)entity).receiveDamage(DamageType.Kinetic, (int)(Mydata.rank*1.35f), Mydata.owner);
			}
		}
	}
}
