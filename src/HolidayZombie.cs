/*
 * Drives a zombie creature that follows a numbered track of tagged waypoints and blows itself up
 * at the end of the track. On init it picks the track whose first waypoint lies within 10 units of
 * its spawn point and starts walking in a random direction. On the server it then runs the
 * HolidayZombieWander state each tick: steer toward the current waypoint, jump up or drop through
 * a platform to match its height, and advance once within 3.75 units. When no further waypoint tag
 * exists, GetNextWaypoint calls Explode, which damages nearby players and one fixed placeable
 * before killing the entity. jumpTimer is shared between the state and the update loop, and
 * gravity is switched off while it runs.
 */
using UnityEngine;
[FactoryAttribute( "Creatures", "HolidayZombie" )]
public class HolidayZombie : BaseCreature
{
	public TraceResult lastTrace;
	
	public float wallGrindTime;
	
	public float speedVariation;
	public bool lastDirection;
	public bool hasJumped;
	public bool blowUp;
	
	public Timer jumpTimer = new Timer( 1.5 );
	public Timer jumpSoundCoolDown = new Timer( 1.2 );
	public Timer recordPositionTimer = new Timer( 5 );
	
	public float WANDER_SPEED = 10f;
	
	public Timer attackSound = new Timer( 1.5 );
	
	public int waypointTrack;
	
	public float rangeToPod = 100f;
	public float enoughDistance = 5f;
	
	public Vector2 recordedPosition = Vector2.zero;
					
	public int waypointNumber = 1;
	public Vector2 currentWaypoint = Vector2.zero;

	
	public override void BaseCreature_OnInit()
	{
		this.targetFactionID = 1;
	
		CreatureData data = (CreatureData)scriptedEntity.data;
		this.aggroRange = 0f;
	
		// Only creature data with this exact guid sets HACK_FLIPPED.
		if ( data.guid == "7743f6b0-514f-4a59-9bd2-57fd2ee46d60" )
			HACK_FLIPPED = true;
	
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.gravityFactor = 1;
		scriptedEntity.maxVel = data.maxVel;
		
		recordedPosition = scriptedEntity.GetPosition();
                
		// When getFloat reports failure, the speed becomes 100 rather than the field's starting
		// value of 10.
		if ( ! scriptedEntity.data.customData.getFloat( "wanderSpeed", out WANDER_SPEED, WANDER_SPEED ) )
			this.WANDER_SPEED = 100;
		// Picks either direction with even odds by comparing a uniform random value against 0.5.
		scriptedEntity.accel.x = (float)BaseCreature.rand.NextDouble() > 0.5 ? -WANDER_SPEED : WANDER_SPEED;
		this.SetAnimation( "walk" );
		
		this.PlayLoop( "rev" );
        
		// Starts the timer already expired, so gravity applies at once and the first jump is not
		// delayed.
		this.jumpTimer.forceDone();
        
		// Needs the spawn position, because the track is chosen by distance to each track's first
		// waypoint.
		this.GetWaypointTrack();
		
		// The state machine only runs off-client, so clients see the movement without running this
		// logic.
		if ( ! gc.net.IsClient )
		{
			this.FSM.ChangeState( HolidayZombieWander.i );
			this.FSM.SetGlobalState( HolidayZombieGlobalAggro.i );
		}
	}

	public override void BaseCreature_OnCheck( Entity other )
	{
		// Contact with faction 1 plays the punch sound at most once per 1.5 seconds, as
		// attackSound limits it.
		if ( other.factionID == 1 && attackSound.expired() )
		{
			attackSound.reset();
			this.PlaySound( "punch", true );
		}
	}

	public override void BaseCreature_onKill()
	{	
	}

	public override void BaseCreature_Update()
	{
		// hasJumped is true while airborne and is cleared on the first standing tick.
		if ( ! scriptedEntity.standing )
			hasJumped = true;
		
		if ( scriptedEntity.standing && hasJumped )
			hasJumped = false;
		
		// For the 1.5 seconds after a jump resets jumpTimer, gravity is off, so the upward
		// velocity set by forceJump carries the zombie unchecked.
		if ( this.jumpTimer.expired() )
			scriptedEntity.ignoreGravity = false;
		else
			scriptedEntity.ignoreGravity = true;

		base.BaseCreature_Update();
	}
	
	/// <summary>
	/// Negative y is upward, so a positive jumpPower launches the entity up.
	/// </summary>
	public void forceJump( int jumpPower )
	{
		this.scriptedEntity.vel.y = -jumpPower;
	}
	
	public void GetWaypointTrack()
	{
		// Tries tracks 1 to 9 by their "waypointN_1" tag and stops at the first missing one; the
		// first track starting within 10 units wins. If none matches, waypointTrack stays 0 and
		// currentWaypoint stays the zero vector.
		for ( var i = 1; i < 10; i++ )
		{
			var placeableName = string.Format( "waypoint{0}_{1}", i, 1 );
			
			var placeable = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag( placeableName );
			
			if ( placeable == null )
				break;
			
			if ( Vector2.Distance( this.scriptedEntity.pos, placeable.GetPosition() ) < 10 )
			{
				this.waypointTrack = i;
				this.waypointNumber = 1;
				this.currentWaypoint = placeable.GetPosition();
				return;
			}
		}
	}
	
