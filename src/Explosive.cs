/*
 * Tool component that, on equip, sets its power and sound and adds rank times 1.35 (truncated) to
 * the tool's explosive damage. It blacklists nothing and adds nothing on a hit.
 */
using UnityEngine;

[SingletonSet("ToolComponents","Explosive")]
public class Explosive : ToolComponent {

	public override string[] BlackList {
		get {
			return new string[0];
		}
	}

	public override string GetName (int rank)
	{
		return "High-Velocity Explosive Rounds (1.25x)";
	}
	
	public override string GetDescription (int rank)
	{
		return "Projectile deals "+(int)(rank*1.35f)+" combined damage, is highly explosive, +51.9% heat over time";
	}
	
	public override void OnEquipped(ToolComponentData data)
	{
		ComponentPower = 1*data.rank;
		ComponentSound = "explosive";
		// Example: rank 4 adds (int)5.4 = 5 explosive damage.
		data.tool.DamageByType[(int)DamageType.Explosive]+=(int)(data.rank*1.35f);
	}

	public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
	{
		
	}

	public override void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result)
	{
		base.OnCollideTerrain(data,projectile,result);
	}
}
