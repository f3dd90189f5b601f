/*
 * Tool component that lets projectiles bounce off terrain up to a rank-based limit. On a
 * projectile's first update it sets bounciness and stores a bounce counter under "bouncing-ammo"
 * in the projectile's custom data. Each terrain hit then increments that counter and keeps the
 * projectile alive until the limit is reached; after that the tool's projectileTerrainKill flag is
 * set back to true.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "Bouncing")]
public class Bouncing : ToolComponent
{
    public override string[] BlackList
    {
        get
        {
            //leave this empty to allow this to only boost against stats
            return new string[] { };
        }
    }

    public override string GetName(int rank)
    {
        return "Bouncing";
    }

    public override string GetDescription(int rank)
    {
        string description =
            "Adds bounciness to the ammo:\n"
            + "+Extra Bounce: " + (int)(rank * 1.35f)
            + "\nAdds Spark Trail";
        return description;
    }

    public override void OnUnequipped(ToolComponentData data)
    {
        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        // Power scales linearly with rank; for example, rank 3 gives 3.
        ComponentPower = 1 * data.rank;

        ComponentSound = "Sounds/SFX/energySteal";
    }

    public override void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result)
    {
        int bounces = 0;
        // The limit is rank × 1.35, truncated: rank 2 allows 2 bounces and rank 4 allows 5.
        int bo = (int)(data.rank * 1.35f);
        // A projectile that has not yet run an update has no counter, and the terrain-kill flag is
        // left as it was.
        if (projectile.customData.contains("bouncing-ammo"))
        {
            projectile.customData.get("bouncing-ammo", out bounces);
            if (bounces < bo)
            {
                bounces++;
                projectile.customData.set("bouncing-ammo", bounces);
                // projectileTerrainKill lives on the tool, not the projectile, so it holds the
                // result for whichever projectile hit terrain last.
                data.tool.projectileTerrainKill = false;
            }
            else
            {
                data.tool.projectileTerrainKill = true;
            }
        }    
        
        base.OnCollideTerrain(data, projectile, result);
    }

    public override void OnProjectileCheck(ToolComponentData data, nProjectile projectile, Entity check)
    {
        base.OnProjectileCheck(data, projectile, check);
    }

    public override void OnUpdateProjectile(ToolComponentData data, nProjectile projectile)
    {
        int bounces = 0;
        if (!projectile.customData.contains("bouncing-ammo"))
        {
            // Guarded by the custom-data key, so later updates do not reset bounciness or the
            // counter.
            projectile.bounciness = 1f;
            projectile.minBouceVelocity = 0.25f;
            projectile.customData.add("bouncing-ammo", bounces);
        }
        base.OnUpdateProjectile(data, projectile);
    }
}
