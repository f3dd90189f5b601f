/*
 * Models a game object that integrates its own velocity each fixed step, moves by tracing its box
 * through the world's collision map, and resolves overlaps between entities through static
 * pairwise helpers. Most virtual hooks (update, draw, kill, damage, heal, energy, checks) first
 * raise onEntityEvent, and a false return from the handler cancels the default behaviour.
 * fixedUpdate saves last, updates vel and traces, then handleMovementTrace applies the result and
 * raises collideTerrain. checkPair later compares last values to pick the axis of separation.
 * Health and energy are clamped ints, and damage passes through per-type resistances first.
 */
using UnityEngine;
using System.Collections.Generic;

public class Entity {
	/// <summary>
	/// Shared counter that each constructor pre-increments, so the first entity gets id 1.
	/// </summary>
	private static int _lastID = 0;

	public int id;
	public object[] settings;

	public bool visible = true;

	public string name;
	public int entityTypeID;

	public int health = 10;
	public int maxHealth = 10;

	public int energy = 10;
	public int maxEnergy = 10;

	/// <summary>
	/// Set by the positional constructor and by ChangeWorld. fixedUpdate and kill dereference it,
	/// so an entity built with the default constructor needs a world before those run.
	/// </summary>
	public World currentWorld;
	
	public Vector2 spriteSize; //Size of the sprite. Can be bigger or smaller then the hitbox
	/// <summary>
	/// Hitbox width and height. pos is its corner with the smallest x and y, as touches and
	/// drawGizmos show.
	/// </summary>
	public Vector2 size;

	/// <summary>
	/// Subtracted from pos when drawing, to place the sprite relative to the hitbox.
	/// </summary>
	public Vector2 offset;

	public float rotation;
	public ushort factionID;
	public Color color = Color.white;
	
	public Vector2 lastCheck;
	
	/// <summary>
	/// last holds pos from the start of the latest physics step, and solveCollision compares last
	/// values to decide the separation axis.
	/// </summary>
	public Vector2 pos, last;
	/// <summary>
	/// Per axis, a nonzero accel is applied and clamped to plus or minus maxVel. Otherwise friction
	/// decays vel toward zero.
	/// </summary>
	public Vector2 vel, accel, friction, maxVel;
	public Vector2 oldMaxVel;

	public int zIndex; // Drawing order
	
	public float gravityFactor;
	public float bounciness = 0;
	/// <summary>
	/// Impacts slower than this, in absolute velocity on the axis, stop the entity instead of
	/// bouncing.
	/// </summary>
	public float minBouceVelocity = 40;
	
	public bool ignoreTerrain;
	public bool ignorePlatforms;
	public bool ignorePhysics;
	public bool ignoreDamage;
	public bool ignoreGravity;
	public bool continuousCollision;
	public CollisionType placeableCollides;
	/// <summary>
	/// Recomputed every physics step by handleMovementTrace, and may be set again by separation
	/// against another entity.
	/// </summary>
	public bool standing;

	public Vector2 slopeStanding = new Vector2(0.7679449f, 2.3736477f);

	public AnimationSheet animSheet;
	public Dictionary<string, Animation> anims = new Dictionary<string, Animation>();

	public Animation currentAnim;

	/// <summary>
	/// mask is what this entity is, and checkAgaints selects which masks trigger check(). collides
	/// selects how a physical overlap is resolved.
	/// </summary>
	public CollisionType mask;
	public CollisionType checkAgaints;
	public Collides collides;

	public Entity[] nearEntities = new Entity[16];

	public CustomData customData = new CustomData();

	public bool _killed;
	public bool wasMurdered;

//A list of damage resistances (value in the range from 0 to 100) r and a constant request for the performed damage type and calculate the result
		public byte[] resistances = new byte[5];

		public float nearEntityRange = 0.0f;

		/// <summary>
		/// Kept between steps, so a step that finds no placeable tile can report an exit for the
		/// one found before.
		/// </summary>
		public TraceResult lastTerrainTrace;

		public bool loaded;
		/// <summary>
		/// One lock per entity, so it serializes ChangeWorld calls on that entity only.
		/// </summary>
		private object worldChangeLock = new object();

	public event OnEntityEvent onEntityEvent;
	
	/// <summary>
	/// Builds an entity with no world and no settings, so fields keep their declared defaults.
	/// </summary>
	public Entity() {
		id = ++_lastID;
		setup();
		init();
	}

