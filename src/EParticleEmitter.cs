/// <summary>
/// Spawns particles at a configurable rate around a point, copying its spawn parameters from a
/// ParticleEmitterData and asking the owning EParticleManager for pooled particles on each update.
/// The constructor copies the data and takes a per-instance ID from a static counter. Update
/// measures elapsed time or takes the manager's delta, and accumulates fractional spawns between
/// frames. It then sets up each new particle with a randomised direction, speed, colour, rotation,
/// scale, lifetime and offset, each drawn around a mean by RandMV. A positive emitterLife counts
/// down and disables the emitter at zero, and Reset and ChangeSprite let a disabled emitter be
/// reused.
/// </summary>
public class EParticleEmitter {
	/// <summary>
	/// One generator shared by every emitter instance for all randomised spawn values and frame
	/// picks.
	/// </summary>
	private static System.Random	rand = new System.Random();

	/// <summary>
	/// Seconds left before Update disables the emitter; a value of zero or less is never counted
	/// down, so the emitter then runs until Enabled is cleared from outside.
	/// </summary>
	public float emitterLife {get;set;}
	public UnityEngine.Vector2 position {get;set;}
	/// <summary>
	/// Particles per second. Each Var field here is a half-width passed to RandMV, so the value
	/// used is drawn from mean minus Var to mean plus Var.
	/// </summary>
	public float spawnRate {get;set;}
	public float spawnRateVar {get;set;}
	public float spawnSpeed {get;set;}
	public float spawnSpeedVar {get;set;}
	public float spawnDirection {get;set;}
	public float spawnDirectionVar {get;set;}
	public float spawnRotation {get;set;}
	public float spawnRotationVar {get;set;}
	public float deltaRotation {get;set;}
	public float deltaRotationVar {get;set;}
	public UnityEngine.Vector2 acceleration {get;set;}
	public UnityEngine.Color colorMin {get;set;}
	public UnityEngine.Color colorMax {get;set;}
	public float spawnAlpha {get;set;}
	public float deathAlpha {get;set;}
	public float lifeTime {get;set;}
	public float lifeTimeVar {get;set;}
	public float scale {get;set;}
	public float scaleVar {get;set;}
	public float deltaScale {get;set;}
	/// <summary>
	/// Distance from position at which a particle appears, along a random direction from
	/// RandomExtensions.Direction.
	/// </summary>
	public float spawnRange;
	public float spawnRangeVar;
	public Image image;
	private static int nextID;
	/// <summary>
	/// Passed to CreateParticle and Init so each particle carries the ID of the emitter that made
	/// it.
	/// </summary>
	private int	ID;

	public virtual bool Enabled {get;set;}
	public bool physics;
	public float bounciness;
	public float minBounceVelocity;
	public float gravity;
	public float friction;
	private float SpawnRemainder; // Particle spawn tracker.
	public UnityEngine.Vector2 physicsSize;
	public ParticleAnimationType particleAnimationType;
	public UnityEngine.Vector2 animationFrames;
	public int[] frameIndexes;
	public UnityEngine.Color32 particleLight;
	/// <summary>
	/// A value of 0 makes the next Update only record the current time and emit nothing;
	/// CreateGibEmitter sets it to 0 to restart a reused emitter.
	/// </summary>
	public double lastTime; // For the delta.
	private EParticleManager manager;

