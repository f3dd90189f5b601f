/*
 * Drives a deployed harvester that crawls sideways along the floor, or along the ceiling when the
 * customData key ceilHarv is 1, and chips formation tiles in its column. init reads stats and
 * tuning from the deployable data and starts a looping sound. update runs only where IsClient is
 * false: it picks a travel direction once from the deploy vector. Then, on each mineRate tick, it
 * either damages the first formation found within three rows and stops, or it accelerates
 * sideways. When lifetime runs out or health reaches zero, it plays Death and kills itself on that
 * animation's last frame.
 */
using UnityEngine;

[Factory( Categories.Deployables, "AutoHarvester" )]
public class AutoHarvester : ScriptedEntityBehaviour
{
	private Deployable deployable;
	/// <summary>
	/// -1 means no direction has been chosen yet; 1 moves toward negative x and 2 toward positive
	/// x.
	/// </summary>
	private int moveDirection = -1;
	private bool unDeploy;
	private int damageApplied = 5;
	private int dropMod = 5;
	private Timer mineRate = new Timer( 0.1 );
	private Timer myLifeTime = new Timer( 0 );
	private bool ceilingHarvester;
	private SoundInstance loopSound;
	private float lastXPos;

	public override void init()
	{
		deployable = (Deployable)scriptedEntity;
		var data = (DeployableData)deployable.data;
		deployable.health = data.health;
		myLifeTime.set(data.lifeTime);
		deployable.nearEntityRange = data.nearEntityRange;

		// Missing keys fall back to 5 damage and a drop rate of 5, and both are passed on to
		// DamageFormation.
		data.customData.getInt( "dmgapplied", out damageApplied, 5 );
		data.customData.getInt( "droprate", out dropMod, 5 );
		int temp = 0;
		data.customData.getInt( "ceilHarv", out temp, 0 );
		if( temp == 1 )
			ceilingHarvester = true;

		deployable.maxVel.x = 5f;
		deployable.bounciness = 0;

		base.init();

		if( data.loopSound != string.Empty )
		{
			loopSound = gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>( data.loopSound ), deployable.pos );
			loopSound.loop = true;
		}
	}
	
	public override void update()
	{
		// Clients return before anything runs, base.update included, so movement, mining and death
		// happen only where IsClient is false.
		if( gc.net.IsClient )
			return;

		if( unDeploy == false)
		{
			// This runs once to determine which way face and move
			if( moveDirection == -1 )
			{
				// When customData supplies movedir, that value is kept and the rest of this frame
				// is skipped.
				if( deployable.data.customData.getInt( "movedir", out moveDirection, -1 ) )
					return;

				// With no deploy vector the direction stays -1, so this check repeats next frame.
				if( deployable.deployVector == Vector2.zero)
					return;

				// The angle is normalized to 0–360. Example: vector (1,1) gives 45, so direction 2
				// and rotation 270. Vector (0,-1) gives 270, which is not above 270, so it gets
				// direction 1.
				float angle = Mathf.Atan2( deployable.deployVector.y, deployable.deployVector.x ) * Mathf.Rad2Deg;  
				if( angle < 0 )
					angle = 360 + angle;

				if ( angle > 270 || ( angle < 90 && angle >= 0 ) ) {
					moveDirection = 2;
					deployable.rotation = 270;
				}
				else {
					moveDirection = 1;
					deployable.rotation = 90;
				}
			}

			// Start Animation if not already
			deployable.SetAnimation( "Move" );

			// Decide if Death is in order
			if( myLifeTime.expired() || deployable.health == 0 )
			{
				deployable.SetAnimation( "Death" );
				deployable.currentAnim.rewind();
				// unDeploy stops this whole block on later frames, but the Death-frame check below
				// still runs every frame.
				unDeploy = true;
				if( loopSound != null )
				{
					loopSound.Stop();
					loopSound = null;
				}
			}

			if( deployable.currentAnim == deployable.anims[ "Move" ] && mineRate.expired() )
			{
				mineRate.reset();
				bool canFall = false;
				// Check for New Formations to Mine

				for( int i = 0; i < 3 && !canFall; i++ )
				{
					Point tile;
					if( ceilingHarvester )
						tile = new Point( (int)(deployable.pos.x +0.5), (int)( deployable.pos.y -2 + i ) );
					else
						tile = new Point( (int)(deployable.pos.x +0.5), (int)( deployable.pos.y +2 - i ) );
					if( deployable.EOSWorld.GetForeground( tile.x, tile.y ) == TerrainType.Formation )
					{
						deployable.EOSWorld.formationManager.DamageFormation( tile.x, tile.y, deployable.EOSWorld, damageApplied, dropMod, null );
						// Set pos, vel, and acell to zero
						deployable.accel = Vector2.zero;
						deployable.vel = Vector2.zero;
						// Snapping x to the tile column keeps the harvester over the formation
						// while it mines.
						deployable.pos.x = tile.x;
						canFall = true;
					}
				}

				// If you didn't find one move forward a tile
				if( !canFall )
				{
					switch( moveDirection )
					{
					case 1:
						deployable.accel.x = -5f;
						break;
					case 2:
						deployable.accel.x = 5f;
						break;
					}
				}

				if( ceilingHarvester )
				{
					// lastXPos still holds the previous frame's x. So -50 applies while mining or
					// moving, and -20 applies when the harvester is stuck in place.
					if( canFall || deployable.pos.x != lastXPos )
						deployable.accel.y = -50f;
					else
						deployable.accel.y = -20f;
				}
			}

			if( loopSound != null )
				loopSound.Position = deployable.pos;
		}

		lastXPos = deployable.pos.x;
		// The entity is killed only once the Death animation reaches its final frame.
		if( deployable.currentAnim == deployable.anims[ "Death" ] && deployable.currentAnim.frame == deployable.currentAnim.sequence.Length -1 )
		{
			if( loopSound != null )
			{
				loopSound.Stop();
				loopSound = null;
			}
			deployable.kill();
		}

		base.update ();
	}

	public override void onKill ()
	{
		if( loopSound != null )
		{
			loopSound.Stop();
			loopSound = null;
		}
	}
}
