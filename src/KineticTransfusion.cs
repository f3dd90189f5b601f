/*
 * Tool component that deals extra kinetic damage to each target it hits and then heals its owner.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "KineticTransfusion")]

public class KineticTransfusion : ToolComponent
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
		return "Kinetic Transfusion";
	}
	
	public override string GetDescription(int rank)
	{
		return "Adds " + (int)(rank*1.35f) + "% Kinetic And Heals For % Kinetic Damage dealt";
	}
	
	public override void OnEquipped(ToolComponentData data)
	{
		ComponentPower = 1 * data.rank;
		ComponentSound = "DamageBonus";
	}
	
	public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
	{
		((EoSEntity)target).receiveDamage(DamageType.Kinetic, (int)(data.rank*1.35f), data.owner);
		// Rank 4 deals (int)5.4 = 5 kinetic damage; the owner is then healed by whatever
		// ResistDamage returns for that same amount on the target.
		int resisted = target.ResistDamage(DamageType.Kinetic, (int)(data.rank*1.35f));
		data.owner.receiveHeal(resisted, data.owner);
	}
}
