/*
 * Holds projectile settings. ProjectileConfig is a plain serializable bundle of launch values, and
 * ProjectileData loads a projectile definition from JSON through its TangibleData base. The
 * constructor reads each key from rootJson. Where a getter returns false for a key, the
 * constructor writes a fixed default. Collision fields are not read from JSON at all and are
 * always set to no collision.
 */
using LitJson;
using System;
using UnityEngine;

[System.Serializable]
public class ProjectileConfig
{
	public Vector2 position		= Vector2.zero;
	public Vector2 muzzleForward= Vector2.zero;

	public float fireSpeed;
	public float maxLifeTime;

	public float brightness;
	public float lightRadius;

    public int damageRange;

    public int AoEDamage;

    public Entity target;

    public int tileDamage;
}

[Factory("Tangibles", "projectile")]
[Serializable]
public class ProjectileData : TangibleData
{

    public AnimationInfo[] animations;
	public string sprite;
	public Vector2 animFrames;

	public string impactSound = String.Empty;

	public string impactFX;
    public string bounceSound = String.Empty;

	public Vector2 colliderSize;
    public Vector2 baseImpactSize;
	public int impactFrames;

	public bool terrainCollide		= true;
    public bool energyDrain = false;

	public float nearEntityRange	= 1f;
	public bool killOnTerrainCollide= true;
    public bool inheritOwnerVelocity = true;

    public CollisionType mask;
    public CollisionType checkAgianst;
    public Collides collides;


    //Bounce/gravity stuff
    public float bounciness;
    public float minBounceVelocity;
    public float gravityFactor;

    public bool damageSourceNull;
    public float maxLife;
    public bool killOnContact = true;

    //Particle effect on contact
    public string effectOnHit = String.Empty;

    //the deployable if the projectile hits a tile (i.e. spike pits, mortar craters, glue balls, etc)
    public string deployableOnHit = String.Empty;

	/// <summary>
	/// Field initializers run before this body, and the body then overwrites them. A default
	/// therefore only holds where a getter's false result is checked and reassigned here.
	/// </summary>
	public ProjectileData(JsonData data) : base(data)
	{
		getAnimations(rootJson,	 "animations", out animations);
		getString(rootJson,		 "sprite", out sprite);
		getVector2(rootJson,	 "animFrames", out animFrames);
		getString(rootJson,		"impactFX", out impactFX);
		// The JSON key "size" fills colliderSize.
		getVector2(rootJson,	"size", out colliderSize);
		if (!getVector2(rootJson, "baseImpactSize", out baseImpactSize))
		{
			// When the key is absent, the impact sprite defaults to 32 by 32, and impactFrames
			// below defaults to 4.
			baseImpactSize = new Vector2(32, 32);
		}
		if (!getInt(rootJson, "impactFrames", out impactFrames))
		{
			impactFrames = 4;
		}
		// A missing impactSound or bounceSound gets no fallback here. An out argument is always
		// assigned, so the String.Empty initializers are replaced by whatever getString writes.
		getString(rootJson,		"impactSound", out impactSound);
		getString(rootJson , "bounceSound" , out bounceSound);

		if (!getBoolean(rootJson, "terrainCollide", out terrainCollide))
		{
			terrainCollide = true;
		}

        if (!getBoolean(rootJson, "energyDrain", out energyDrain))
        {
            energyDrain = false;
        }

        if (!getFloat(rootJson, "nearEntityRange", out nearEntityRange))
        {
            nearEntityRange = 1f;
        }

        if (!getBoolean(rootJson, "killOnTerrainCollide", out killOnTerrainCollide))
        {
            killOnTerrainCollide = true;
        }

        // These three values are fixed regardless of the JSON, so every loaded projectile starts
        // with no collision mask, no check set and Collides.Never.
        mask = CollisionType.None;
        checkAgianst = CollisionType.None;
        collides = Collides.Never;

        if (!getFloat(rootJson, "bounciness", out bounciness))
        {
            bounciness = 0;
        }

        if (!getFloat(rootJson, "maxLife", out maxLife))
        {
            // Absent values default as follows: maxLife to 0.5, minBounceVelocity to 40, and
            // bounciness and gravityFactor to 0.
            maxLife = 0.5f;
        }

        if (!getFloat(rootJson, "minBounceVelocity", out minBounceVelocity))
        {
            minBounceVelocity = 40;
        }

        if (!getFloat(rootJson, "gravityFactor", out gravityFactor))
        {
            gravityFactor = 0;
        }

        if (!getString(rootJson, "effectOnHit", out effectOnHit))
        {
            effectOnHit = string.Empty;
        }

        if (!getBoolean(rootJson, "inheritOwnerVelocity", out inheritOwnerVelocity))
        {
            inheritOwnerVelocity = true;
        }

        if (!getBoolean(rootJson, "damageSourceNull", out damageSourceNull))
        {
            damageSourceNull = false;
        }

        if (!getBoolean(rootJson, "killOnContact", out killOnContact))
        {
            killOnContact = true;
        }

        if (!getString(rootJson, "deployableOnHit", out deployableOnHit))
        {
            deployableOnHit = String.Empty;
        }

        
    }
}