	public void GetNextWaypoint()
	{
		// Tags run "waypoint{track}_{number}", so track 2 after waypoint 3 looks up "waypoint2_4".
		this.waypointNumber++;
		
		var placeableName = string.Format( "waypoint{0}_{1}", this.waypointTrack, this.waypointNumber );
			
		var placeable = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag( placeableName );
			
		if ( placeable == null )
		{
			// A missing next tag means the track has ended, and the zombie detonates there.
			this.Explode();
			return;
		}
			
		this.currentWaypoint = placeable.GetPosition();
	}

	public void Explode()
	{
		scriptedEntity.EOSWorld.getEntitiesInRange( scriptedEntity.pos, 15, null, ref scriptedEntity.nearEntities );

		// The filled array is read up to the first null entry.
		for ( var i = 0; i < scriptedEntity.nearEntities.Length; i++ )
		{
			if ( scriptedEntity.nearEntities[ i ] == null )
				break;
			
			if ( scriptedEntity.nearEntities[ i ].entityTypeID == EntityType.Player )
				((PlayerEntity)scriptedEntity.nearEntities[ i ]).receiveDamage( DamageType.Explosive, 200, scriptedEntity );
		}
	
		// The placeable at cell (158, 113) also takes 200 explosive damage when it exists.
		var destructible = scriptedEntity.EOSWorld.placeableLayer.GetPlaceable( new Point( 158, 113 ) );
		
		if ( destructible != null )
			destructible.receiveDamage( DamageType.Explosive, 200, scriptedEntity, true );

		BlastIndicator.SetIndicator( 5, scriptedEntity.pos.x, scriptedEntity.pos.y, scriptedEntity.EOSWorld, 0, -1 );
						
		this.scriptedEntity.kill();
	}
	
	public bool IsOnPlatform()
	{
		// Checks size.x + 1 tiles on the row just below the feet; for size.x 2 that is columns x,
		// x+1 and x+2, and all must be ArkCoPlatform.
		for ( var i = 0; i < scriptedEntity.size.x + 1; i++ )
		{
			if ( scriptedEntity.EOSWorld.GetForeground( (int)scriptedEntity.pos.x + i, (int)( scriptedEntity.pos.y + scriptedEntity.size.y ) ) != TerrainType.ArkCoPlatform )
				return false;
		}
			
		return true;
	}
}

public class HolidayZombieGlobalAggro : FState<BaseCreature>
{
	public static HolidayZombieGlobalAggro i = new HolidayZombieGlobalAggro();

	public void doEnter( FSM<BaseCreature> fsm, HolidayZombie entity )
	{
	}
	
	public void doExecute( FSM<BaseCreature> fsm, HolidayZombie entity )
	{
	}
}

public class HolidayZombieWander : FState<BaseCreature>
{
	private const float MAX_WALL_TIME = 2;
	public static HolidayZombieWander i = new HolidayZombieWander();

	public void doEnter( FSM<BaseCreature> fsm, HolidayZombie entity )
	{
	}

	public void collideTerrain( FSM<BaseCreature> fsm, HolidayZombie entity, TraceResult trace )
	{
		// On a horizontal wall hit while standing, it jumps with about 80% chance at the
		// creature's jumpPower.
		if ( trace.collision.x && entity.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2 )
			entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
		
		entity.lastTrace = trace;
	}

	public void doExecute( FSM<BaseCreature> fsm, HolidayZombie entity )
	{
		if ( entity.scriptedEntity.pos.x > entity.currentWaypoint.x )
			entity.scriptedEntity.accel.x = -entity.WANDER_SPEED;
		else
			entity.scriptedEntity.accel.x = entity.WANDER_SPEED;

		// Within 3.5 units horizontally, the vertical gap decides whether to end a jump, jump up,
		// or drop down.
		if ( Mathf.Abs( entity.scriptedEntity.pos.x - entity.currentWaypoint.x ) < 3.5f )
		{
			// Ends a running jump once the zombie is above or less than 3 units below the
			// waypoint, which gives gravity back.
			if ( ! entity.jumpTimer.expired() && entity.currentWaypoint.y + 3 > entity.scriptedEntity.pos.y )
			{
				entity.jumpTimer.forceDone();
				return;
			}
			
			// The waypoint is higher on screen, since y grows downward.
			if ( entity.currentWaypoint.y < entity.scriptedEntity.pos.y )
			{
				if ( entity.scriptedEntity.standing && entity.jumpTimer.expired() )
				{
					entity.jumpTimer.reset();
					// The height gap is truncated before scaling: a gap of 4.7 becomes 4, giving
					// vel.y of -80.
					entity.forceJump( (int)( entity.scriptedEntity.pos.y - entity.currentWaypoint.y ) * 20 );
					entity.scriptedEntity.accel.x = 0;
					entity.scriptedEntity.vel.x = 0;

				}
				return;
			}
			
			// When the waypoint is more than 4 units away vertically and the zombie stands on a
			// platform, nudging it down 0.1 each tick with no horizontal motion lets it sink
			// through.
			if ( Mathf.Abs( entity.scriptedEntity.pos.y - entity.currentWaypoint.y ) > 4 && entity.IsOnPlatform() )
			{
				entity.scriptedEntity.pos.y += 0.1f;
				entity.scriptedEntity.accel.x = 0;
				entity.scriptedEntity.vel.x = 0;
				return;
			}
		}

		// Reaching the waypoint advances the track, and past the last waypoint this explodes.
		if ( Vector2.Distance( entity.scriptedEntity.pos, entity.currentWaypoint ) < 3.75f )
		{
			entity.GetNextWaypoint();
			return;
		}
	}
}
