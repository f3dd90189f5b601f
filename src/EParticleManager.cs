/*
 * Owns every live particle: it hands particles out from a pool under a hard cap, advances their
 * motion, collision and fade each frame, returns expired ones to the pool, and draws them grouped
 * by image. Emitters call CreateParticle from their own Update, so Update first ticks the global
 * emitters and the enabled gib emitters with one shared delta, then simulates all particles in
 * usedParticles. A particle joins a per-image list in drawnParticles the first frame it is
 * simulated. Draw renders each list as one GL quad batch and drops image entries whose list has
 * emptied. SpawnParticals emits a one-off burst without any emitter.
 */
using System.Collections.Generic;

public class EParticleManager {
	private int						activeLights;
	private int						activeParticles;
	private int						maxLights 		= 10;
	/// <summary>
	/// Upper bound on activeParticles; the constructor replaces this default with its argument.
	/// </summary>
	private int 					maxParticles 	= 5000;
	private ParticleEmitterData		gibData;
	private System.Random			rand 			= new System.Random();
	
	/// <summary>
	/// Per-image draw lists: a particle joins one the first time Update sees it and leaves it when
	/// it expires.
	/// </summary>
	private Dictionary<Image, LinkedList<EParticle>> drawnParticles = new Dictionary<Image, LinkedList<EParticle>>();
	private LinkedList<EParticle> usedParticles = new LinkedList<EParticle>();
	/// <summary>
	/// Expired particles wait here until CreateParticle hands them out again.
	/// </summary>
	private LockFreeQueue<EParticle> freeParticles = new LockFreeQueue<EParticle>();
	/// <summary>
	/// Ticked on every Update. Emitters from CreateLocalEmitter are not listed here, so their owner
	/// must update them.
	/// </summary>
	private LinkedList<EParticleEmitter> globalEmitters = new LinkedList<EParticleEmitter>();
	/// <summary>
	/// Reusable gib emitters, ticked only while enabled.
	/// </summary>
	private LinkedList<EParticleEmitter> creatureGibs = new LinkedList<EParticleEmitter>();
	
	public World world;
	
	/// <summary>
	/// Stays 0 until the first Update, which then only records the time.
	/// </summary>
	double lastTime;
	
	/// <summary>
	/// Same uniform draw as the emitter's RandMV, but from this manager's own generator.
	/// </summary>
	protected float RandMV(float mean, float variation) {
		return mean + (float)(rand.NextDouble() * 2d * variation - variation);
	}
	
	public EParticleManager(World world, int maxParticles) {
		this.world = world;
		this.maxParticles = maxParticles;

		// Preloads two disabled gib emitters when a game instance exists.
		SetupGibs();
	}
	
	/// <summary>
	/// Emits amount particles at once from data, with spawnRange scaled by rangeModifier and the
	/// given texture and animation frames used in place of the data's sprite; all carry emitter ID
	/// 0. The burst stops early once CreateParticle refuses.
	/// </summary>
	public void SpawnParticals(int amount, float rangeModifier, string texture, UnityEngine.Vector2 position, UnityEngine.Vector2 animationFrames, ParticleEmitterData data) {
		// One Image is shared by the whole burst so its particles form a single draw group.
		Image tempImage = new Image(texture, data.shader);
		for(int i=0; i<amount; i++) {
			EParticle NewParticle = CreateParticle(0);
			
			if(NewParticle == null) {
				return;
			}
			
			float Direction = RandMV(data.spawnDirection, data.spawnDirectionVar);
			UnityEngine.Vector2 Velocity = UnityEngine.Vector2.zero; 
			Velocity.x = UnityEngine.Mathf.Cos(Direction * UnityEngine.Mathf.Deg2Rad);
			Velocity.y = UnityEngine.Mathf.Sin(Direction * UnityEngine.Mathf.Deg2Rad);
			Velocity *= RandMV(data.spawnSpeed, data.spawnSpeedVar);
			UnityEngine.Color Color = UnityEngine.Color.Lerp(data.colorMin, data.colorMax, (float)rand.NextDouble());
			NewParticle.physics = data.physicsSimulated;
			if(data.physicsSimulated) {
				NewParticle.bounciness = data.bounciness;
				NewParticle.minBounceVelocity = data.minBounceVelocity;
			}
			NewParticle.gravity = data.gravity;
			NewParticle.animationFrames = animationFrames;

			NewParticle.friction = data.friction;
			NewParticle.physicsSize = data.physicsSize;
			
			NewParticle.roll = RandMV(data.spawnRotation, data.spawnRotationVar);
			NewParticle.deltaRoll = RandMV(data.deltaRotation, data.deltaRotationVar);

			if(data.particleAnimationType == ParticleAnimationType.RandomFrame) {
				NewParticle.setAnimationFrame = data.frameIndexes[rand.Next(0, data.frameIndexes.Length)];
			} else {
				NewParticle.setAnimationFrame = -1;
			}
			
			UnityEngine.Vector2 Position = RandomExtensions.Direction(rand) * (RandMV(data.spawnRange, data.spawnRangeVar) * rangeModifier);
			Position += position;
			
			NewParticle.Init(Position, 
			                 Velocity, 
			                 data.acceleration, 
			                 Color, 
			                 data.spawnAlpha, 
			                 data.deathAlpha,
			                 NewParticle.roll, 
			                 NewParticle.deltaRoll,
			                 RandMV(data.scale, data.scaleVar), 
			                 data.deltaScale, 
			                 RandMV(data.lifeTime, data.lifeTimeVar),
			                 (float)gc.system.Time,
			                 0,
			                 tempImage);
		}
		
		
	}
	
