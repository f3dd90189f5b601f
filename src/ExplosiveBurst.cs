/*
 * Tool component that deals area damage instead of direct damage. On equip it only sets the AoE
 * power and sound. Each target hit or terrain collision deals explosive damage of rank times 1.35
 * to players and creatures within radius 6 of the projectile, and shows a blast indicator there.
 */
using UnityEngine;
[SingletonSet("ToolComponents","ExplosiveBurst")]
public class ExplosiveBurst : ToolComponent
{

	public override string[] BlackList {
		get {
			return new string[0];
		}
	}
    public override string GetName(int rank)
    {
        return "Splash Damage (1.25x)";
    }

    public override string GetDescription(int rank)
    {
		return "Projectile deals "+(int)(rank*1.35f)+" area of effect damage in a small area, all of which is explosive";
	}

    public override void OnEquipped(ToolComponentData data)
    {
		AoEComponentPower = 1*data.rank;
        AoEComponentSound = "explosive";
    }

    public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
    {

			ApplyDamage(projectile,data);
    }
		
    public override void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result)
    {
			ApplyDamage(projectile,data);
        base.OnCollideTerrain(data, projectile, result);
    }

    public override void OnProjectileCheck(ToolComponentData data, nProjectile projectile, Entity check)
    {
        base.OnProjectileCheck(data, projectile, check);
    }
	
	public void ApplyDamage(nProjectile Myprojectile, ToolComponentData Mydata)
	{
		// Entities are collected into a 64-slot buffer, and slots left null are skipped below.
		Entity[] entitiesA = new Entity[64];
		Myprojectile.currentWorld.getEntitiesInRange(Myprojectile.pos ,6, null, ref entitiesA);

		// The indicator radius of 6 matches the search radius passed above.
		BlastIndicator.SetIndicator(6,Myprojectile.pos.x,Myprojectile.pos.y,(EdgeDynamicWorld)Myprojectile.currentWorld,0,-1);

		foreach (Entity entity in entitiesA) {
				if (entity == null)
				{
					continue;
				}

				// Only players and creatures take damage; other entity types in range are ignored.
				if (entity.entityTypeID == EntityType.Player || entity.entityTypeID == EntityType.Creature) {
				((EoSEntity)entity).receiveDamage(DamageType.Explosive, (int)(Mydata.rank*1.35f), (Entity)Mydata.owner, DamageInfo.None, true);
			} else {
				continue;
			}
		}
	}
}
