/*
 * Sets up a projectile launcher. Its projectiles fly at speed 30 with full gravity and skip the
 * damage, kill and terrain-kill checks. Their lifetime is extended by 40, and by
 * data.projectileLife when the tool is equipped.
 */
using UnityEngine;


[FactoryAttribute("Tools", "SonicLauncher")]
public class SonicLauncher : ComponentBasedTool {
	public SonicLauncher() {
		projectileVelocity = 30f;
		projectileCheckDamage = false;
		projectileCheckKill = false;
		projectileTerrainKill = false;
		projectileSettings.gravityFactor = 1.0f;
		projectileLifeTime = projectileLifeTime + 40f; 
	}

    public override void OnEquip()
    {

        // A knockback of 0 in the data means none was given, so 10 is used.
        if (data.KnockBack != 0)
        {
            KnockBack = data.KnockBack;
        }
        else
        {
            KnockBack = 10f;
        }
		projectileLifeTime += data.projectileLife;

        base.OnEquip();

    }

    protected override void OnProjectileCollideTerrain(nProjectile projectile)
    {
	}

	protected override void OnProjectileUpdate (nProjectile projectile){
	}

	protected override void OnProjectileKilled(nProjectile projectile)
    {
    }
}