	public Entity(World world, float x, float y, EntitySettings settings) {
		id = ++_lastID;
		this.pos.x = x;
		this.pos.y = y;
		
		// setup runs before currentWorld is set and before settings are loaded, so overrides must
		// not rely on them. init runs after both.
		setup();
		
		this.currentWorld = world;
		
		if (settings != null) {
			LoadSettings(settings);
		}
		
		init();
	}

	public virtual void OnPlaceableTriggerEnter(int x, int y) {
	}

	public virtual void OnPlaceableTriggerExit(int x, int y) {
	}

	//this methid is for neccesary entity initialization
	//that has not been made in the constructor
	public virtual void setup() {
	}
	
	/// <summary>
	/// Raises the event unconditionally and ignores the handler's return value.
	/// </summary>
	public void ForceFireEvent(EntityEvent evt, object data) {
		if (onEntityEvent != null) {
			onEntityEvent(this, evt, data);
		}
	}

	protected virtual void init() {
	}

	public virtual void onWorldChange(World newWorld) {
	}

	/// <summary>
	/// Copies every settings field and marks the entity loaded. Overrides should call it so these
	/// fields are still filled.
	/// </summary>
	public virtual void LoadSettings(EntitySettings settings) {
		this.name = settings.name;
		this.spriteSize = settings.spriteSize;
		this.size = settings.size;
		this.offset = settings.offset;
		this.friction = settings.friction;
		this.maxVel = settings.maxVel;
		this.vel = settings.velocity;
		this.zIndex = settings.zIndex;
		this.gravityFactor = settings.gravityFactor;
		this.bounciness = settings.bounciness;
		this.minBouceVelocity = settings.minBouceVelocity;
		this.mask = settings.mask;
		this.checkAgaints = settings.checkAgaints;
		this.collides = settings.collides;
		
		loaded = true;
	}

	public virtual void ChangeWorld(World newWorld) {
		lock (worldChangeLock) {
			//remove from current world
			if (currentWorld != null) {
				// The old world is left first. currentWorld still names the old world until
				// addEntity returns.
				currentWorld.forceRemoveEntity(this);
			}
			
			//set the new world
			newWorld.addEntity(this);
			
			currentWorld = newWorld;
		}
	}

	/// <summary>
	/// Requires animSheet; without it the method logs and returns null. Reusing a name replaces the
	/// dictionary entry, and the first animation added becomes currentAnim.
	/// </summary>
	public virtual Animation addAnim(string name, float frameTime, int[] sequence, bool stop) {
		if (animSheet == null) {
			Debug.LogError(f.S.A.jn(-1639543041) + name + f.S.A.jn(-1639543100));
			return null;
		}
	
		Animation a = new Animation(animSheet, frameTime, sequence, stop);
		anims[name] = a;
		
		if(currentAnim == null) {
			currentAnim = a;
		}
	
		return a;
	}
	
	/// <summary>
	/// Indexing anims throws KeyNotFoundException for a name that was never added.
	/// </summary>
	public virtual void setAnimation(string newAnim){
		if(currentAnim != anims[newAnim]){
			currentAnim = anims[newAnim];
		}
	}

	public virtual void update() {
		if(onEntityEvent != null){
			// A false result from the handler skips advancing the animation.
			if(!onEntityEvent(this, EntityEvent.update, null)){
				return;
			}
		}

		// animation
		if(currentAnim != null){	
			currentAnim.update();
		}
	}

