/// <summary>
/// A tool component that deals toxic area damage of rank * 1.35, truncated, to players and
/// creatures within 6 units wherever its projectile hits an entity or terrain. It also shows a
/// blast indicator with the same radius.
/// </summary>
[SingletonSet("ToolComponents", "ToxicBurst")]
public class ToxicBurst : ToolComponent
{
    public override string[] BlackList { get { return new string[] { }; } }

    public override string GetName(int rank)
    {
        return "Toxic Burst";
    }

    public override void OnEquipped(ToolComponentData data)
    {
        AoEComponentPower = 1 * data.rank;
        AoEComponentSound = "dortario_toxic_burst";
    }

    public override string GetDescription(int rank)
    {
        return "Add " + (int)(rank * 1.35f) + " damage On Explosion";
    }
    public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
    {
        ApplyDamage(projectile, data);
    }

    public override void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result)
    {
        ApplyDamage(projectile, data);

        base.OnCollideTerrain(data, projectile, result);
    }

    public override void OnProjectileCheck(ToolComponentData data, nProjectile projectile, Entity check)
    {
        base.OnProjectileCheck(data, projectile, check);
    }

    public void ApplyDamage(nProjectile Myprojectile, ToolComponentData Mydata)
    {
        // A fresh 64-slot buffer is used for each call, and slots the range query leaves empty are
        // null and skipped. Example: rank 5 deals 6.75, cast to 6, to each player or creature
        // found.
        Entity[] targetList = new Entity[64];
        Myprojectile.currentWorld.getEntitiesInRange(Myprojectile.pos, 6.0f, null, ref targetList);

        BlastIndicator.SetIndicator(6, Myprojectile.pos.x, Myprojectile.pos.y, (EdgeDynamicWorld)Myprojectile.currentWorld, 0, -1);
        foreach (Entity entity in targetList)
        {
            if (entity == null)
                continue;

            // Only players and creatures take damage; other entity types are passed over.
            if (entity.entityTypeID == (byte)EntityType.Player || entity.entityTypeID == (byte)EntityType.Creature)
            {
                ((EoSEntity)entity).receiveDamage(DamageType.Toxic, (int)(Mydata.rank * 1.35f), Mydata.owner,
                    DamageInfo.None, true);
            }
            else
            {
                continue;
            }
        }
    }
}
