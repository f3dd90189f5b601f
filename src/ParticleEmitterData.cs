/*
 * Holds one particle emitter's settings read from JSON: spawn direction, rate, speed, rotation,
 * acceleration, color, alpha, lifetime, scale, physics, sprite, shader, animation frames and
 * light. Most settings pair a base value with a variance field. Keys that have a fallback get it
 * when missing; the rest keep whatever the getter writes.
 */
using UnityEngine;

[Factory("Tangibles", "particleEmitter")]
public class ParticleEmitterData : TangibleData {
	
	public float emitterLife;
    public float spawnDirection;
    public float spawnDirectionVar = 360;
    public float spawnRate;
    public float spawnRateVar;
    public float spawnSpeed;
    public float spawnSpeedVar;
    public float spawnRotation;
    public float spawnRotationVar;
    public float deltaRotation;
    public float deltaRotationVar;
    public Vector2 acceleration;
    public Color32 colorMin;
    public Color32 colorMax;
    public float spawnAlpha;
    public float deathAlpha;
    public float lifeTime;
    public float lifeTimeVar;
    public float scale;
    public float scaleVar;
    public float deltaScale;
    public bool physicsSimulated;
    public float bounciness;
    public float minBounceVelocity = 0.5f;
    public float gravity = 1f;
    public float spawnRange;
    public float spawnRangeVar;
    public string sprite;
    public string shader;
    public int[] frameIndexes = new int[0];

    public ParticleAnimationType particleAnimationType;

    public Vector2 animationFrames;

	public Vector2 physicsSize;

	public Color32 particleLight;

    public float friction;

    
    public ParticleEmitterData(LitJson.JsonData json) : base(json) {

        // Set before the null check, so an emitter built from null JSON still has 0.5 here, along
        // with the other initializer values: spawnDirectionVar 360, gravity 1 and an empty
        // frameIndexes.
        minBounceVelocity = 0.5f;

        // With null JSON the constructor stops here, so shader, sprite and the fallbacks below,
        // such as scale 1 and white colors, are not applied.
        if (json == null)
            return;

        if (!getString(json, "shader", out this.shader))
            this.shader = "Sprites/Default";

		// A missing emitterLife becomes -1.
		if (!getFloat(json, "emitterLife", out this.emitterLife))
            this.emitterLife = -1;

        getFloat(json, "spawnDirection", out this.spawnDirection);
		
		if (!getFloat(json, "spawnDirectionVar", out this.spawnDirectionVar))
			this.spawnDirectionVar = 360;

        getFloat(json, "spawnRate", out this.spawnRate);
        getFloat(json, "spawnRateVar", out this.spawnRateVar);

        getFloat(json, "spawnSpeed", out this.spawnSpeed);
        getFloat(json, "spawnSpeedVar", out this.spawnSpeedVar);

        getFloat(json, "spawnRotation", out this.spawnRotation);
        getFloat(json, "spawnRotationVar", out this.spawnRotationVar);

        getFloat(json, "deltaRotation", out this.deltaRotation);
        getFloat(json, "deltaRotationVar", out this.deltaRotationVar);

        getVector2(json, "acceleration", out this.acceleration);

        if (!getColor32(json, "colorMin", out this.colorMin))
            this.colorMin = Color.white;

        if (!getColor32(json, "colorMax", out this.colorMax))
            this.colorMax = Color.white;

        getFloat(json, "spawnAlpha", out this.spawnAlpha);
        getFloat(json, "deathAlpha", out this.deathAlpha);

        getFloat(json, "lifeTime", out this.lifeTime);
        getFloat(json, "lifeTimeVar", out this.lifeTimeVar);

		
        if (!getFloat(json, "scale", out this.scale))
            this.scale = 1;

        getFloat(json, "scaleVar", out this.scaleVar);
        getFloat(json, "deltaScale", out this.deltaScale);

        getBoolean(json, "physicsSimulated", out this.physicsSimulated);
        getFloat(json, "bounciness", out this.bounciness);

        if (!getFloat(json, "minBounceVelocity", out minBounceVelocity))
            minBounceVelocity = 0.5f;

        if (!getFloat(json, "gravity", out this.gravity))
            this.gravity = 1f;

        // The JSON key is collider_size, not physicsSize.
        getVector2(json, "collider_size", out this.physicsSize);
        
        getFloat(json, "spawnRange", out this.spawnRange);
        getFloat(json, "spawnRangeVar", out this.spawnRangeVar);

        getString(json, "sprite", out this.sprite);

        // A missing frame grid becomes one by one.
        if (!getVector2( json, "animationFrames", out this.animationFrames) )
            animationFrames = Vector2.one;

        getEnum<ParticleAnimationType>(json, "animationType", out this.particleAnimationType);

        // frameIndexes is replaced only when the key holds an array, with each element cast to
        // int. Any other value leaves the empty array from the initializer.
        if (json.Contains("frameIndexes") && json["frameIndexes"].IsArray)
        {
            LitJson.JsonData indexes = json["frameIndexes"];

            this.frameIndexes = new int[indexes.Count];

            for (int i = 0; i < this.frameIndexes.Length; i++)
            {
                this.frameIndexes[i] = (int)indexes[i];
            }
        }

        // particleLight and friction have no fallback value.
        getColor32(json, "particleLight", out this.particleLight);
        getFloat(json, "friction", out this.friction);
    }
}