	public virtual void fixedUpdate() {
		if(!ignorePhysics) {
			//Save the actual position
			last.x = pos.x;
			last.y = pos.y;
			
			// Players get no gravity here, whatever ignoreGravity says.
			if(!ignoreGravity && entityTypeID != EntityType.Player) {
				vel.y += currentWorld.gravity * Time.fixedDeltaTime * gravityFactor;
			}
			// Example on x with no accel: vel 5, friction 20 and a 0.02 s step give delta 0.4, so
			// the new vel is 4.6.
			vel.x = getNewVelocity(vel.x, accel.x, friction.x, maxVel.x);
			vel.y = getNewVelocity(vel.y, accel.y, friction.y, maxVel.y);
		
			float dx = vel.x * Time.fixedDeltaTime;
			float dy = vel.y * Time.fixedDeltaTime;
		
			TraceResult xr;
			xr = new TraceResult();
		
			if(!ignoreTerrain) {
				// The trace moves the box by this step's displacement and reports where it stops,
				// which axes hit, and any placeable tile touched.
				xr = currentWorld.collisionMap.trace(pos.x, pos.y, dx, dy, size.x, size.y, ignorePlatforms, placeableCollides, true);
				
				// Trigger callbacks fire only while moving, and a tile at (0, 0) reads as no tile.
				// Enter repeats on every moving step that reports a tile. Exit fires on the first
				// moving step that reports none after one that did.
				if(dx != 0.0f || dy != 0.0f) {
					if(xr.placeableTile.x != 0 || xr.placeableTile.y != 0) {
						OnPlaceableTriggerEnter((int)xr.placeableTile.x, (int)xr.placeableTile.y);
					} else if (lastTerrainTrace.placeableTile.x != 0 || lastTerrainTrace.placeableTile.y != 0) {
						OnPlaceableTriggerExit((int)lastTerrainTrace.placeableTile.x, (int)lastTerrainTrace.placeableTile.y);
					}
				}
			} else {
				// Without terrain the entity moves the full displacement and no collision flags
				// are set.
				xr.pos.x = pos.x + dx;
				xr.pos.y = pos.y + dy;
			}
			
			handleMovementTrace(xr);
			
			//update last trace
			lastTerrainTrace = xr;
		}
	}

	public virtual void onGUI() {
	}

	public virtual void drawGizmos() {
		// Red marks a standing entity. The sphere shows nearEntityRange around the hitbox centre.
		Gizmos.color = standing ? Color.red : Color.green;
		var cent = new Vector3(pos.x + (size.x * 0.5f), pos.y + (size.y * 0.5f));
		Gizmos.DrawWireCube(cent, new Vector3(size.x, size.y));
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(cent, nearEntityRange);
	}

	/// <summary>
	/// With accel the result is clamped to plus or minus max. With friction only, vel moves toward
	/// zero and snaps to 0 instead of crossing it (vel 0.3 with delta 0.4 returns 0), and it is not
	/// clamped. With neither, vel is only clamped.
	/// </summary>
	private float getNewVelocity(float vel, float accel, float friction, float max) {
		if(accel != 0) {
			return Mathf.Clamp(vel + accel * Time.fixedDeltaTime, -max, max);
		} else if(friction != 0) {
			float delta = friction * Time.fixedDeltaTime;
			if(vel - delta > 0) {
				return vel - delta;
			} else if(vel + delta < 0) {
				return vel + delta;
			} else {
				return 0;
			}
		} else {
			return Mathf.Clamp(vel, -max, max);
		}
	}
	
	public virtual void handleMovementTrace(TraceResult res) {
		// standing is reset each step and set again only by a landing or a slope.
		standing = false;
		
		if(res.collision.y) {
			// Bounce example: vel.y 50, bounciness 0.5 and minBouceVelocity 40 give vel.y -25. At
			// vel.y 30 the entity stops instead.
			if(bounciness > 0 && Mathf.Abs(vel.y) > minBouceVelocity) {
				vel.y *= -bounciness;
			} else {
				// Only a hit while vel.y is positive counts as landing, so positive y is the
				// direction that ends in standing.
				if(vel.y > 0) {
					standing = true;
				}
				vel.y = 0;
			}
		}
		
		if(res.collision.x) {
			if(bounciness > 0 && Mathf.Abs(vel.x) > minBouceVelocity) {
				vel.x *= -bounciness;
			} else {
				vel.x = 0;
			}
		}
		
		// Handlers see the adjusted velocity while pos is still the old position.
		if((res.collision.x || res.collision.y)) {
			collideTerrain(res);
		}

		if (res.collision.isSlope) {
			standing = true;
		}
		
		// pos is replaced last, so the traced position is adopted even when collideTerrain's
		// handler cancels.
		pos = res.pos;
	}
	
