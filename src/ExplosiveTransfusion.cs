/*
 * Tool component that, on each target hit, deals explosive damage of rank times 1.35 (truncated)
 * to the target and heals the owner by the amount ResistDamage returns for that damage.
 */
using UnityEngine;

[SingletonSet("ToolComponents","ExplosiveTransfusion")]
public class ExplosiveTransfusion : ToolComponent
{

	public override string[] BlackList {
		get {
			return new string[0];
		}
	}

    public override string GetName(int rank)
    {
        return "just a mimic that runes this works";
    }

    public override string GetDescription(int rank)
    {
		return "Projectile deals "+(int)(rank*1.35f)+" damage, is highly explosive, and draws it back as health when hitting entity targets, +51.9% heat over time";
	}

    public override void OnEquipped(ToolComponentData data)
    {
				ComponentPower = 1*data.rank;
        ComponentSound = "explosive";
    }

    public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
    {
        ((EoSEntity)target).receiveDamage(DamageType.Explosive, (int)(data.rank*1.35f), (Entity)data.owner, DamageInfo.None, true);
        // The heal comes from ResistDamage with the same type and amount, for example 13 at rank
        // 10, and not from the damage call.
        int healBack = target.ResistDamage(DamageType.Explosive,(int)(data.rank*1.35f));
        data.owner.receiveHeal(healBack,(Entity)data.owner);
    }
}