	public EParticleEmitter CreateLocalEmitter(UnityEngine.Vector2 position, ParticleEmitterData emitterData) {
		// Neither enabled nor tracked: the caller must set Enabled and call its Update.
		EParticleEmitter newEmitter = new EParticleEmitter(position, this, emitterData);
		return newEmitter;
	}
	
	public EParticleEmitter CreateGlobalEmitter(UnityEngine.Vector2 position, ParticleEmitterData emitterData) {
		EParticleEmitter newEmitter = new EParticleEmitter(position, this, emitterData);
		globalEmitters.AddLast(newEmitter);
		// Enabled starts false, so global emitters are switched on here.
		newEmitter.Enabled = true;
		return newEmitter;
	}

	private void SetupGibs() {
		// Without a game instance there is no database to read, so no gib emitters are created and
		// gibData stays null.
		if(EGame.i == null) {
			return;
		}

		gibData = EGame.i.getDatabase().getTangible<ParticleEmitterData>(f.S.A.jn(-1639527981));
		EParticleEmitter newEmitter = new EParticleEmitter(UnityEngine.Vector2.zero, this, gibData);
		newEmitter.Enabled = false;
		creatureGibs.AddLast(newEmitter);
		newEmitter = new EParticleEmitter(UnityEngine.Vector2.zero, this, gibData);
		newEmitter.Enabled = false;
		creatureGibs.AddLast(newEmitter);
	}

	/// <summary>
	/// With optionalData null the gib data loaded by SetupGibs is used. The first disabled emitter
	/// in creatureGibs is reused; otherwise a new one is appended, so the list grows to the largest
	/// number of gib emitters running at once.
	/// </summary>
	public void CreateGibEmitter(UnityEngine.Vector2 position, string gibSheet, ParticleEmitterData optionalData = null) {
		ParticleEmitterData emitterData = optionalData;

		if(emitterData == null) {
			emitterData = this.gibData;
		}
		// Reuse a dead gib emitter if possible.
		LinkedListNode<EParticleEmitter> node = creatureGibs.First;
		while(node != null) {
			if(!node.Value.Enabled) {
				// Zeroing lastTime makes this Update only record the current time, so the reused
				// emitter's first real delta starts now instead of from when it last ran.
				node.Value.lastTime = 0;
				node.Value.Update();
				// Reset comes before enabling so the first spawns use the new position, lifetime
				// and sprite.
				node.Value.Reset(position, emitterData, gibSheet);
				node.Value.Enabled = true;
				return;
			}
			node = node.Next;
		}

		EParticleEmitter newEmitter = new EParticleEmitter(position, this, emitterData);
		newEmitter.ChangeSprite(gibSheet);
		creatureGibs.AddLast(newEmitter);
		newEmitter.Enabled = true;
	}
	