	public virtual void collideTerrain(TraceResult trace) {
		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.collideTerrain, trace)) {
				return;
			}
		}
	}

	public virtual void draw() {
		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.draw, null)) {
				return;
			}
		}

		if(currentAnim != null) {
			// Keeps rotation in [0, 360), so for example -90 becomes 270.
			rotation = Mathf.Repeat(rotation, 360);

			currentAnim.angle = rotation;
			currentAnim.draw(pos.x - offset.x, pos.y - offset.y, color);
		}
	}

	public virtual void drawOverlay() {
	}
	
	/// <summary>
	/// removeEntity runs only if the handler allows it, and it needs currentWorld to be set.
	/// </summary>
	public virtual void kill() {
		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.kill, null)) {
				return;
			}
		}

		currentWorld.removeEntity(this);
	}

	//determines the amount of incoming damage by the method
	public int ResistDamage(DamageType type, int amount){
		// Example: resistance 25 and amount 10 give mod 0.75 and 7.5, truncated to 7. The array
		// has five entries, so the cast type value must be 0 to 4.
		float mod = 1.0f - (float)this.resistances[(byte)type] * 0.01f;
		return (int)((float)amount * mod);
	}

	/// <summary>
	/// ignoreDamage and _killed exit first. Resistance then applies to every type except True, and
	/// the handler sees the reduced amount and can cancel before health changes.
	/// </summary>
	public virtual void _receiveDamage(DamageType damageType, int amount, Entity from) {
		if(ignoreDamage) {
			return;
		}

		if (_killed) {
			return;
		}
		
		//вычислим урон
		if(damageType != DamageType.True) {
			amount = ResistDamage(damageType, amount);
		}

		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.receiveDamage, new object[]{damageType, amount, from})){
				return;
			}
		}

		health -= amount;
		// The clamp also caps health at maxHealth when a negative amount is passed.
		health = Mathf.Clamp(health, 0, maxHealth);

		// murdered runs before kill, so handlers see wasMurdered already set while the entity is
		// still in its world.
		if(health <= 0) {
			this.murdered(from);
			kill();
		}
	}

	/// <summary>
	/// The murderer argument is not forwarded, and the event receives null as data.
	/// </summary>
	public virtual void murdered(Entity murderer) {
		wasMurdered = true;
		if(onEntityEvent != null) {
			onEntityEvent(this, EntityEvent.murdered, null);
		}
	}
	public virtual void receiveHeal(int amount, Entity from) {
		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.receiveHeal, new object[]{amount, from})) {
				return;
			}
		}

		health += amount;
		// Capped at maxHealth. No death check happens on this path.
		health = Mathf.Min(health, maxHealth);
	}

	public virtual void drainEnergy(int amount, Entity from) {
		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.drainEnergy, new object[]{amount, from})) {
				return;
			}
		}

		energy -= amount;
		// Floored at 0, with no upper cap on this path.
		energy = Mathf.Max(energy, 0);
	}

	public virtual void chargeEnergy(int amount, Entity from) {
		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.chargeEnergy, new object[]{amount, from})) {
				return;
			}
		}

		energy += amount;
		energy = Mathf.Min(energy, maxEnergy);
	}

	// communications and collisions between objects
	public bool touches(Entity other) {
		// Edges that only meet do not count. With this at x 0, width 1 and other at x 1, the
		// second test is true, so the result is false.
		return !(pos.x >= other.pos.x + other.size.x ||
				 pos.x + size.x <= other.pos.x ||
				 pos.y >= other.pos.y + other.size.y ||
				 pos.y + size.y <= other.pos.y);
	}
	
	//Simple Entity point check for detecting button presses on screen for example
	public bool inside(Vector2 point, bool roundtoTileSpace = false) {
		Rect r = new Rect();
		r.x = (float)pos.x;
		r.y = (float)pos.y;
		r.width = (float)size.x;
		r.height = (float)size.y;
		
		// Floors the corner and ceils the size separately, so pos 2.4 and size 1.2 give x 2 and
		// width 2.
		if (roundtoTileSpace) {
			r.x = Mathf.Floor(r.x);
			r.y = Mathf.Floor(r.y);
			r.width = Mathf.Ceil(r.width);
			r.height = Mathf.Ceil(r.height);
		}
		
		return r.Contains(point);
	}
	
	//Entity runs check before continous collision detection
	public virtual void check(Entity other) {
		// Reached from checkPair when this entity's checkAgaints shares a bit with the other's
		// mask. The base only raises the event.
		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.check, other)) {
				return;
			}
		}
	}
	
	//colsision allower for this entity by Entity handle
	//is callen in Entity.checkPair between entity's pos and last
	public virtual bool collideTest(Entity other) {
		// A false return from either side in checkPair vetoes physical separation for that pair.
		return true;
	}
	
	public virtual void collideWith(Entity other, bool xAxis) {
		if(onEntityEvent != null) {
			if(!onEntityEvent(this, EntityEvent.check, new object[] { other, xAxis })) {
				return;
			}
		}
	}
	
	public virtual void ready() {
	}
	
	public static void checkPair(Entity a, Entity b) {
		if(a == b || a.currentWorld != b.currentWorld) {
			return;
		}
		
		World world = a.currentWorld;
		
		// check callbacks run in each direction before the physics filters, so entities that
		// ignore physics still receive them.
		if((a.checkAgaints & b.mask) != 0) {
			a.check(b);
		}
		
		if((b.checkAgaints & a.mask) != 0) {
			b.check(a);
		}
		
		if(a.ignorePhysics || b.ignorePhysics) {
			return;
		}
		
		// Separation needs neither side to be Never, the two integer Collides values to sum above
		// 4, and both collideTest calls to pass.
		if(a.collides != Collides.Never && b.collides != Collides.Never && (int)a.collides + (int)b.collides > 4) {
			if(a.collideTest(b) && b.collideTest(a)) {
				solveCollision(world, a, b);
			}
		}
	}
	
	public static void solveCollision(World world, Entity a, Entity b) {
		//neither side separates, so other entity decides what happens
		Entity weak = null;
		
		
		// a is the weak one if it is Lite or b is Fixed, which also makes a weak when both are
		// Lite. Otherwise b is weak if it is Lite or a is Fixed. If neither holds, weak stays null
		// and both move.
		if(a.collides == Collides.Fixed && b.collides == Collides.Fixed) {
			//both are fixed, i.e. cant be pushed
			return;
		}
		else if(a.collides == Collides.Lite || b.collides == Collides.Fixed) {
			weak = a;
		}
		else if(b.collides == Collides.Lite || a.collides == Collides.Fixed) {
			weak = b;
		}
		
		// Uses positions from before this step. If the two already overlapped on x, they met
		// vertically and are separated on y. Otherwise, if they overlapped on y, they are
		// separated on x, and with neither overlap nothing is resolved.
		if(a.last.x + a.size.x > b.last.x && a.last.x < b.last.x+b.size.x) {
			// The entity with the smaller previous y is passed as top.
			if(a.last.y < b.last.y) {
				seperateOnYAxis(world, a, b, weak);
			} else {
				seperateOnYAxis(world, b, a, weak);
			}
			a.collideWith(b, false);
			b.collideWith(a, false);
		} else if (a.last.y + a.size.y > b.last.y && a.last.y < b.last.y+b.size.y) {
			if(a.last.x < b.last.x) {
				seperateOnXAxis(world, a, b, weak);
			} else {
				seperateOnXAxis(world, b, a, weak);
			}
			a.collideWith(b, true);
			b.collideWith(a, true);
		}
	}
	
	public static void seperateOnXAxis(World world, Entity left, Entity right, Entity weak) {
		// Overlap depth: left at x 0 with width 1 and right at x 0.8 give a nudge of 0.2.
		float nudge = (left.pos.x+left.size.x) - right.pos.x;
		
		if(weak != null) {
			// The weak velocity is reflected by its bounciness, then the strong entity's velocity
			// is added.
			Entity strong = left == weak ? right : left;
		
			// weak entity collided with a strong entity
			// weak entity gets pushed out completely
			weak.vel.x = -weak.vel.x * weak.bounciness + strong.vel.x;
			
			// The push is traced through terrain, so a wall can stop it short of the full nudge.
			// Only x is taken from the result.
			var res = world.collisionMap.trace(weak.pos.x, weak.pos.y, weak == left ? -nudge : nudge, 0, weak.size.x, weak.size.y, false, CollisionType.None, true);
			
			if(res.placeableTile.x != 0 || res.placeableTile.y != 0) {
				weak.OnPlaceableTriggerEnter((int)res.placeableTile.x, (int)res.placeableTile.y);
			}
			
			weak.pos.x = res.pos.x;
		} else {
			// left entity and right entity are both strong
			// they share the position change
			var half = (left.vel.x - right.vel.x) / 2.0f;
			// Each entity gets half the relative velocity with opposite signs. Velocities 4 and -2
			// give half 3, so left gets -3 and right gets 3. Each also moves half the overlap.
			left.vel.x = -half;
			right.vel.x = half;
			
			TraceResult lRes = world.collisionMap.trace(left.pos.x, left.pos.y, -nudge / 2, 0, left.size.x, left.size.y, false, CollisionType.None, true);
			if(lRes.placeableTile.x != 0 || lRes.placeableTile.y != 0) {
				left.OnPlaceableTriggerEnter((int)lRes.placeableTile.x, (int)lRes.placeableTile.y);
			}
			left.pos.x = lRes.pos.x;
			
			TraceResult rRes = world.collisionMap.trace(right.pos.x, right.pos.y, nudge / 2, 0, right.size.x, right.size.y, false,  CollisionType.None, true);
			if(rRes.placeableTile.x != 0 || rRes.placeableTile.y != 0) {
				right.OnPlaceableTriggerEnter((int)rRes.placeableTile.x, (int)rRes.placeableTile.y);
			}
			right.pos.x = rRes.pos.x;
		}
	}
	
	public static void seperateOnYAxis(World world, Entity top, Entity bottom, Entity weak) {
		// Same overlap measure on y, where top is moved toward smaller y.
		float nudge = (top.pos.y+top.size.y) - bottom.pos.y;
		
		if(weak != null) {
			Entity strong = top == weak ? bottom : top;
		
			// weak entity collided with a strong entity
			// weak entity gets pushed out completely
			
			weak.vel.y = -weak.vel.y * weak.bounciness + strong.vel.y;
			
			float slopeYChange = 0;
			// A weak entity resting on top with a small relative speed is marked standing and
			// carried sideways by the strong entity's x movement for this step.
			if(weak == top && Mathf.Abs(weak.vel.y - strong.vel.y) < weak.minBouceVelocity) {
				weak.standing = true;
				slopeYChange = strong.vel.x * Time.fixedDeltaTime;
			}
			
			var res = world.collisionMap.trace(weak.pos.x, weak.pos.y, slopeYChange, weak == top ? -nudge : nudge, weak.size.x, weak.size.y, false, CollisionType.None, true);
			
			if(res.placeableTile.x != 0 || res.placeableTile.y != 0) {
				weak.OnPlaceableTriggerEnter((int)res.placeableTile.x, (int)res.placeableTile.y);
			}
			
			weak.pos.y = res.pos.y;
			// x is taken as well, since the trace may have carried the entity sideways.
			weak.pos.x = res.pos.x;
		} else {
			// Under gravity, when bottom is standing or top moves toward it, only top is lifted by
			// the full overlap and bottom stays put.
			if(world.gravity != 0 && (bottom.standing || top.vel.y > 0)) {
				TraceResult res = world.collisionMap.trace(top.pos.x, top.pos.y, 0, -(top.pos.y+top.size.y-bottom.pos.y), top.size.x, top.size.y, false, CollisionType.None, true);
				top.pos.y = res.pos.y;
				
				// This bounce test uses signed vel.y, while handleMovementTrace uses the absolute
				// value.
				if(top.bounciness > 0 && top.vel.y > top.minBouceVelocity) {
					top.vel.y *= -top.bounciness;
				} else {
					top.standing = true;
					top.vel.y = 0;
				}
			} else {
				// top entity and bottom entity are both strong
				// they share the position change
				var half = (top.vel.y - bottom.vel.y) / 2.0f;
				// Otherwise the pair splits velocity and overlap as on the x axis, and top also
				// rides bottom's x movement.
				top.vel.y = -half;
				bottom.vel.y = half;
				
				var slopeYChange = bottom.vel.x * Time.fixedDeltaTime;
				
				TraceResult tRes = world.collisionMap.trace(top.pos.x, top.pos.y, slopeYChange, -nudge / 2, top.size.x, top.size.y, false, CollisionType.None, true);
				if(tRes.placeableTile.x != 0 || tRes.placeableTile.y != 0) {
					top.OnPlaceableTriggerEnter((int)tRes.placeableTile.x, (int)tRes.placeableTile.y);
				}
				top.pos.y = tRes.pos.y;
				
				TraceResult bRes = world.collisionMap.trace(bottom.pos.x, bottom.pos.y, 0, nudge / 2, bottom.size.x, bottom.size.y, false, CollisionType.None, true);
				if(bRes.placeableTile.x != 0 || bRes.placeableTile.y != 0) {
					bottom.OnPlaceableTriggerEnter((int)bRes.placeableTile.x, (int)bRes.placeableTile.y);
				}
				bottom.pos.y = bRes.pos.y;
			}
		}
	}
}
