/*
 * Tool component registered as test, with an empty blacklist, the same name and description at
 * every rank, and empty equip and damage hooks.
 */
using UnityEngine;

[SingletonSetAttribute("ToolComponents", "test")]
public class testComponent : ToolComponent
{
	public override string[] BlackList {
		get {
			return new string[]{};
		}
	}

	public override string GetName(int rank)
    {
    	return "Test";
    }
    public override string GetDescription(int rank)
    {
    	return "Shoot one";
    }
    public override void OnEquipped(ToolComponentData data)
    {
    	
    }

    public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
    {
    }
}