	public EParticleEmitter(UnityEngine.Vector2 position, EParticleManager manager, ParticleEmitterData emitterData) {
		// On null data an error is logged and construction stops before any field is set, so ID,
		// image and manager stay at their defaults.
		if(emitterData == null) {
			UnityEngine.Debug.LogError(f.S.A.jn(-1639542807));
			return;
		}

		// Post-increment: the first emitter gets 0, which is also the ID the manager gives to
		// loose particles from SpawnParticals.
		this.ID = EParticleEmitter.nextID++;

		this.position = position;
		this.spawnRate = emitterData.spawnRate;
		this.spawnRateVar = emitterData.spawnRateVar;
		this.emitterLife = emitterData.emitterLife;
		this.spawnSpeed = emitterData.spawnSpeed;
		this.spawnSpeedVar = emitterData.spawnSpeedVar;
		this.spawnDirection = emitterData.spawnDirection;
		this.spawnDirectionVar = emitterData.spawnDirectionVar;
		this.spawnRotation = emitterData.spawnRotation;
		this.spawnRotationVar = emitterData.spawnRotationVar;
		this.deltaRotation = emitterData.deltaRotation;
		this.deltaRotationVar = emitterData.deltaRotationVar;
		this.acceleration = emitterData.acceleration;
		this.colorMin = emitterData.colorMin;
		this.colorMax = emitterData.colorMax;
		this.spawnAlpha = emitterData.spawnAlpha;
		this.deathAlpha = emitterData.deathAlpha;
		this.lifeTime = emitterData.lifeTime;
		this.lifeTimeVar = emitterData.lifeTimeVar;
		this.scale = emitterData.scale;
		this.scaleVar = emitterData.scaleVar;
		this.deltaScale = emitterData.deltaScale;
		this.physics = emitterData.physicsSimulated;
		this.bounciness = emitterData.bounciness;
		this.minBounceVelocity = emitterData.minBounceVelocity;
		this.gravity = emitterData.gravity;
		this.physicsSize = emitterData.physicsSize;
		this.spawnRange = emitterData.spawnRange;
		this.spawnRangeVar = emitterData.spawnRangeVar;
		// A fresh Image per emitter; the manager uses the particle's Image as the dictionary key
		// that groups particles for drawing.
		this.image = new Image(emitterData.sprite, emitterData.shader);

		this.particleAnimationType = emitterData.particleAnimationType;
		this.animationFrames = emitterData.animationFrames;
		this.frameIndexes = emitterData.frameIndexes;
		this.particleLight = emitterData.particleLight;
		this.friction = emitterData.friction;
		this.manager = manager;
	}

