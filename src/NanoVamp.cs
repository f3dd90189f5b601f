/*
 * Makes a tool component that heals the owner by a share of the damage the tool deals. The share
 * is rank * 1.35 percent, and it is applied to each damage type separately after the target's
 * resistance.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "NanoVamp")]
public class NanoVamp : ToolComponent
{
    public override string[] BlackList { get { return new string[] { }; } }

    public override string GetName(int rank)
    {
        return "Nano Vamp ";
    }

    public override string GetDescription(int rank)
    {
        // At rank 10, 10 * 1.35 = 13.5 is truncated to 13, giving "+13% life on damage deal".
        return "+" + (int)(rank * 1.35f) + "% life on damage deal";
    }

    public override void OnEquipped(ToolComponentData data)
    {
        // Component power equals the rank.
        ComponentPower = 1 * data.rank;
        ComponentSound = "nv_sucking_sound_fx";
    }

    public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
    {
        //Works with all 4 damage types.
        int explosiveDamage = target.ResistDamage(DamageType.Explosive, data.tool.DamageByType[(int)DamageType.Explosive]);
        int thermalDamage = target.ResistDamage(DamageType.Thermal, data.tool.DamageByType[(int)DamageType.Thermal]);
        int toxicDamage = target.ResistDamage(DamageType.Toxic, data.tool.DamageByType[(int)DamageType.Toxic]);
        int kineticDamage = target.ResistDamage(DamageType.Kinetic, data.tool.DamageByType[(int)DamageType.Kinetic]);

        // Each heal is truncated to an int. At rank 4 the share is 5.4%, so 100 damage heals 5,
        // while 10 damage gives 0.54 and heals 0.
        if(explosiveDamage != 0)
            data.owner.receiveHeal((int)(explosiveDamage * (data.rank * 1.35f / 100)), data.owner);

        if (thermalDamage != 0)
            data.owner.receiveHeal((int)(thermalDamage * (data.rank * 1.35f / 100)), data.owner);

        if (toxicDamage != 0)
            data.owner.receiveHeal((int)(toxicDamage * (data.rank * 1.35f / 100)), data.owner);

        if (kineticDamage != 0)
            data.owner.receiveHeal((int)(kineticDamage * (data.rank * 1.35f / 100)), data.owner);
    }

    public override void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result)
    {
        base.OnCollideTerrain(data, projectile, result);
    }

    public void ApplyDamageTakeHealth(nProjectile Myprojectile , ToolComponentData Mydata)
    {
       
    }
}
