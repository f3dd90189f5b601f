/*
 * Tool component that adds a flat kinetic bonus to the tool's damage table when equipped, and does
 * nothing extra on hit or on terrain collision.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "Kinetic")]

public class Kinetic : ToolComponent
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
		return "Kinetic";
	}
	
	public override string GetDescription(int rank)
	{
		return "Adds " + (int)(rank * 1.35f) + "% Kinetic Damage";
	}
	
	public override void OnEquipped(ToolComponentData data)
	{
		ComponentPower = 1 * data.rank;
		ComponentSound = "DamageBonus";
		// The bonus is rank × 1.35 truncated, the same figure GetDescription shows, so rank 3 adds
		// 4 to slot 1 of DamageByType.
		data.tool.DamageByType[1] += (int)(data.rank * 1.35f);
	}
	
	public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
	{
	}
	
	override public void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result) 
	{		
		base.OnCollideTerrain(data, projectile, result);
		
	}
}