	public void Update() {
		if(lastTime == 0.0f) {
			lastTime = Timer.time;
			return; // We can't do a delta if this is the first frame.
		}
		
		// One delta for this frame is passed to every emitter and applied to every particle.
		float Delta = (float)(Timer.time - lastTime);
		LinkedListNode<EParticleEmitter> EmitterNode = globalEmitters.First;
		while(EmitterNode != null) {
			EParticleEmitter Emitter = EmitterNode.Value;
			Emitter.Update(Delta);
			// Removes expired emitters.
			if(Emitter.emitterLife < 0 && Emitter.emitterLife != -1)
			{
				// The next node is saved before Remove detaches the current one.
				LinkedListNode<EParticleEmitter> TempNode = EmitterNode.Next;
				globalEmitters.Remove(EmitterNode);
				EmitterNode = TempNode;
			}
			else
			{
				EmitterNode = EmitterNode.Next;
			}
		}

		foreach(EParticleEmitter gibEmitter in creatureGibs) {
			if(gibEmitter.Enabled) {
				gibEmitter.Update(Delta);
			}
		}

		LinkedListNode<EParticle> ParticleNode = usedParticles.First;
		while(ParticleNode != null) {
			EParticle Particle = ParticleNode.Value;
			// Update sets
			Particle.alpha += Particle.deltaAlpha * Delta;
			Particle.color.a = Particle.alpha; // Sets the particle color.
			Particle.roll += Particle.deltaRoll * Delta;
			Particle.scale += Particle.deltaScale * Delta;
			Particle.velocity += Particle.acceleration * Delta;
			// Gravity is added to y only, on top of the general acceleration.
			Particle.velocity.y += Particle.gravity * Delta;

			if(Particle.physics) {
				// Friction moves each velocity component toward zero by friction times Delta; a
				// component no larger than that step is left unchanged. For example friction 10
				// and Delta 0.1 turn x = 3 into 2, while x = 0.5 stays 0.5.
				float Friction = Particle.friction * Delta;
				if(Particle.velocity.x - Friction > 0) {
					Particle.velocity.x -= Friction;
				} else if(Particle.velocity.x + Friction < 0) {
					Particle.velocity.x += Friction;
				}
	
				if(Particle.velocity.y - Friction > 0) {
					Particle.velocity.y -= Friction;
				} else if(Particle.velocity.y + Friction < 0) {
					Particle.velocity.y += Friction;
				}
	
	
				// This is this frame's displacement, not an absolute position; the trace takes the
				// start point, this displacement and the particle's collision box.
				UnityEngine.Vector2 newPosition = Particle.velocity * Delta;
				TraceResult traceResult = new TraceResult();
				
				if(world != null) {
					traceResult = world.collisionMap.trace(Particle.position.x, Particle.position.y, newPosition.x, newPosition.y, Particle.physicsSize.x, Particle.physicsSize.y, true, CollisionType.None, true);
				}
				else { // For world-less usage, this simply will not collide with anything.
					//  This is done to give a "lightweight" particle version.
					traceResult.pos = Particle.position + newPosition;
				}
				
				// On a hit along an axis the velocity there is reflected and scaled by bounciness
				// if its size exceeds minBounceVelocity, and is zeroed otherwise. For example
				// bounciness 0.5, y velocity -8 and minimum 1 give 4.
				if(traceResult.collision.y) {
					if(Particle.bounciness > 0.0f && UnityEngine.Mathf.Abs(Particle.velocity.y) > Particle.minBounceVelocity) {
						Particle.velocity.y *= -Particle.bounciness;
					} else {
						Particle.velocity.y = 0.0f;
					}
				}
				if(traceResult.collision.x) {
					if(Particle.bounciness > 0.0f && UnityEngine.Mathf.Abs(Particle.velocity.x) > Particle.minBounceVelocity) {
						Particle.velocity.x *= -Particle.bounciness;
					} else {
						Particle.velocity.x = 0.0f;
					}
				}
				
				// The trace result supplies the final position, with the collision already
				// applied.
				Particle.position = traceResult.pos;
			} else {
				Particle.position += Particle.velocity * Delta;
			}

			// lifeTime only feeds Draw's frame choice; expiry below is decided by creation time
			// instead.
			Particle.lifeTime -= Delta;
			
			// drawBatched keeps a particle from being added to its image's list again on later
			// frames.
			if(!Particle.drawBatched && Particle.image != null) {
				if(!drawnParticles.ContainsKey(Particle.image)) {
					drawnParticles.Add(Particle.image, new LinkedList<EParticle>());
				}
				
				drawnParticles[Particle.image].AddLast(Particle);
				Particle.drawBatched = true;
			}
			// The pooling removes the need for making a object over and over.
			if(Particle.creationTime + Particle.totalLifeTime < (float)gc.system.Time) {
				// The next node is saved before unlinking; the particle is queued for reuse and
				// also taken out of its draw list.
				LinkedListNode<EParticle> node = ParticleNode.Next;
				freeParticles.Enqueue(Particle);
				usedParticles.Remove(ParticleNode);
				ParticleNode = node;
				activeParticles--; // Used by the limiter to know when to stop spawning particles.
				
				if(Particle.drawBatched) {
					drawnParticles[Particle.image].Remove(Particle);
				}
			} else {
				ParticleNode = ParticleNode.Next;
			}
		}
		
		lastTime = Timer.time;
	}