	/// <summary>
	/// preDelta lets the manager pass its own frame delta; 0 means measure from lastTime instead.
	/// The same delta drives spawning and the emitterLife countdown.
	/// </summary>
	public void Update(float preDelta = 0) {
		if(lastTime == 0.0f) {
			lastTime = Timer.time;
			return; // We can't do a delta if this is the first frame.
		}

		float Delta = 0f;
		if(preDelta == 0) {
			Delta = (float)(Timer.time - lastTime);
		} else {
			Delta = preDelta;
		}
		// Fractional spawns carry over between frames. Example: rate 30, variation 0 and Delta
		// 0.05 give 1.5, so one particle spawns now and 0.5 is kept, and the next equal frame
		// spawns two.
		float SpawnCount = SpawnRemainder + RandMV(this.spawnRate, this.spawnRateVar) * Delta;
		int SCount = (int)SpawnCount; // Gets the integer value.
		SpawnRemainder = SpawnCount - SCount; //Gets the remainder value.

		// Post-decrement runs the body exactly SCount times.
		while(SCount-- > 0) { // Tiny bit of a confusing loop.

			// Sees if the emitter is still enabled (in case it was disabled from another emitter.)
			if(!Enabled) {
				return;
			}

				// The manager returns null once its particle cap is reached.
				EParticle NewParticle = manager.CreateParticle(ID); // Generates a new particle.
	
				if(NewParticle != null) {
					float Direction = RandMV(this.spawnDirection, this.spawnDirectionVar);
					UnityEngine.Vector2 Velocity = UnityEngine.Vector2.zero; 
					// Direction is in degrees, with 0 along +x and 90 along +y; the unit vector is
					// then scaled by a randomised speed.
					Velocity.x = UnityEngine.Mathf.Cos(Direction * UnityEngine.Mathf.Deg2Rad);
					Velocity.y = UnityEngine.Mathf.Sin(Direction * UnityEngine.Mathf.Deg2Rad);
					Velocity *= RandMV(this.spawnSpeed, this.spawnSpeedVar);
					// One random factor interpolates every channel, alpha included, so each colour
					// lies on the line between colorMin and colorMax.
					UnityEngine.Color Color = UnityEngine.Color.Lerp(this.colorMin, this.colorMax, (float)rand.NextDouble());
					NewParticle.physics = this.physics;
					// Bounce values are copied only for physics particles; a particle taken from
					// the pool otherwise keeps the bounce values it held before.
					if(this.physics) {
						NewParticle.bounciness = this.bounciness;
						NewParticle.minBounceVelocity = this.minBounceVelocity;
					}
					NewParticle.gravity = this.gravity;
					NewParticle.animationFrames = animationFrames;
		
					NewParticle.friction = this.friction;
					NewParticle.physicsSize = this.physicsSize;

					NewParticle.roll = RandMV(this.spawnRotation, this.spawnRotationVar);
					NewParticle.deltaRoll = RandMV(this.deltaRotation, this.deltaRotationVar);

					// RandomFrame fixes one frame picked from frameIndexes, which must then hold
					// at least one entry; -1 tells Draw to step frames with the particle's age.
					if(this.particleAnimationType == ParticleAnimationType.RandomFrame) {
						NewParticle.setAnimationFrame = frameIndexes[rand.Next(0, frameIndexes.Length)];
					} else {
						NewParticle.setAnimationFrame = -1;
					}
					
					// The offset is a random direction scaled by RandMV(spawnRange, spawnRangeVar)
					// and then added to the emitter position.
					UnityEngine.Vector2 Position = RandomExtensions.Direction(rand) * RandMV(this.spawnRange, this.spawnRangeVar);
					Position += this.position;
					
					// Creation time comes from gc.system.Time, the clock the manager compares
					// against to expire particles, while the spawn delta comes from Timer.time.
					NewParticle.Init(Position, 
					                 Velocity, 
					                 this.acceleration, 
					                 Color, 
					                 this.spawnAlpha, 
					                 this.deathAlpha,
					                 NewParticle.roll, 
					                 NewParticle.deltaRoll,
					                 RandMV(this.scale, this.scaleVar), 
					                 this.deltaScale, 
					                 RandMV(this.lifeTime, this.lifeTimeVar),
					                 (float)gc.system.Time,
					                 ID,
					              	 image);
				} else {
					// When the manager refuses, the loop ends for this frame and the rest of this
					// frame's count is dropped rather than carried over.
					SCount = 0;
				}
		}

		// Emitters with emitterLife at or below zero skip the countdown entirely.
		if(emitterLife > 0.0f) {
			emitterLife -= Delta;
			if(emitterLife <= 0) {
				// Clamped so the value never goes below zero.
				emitterLife = 0;
				Enabled = false;
			}
		}

		// Caches the time for the next frame.
		lastTime = Timer.time;
	}

	/// <summary>
	/// Uniform in [mean - variation, mean + variation): for example mean 10 and variation 2 give
	/// values from 8 up to just under 12.
	/// </summary>
	protected float RandMV(float mean, float variation) {
		return mean + (float)(rand.NextDouble() * 2d * variation - variation);
	}
	
	/// <summary>
	/// Only position, emitterLife, the two lifetime fields and the image are refreshed; every other
	/// spawn parameter keeps its value from construction.
	/// </summary>
	public void Reset(UnityEngine.Vector2 position, ParticleEmitterData emitterData, string spriteString) {

		this.position = position;
		this.emitterLife = emitterData.emitterLife;
		this.lifeTime = emitterData.lifeTime;
		this.lifeTimeVar = emitterData.lifeTimeVar;
		this.image = new Image(spriteString, emitterData.shader);
	}

	public void ChangeSprite(string spriteString) {
		// Only the sprite changes; the current image's shader is kept.
		this.image = new Image(spriteString, this.image.shader);
	}
}
