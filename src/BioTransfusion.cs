/*
 * Tool component that drains health on hit. For each damaged target it deals rank times 1.35,
 * truncated, as true damage, and heals the owner by what the target's ResistDamage returns for the
 * same amount as toxic damage. OnEquipped adds no stats, and the class's own terrain hook only
 * defers to the base class.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "BioTransfusion")]
public class BioTransfusion : ToolComponent
{
    public BioTransfusion()
    {
    }

    public override string[] BlackList
    {
        get
        {
            // Returns a new empty array on each call.
            string[] comps = { };
            return comps;
        }
    }

    public override string GetName(int rank)
    {
        return f.S.A.jn(-1639515473);
    }

    public override string GetDescription(int rank)
    {
        // For rank 4 the inserted number is 5, from 5.4 truncated.
        return f.S.A.jn(-1639515495) + (int)(rank * 1.35f) + f.S.A.jn(-1639515507);
    }

    public override void OnEquipped(ToolComponentData data)
    {
    }

    public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
    {
        // deal damage, add health
        ((EoSEntity)target).receiveDamage(DamageType.True, (int)(data.rank * 1.35f), data.owner, DamageInfo.None, true);
        // The heal comes from ResistDamage for toxic damage, not from the true damage dealt above.
        int heal =  target.ResistDamage(DamageType.Toxic, (int)(data.rank * 1.35f));
        data.owner.receiveHeal(heal, data.owner);
    }

    public override void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result)
    {
        base.OnCollideTerrain(data, projectile, result);
    }

    public void ApplyDamageTakeHealth(nProjectile Myprojectile, ToolComponentData Mydata)
    {
    }
}