	/// <summary>
	/// Draws each image's particles as one GL quad batch using pass 0 of that image's material.
	/// Image entries with empty lists are collected and removed after the loop, because a
	/// Dictionary cannot be changed while it is being enumerated.
	/// </summary>
	public void Draw(int xstart, int ystart, int xrange, int yrange) {
		
		List<Image> toRemove = new List<Image>();
		
		foreach(var kvp in drawnParticles) {
			// Skips images that have no material.
			if(kvp.Key.material == null) {
				continue;
			}
			
			LinkedListNode<EParticle> node = kvp.Value.First;
			if(node == null) {
				toRemove.Add(kvp.Key);
				continue;
			}
			
			kvp.Key.material.SetPass(0);
			UnityEngine.GL.Begin(UnityEngine.GL.QUADS);
			while(node != null) {
				EParticle particle = node.Value;
				// Sets the color.
				UnityEngine.GL.Color(particle.color);
				
				// Draw offset.
				float drawableOrX = 0f;
				float drawableOrY = 0f;
				
	            if (particle.animationFrames == UnityEngine.Vector2.one) { // 1x1 animation = not animated.
	              particle.image.draw(particle.position.x + drawableOrX, particle.position.y + drawableOrY, 0, 0, particle.scale);
	            } else { // Animated particle.
					// Each frame is the image split evenly into animationFrames.x columns and
					// animationFrames.y rows.
					int tileW = (int)(particle.image.width / particle.animationFrames.x);
					int tileH = (int)(particle.image.height / particle.animationFrames.y);
	
					// Age-driven frame: ratio runs from 0 at birth to 1 at death. For example 4x2
					// = 8 frames with lifeTime 0.75 of totalLifeTime 1 gives ratio 0.25 and frame
					// CeilToInt(2) = 2.
					if(particle.setAnimationFrame == -1) {
						int frames = (int)particle.animationFrames.x * (int)particle.animationFrames.y;
						float ratio = 1 - (particle.lifeTime / particle.totalLifeTime);
						int frame = UnityEngine.Mathf.CeilToInt(frames * ratio);
						
						particle.image.drawTile(particle.position.x + drawableOrX, particle.position.y + drawableOrY, frame, tileW, tileH, 0, 0, false, false, particle.roll, particle.scale);
					} else {
						// Fixed frame picked at spawn from frameIndexes.
						particle.image.drawTile(particle.position.x + drawableOrX, particle.position.y + drawableOrY, particle.setAnimationFrame, tileW, tileH, 0, 0, false, false, particle.roll, particle.scale);
					}
	            }
				node = node.Next;
			}
			UnityEngine.GL.End();
		}
		
		foreach(Image k in toRemove) {
			drawnParticles.Remove(k);
		}
	}

	/// <summary>
	/// Returns null at the cap; otherwise it returns a pooled or new particle that is already
	/// counted and appended to usedParticles, on which the callers in this file then call Init.
	/// </summary>
	public EParticle CreateParticle(int emitterID) {
		if(activeParticles >= maxParticles) {
			return null;
		}
		
		EParticle ret = null;
		// Fetches a particle from the pool.
		if(!freeParticles.TryDequeue(out ret)) {
			ret = new EParticle();
		}
		
		// activeParticles rises here and falls only when Update expires the particle.
		activeParticles++;
		ret.emitterID = emitterID;
		usedParticles.AddLast(ret);
		return ret;
	}
}
