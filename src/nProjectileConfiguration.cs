/*
 * A plain settings bag for one projectile, with defaults set on the fields themselves: a 1x1 frame
 * grid, animation rates, and destruction both on hitting an entity and on hitting terrain.
 */
using UnityEngine;

/// <summary>
/// How an nProjectile looks, lights and hurts: callers fill one in and nProjectile.CreateProjectile keeps its own copy
/// </summary>
public class nProjectileConfiguration
{
    public string spriteSheet;
    public Vector2 animFrames = Vector2.one;
    public float fps = 0.1f;
    public Vector2 size;

    public string impactSprite;
    public int impactFrameCount;
    public float impactFps = 0.05f;
    public string impactSound;
    public Vector2 impactSpritePixelSize;

    public float lightBrightness;
    public float lightRadius;

    public DamageType damageType;
    public int healthDamageAmount;
    public int energyDamageAmount;
    public int healAmount;
    public float knockBackStrength;

    public float areaRange;
    public int areaHealthDamage;
    public int areaEnergyDamage;
    public int areaHealAmount;
    public bool showAreaBlast;

    public int tileDamage;
    public bool tileLoot;
    public string deployOnHit;

    public bool inhertOwnerVelocity;
    public bool ignorePlatforms;
    public bool destroyOnEntityHit = true;
    public bool destoryOnTerrainCollide = true;

    public static void CopyTo(ref nProjectileConfiguration from, ref nProjectileConfiguration to)
    {
        // The ref parameter lets a new shallow copy replace whatever the caller's variable held,
        // and the earlier target object is left unchanged; a null from throws
        // NullReferenceException.
        to = (nProjectileConfiguration)from.MemberwiseClone();
    }
}
