/*
 * Drives a deployed miner that moves left, right or along its own column and burns tiles in its
 * path with Heat damage. init loads stats, a base dig speed and a tool pick data entry whose
 * per-terrain values set how fast each block is dug. update runs only where IsClient is false and
 * picks a direction once. Then, on each mineRate tick, it turns the time elapsed since the
 * previous tick into fractional damage held per row in damageRemainders, and applies the whole
 * part through DoDamageTile. GetDigSpeed sets digSpeed for each tile just before that tile's
 * damage is computed.
 */
using System;
using UnityEngine;

[Factory( Categories.Deployables, "AutoMiner" )]
public class AutoMiner : ScriptedEntityBehaviour
{
	private Deployable deployable;
	private DeployableData deployableData;
	private int moveDirection = -1;
	private bool unDeploy;
	private Timer mineRate = new Timer( 0.1 );
	private Timer myLifeTime = new Timer( 0 );
	/// <summary>
	/// Fractional damage carried between ticks, one slot per dug row; only whole units ever reach
	/// DoDamageTile.
	/// </summary>
	private double[] damageRemainders;
	/// <summary>
	/// Game time of the previous mining tick, so each tick's damage scales with the time since
	/// then.
	/// </summary>
	private double lastDigTime;
	/// <summary>
	/// Divisor of the damage rate: each tick adds (100 / digSpeed) * elapsed, so higher values dig
	/// more slowly.
	/// </summary>
	private double digSpeed = 10;
	/// <summary>
	/// Chooses whether GetDigSpeed reads foreground or background pick values, and is passed as
	/// DoDamageTile's first argument.
	/// </summary>
	private bool foregroundMode = true;
	/// <summary>
	/// 0 digs only the tile at row y-1 ahead; any other value digs rows y-1, y and y+1.
	/// </summary>
	private int extraTiles;
	private ToolPickData laserPickData;
	private SoundInstance loopSound;


	public override void init()
	{
		deployable = (Deployable)scriptedEntity;
		deployableData = (DeployableData)deployable.data;
		deployable.health = deployableData.health;
		myLifeTime.set(deployableData.lifeTime);
		deployable.nearEntityRange = deployableData.nearEntityRange;

		float temp = 0;
		deployableData.customData.getFloat( "digSpeed", out temp, 10f );
		digSpeed = temp;
		// Because lastDigTime starts at init, the first tick's damage covers all the time since
		// deployment, including frames spent waiting for a direction.
		lastDigTime = gc.system.Time;

		deployable.maxVel.x = 5f;
		deployable.bounciness = 0;

		string hold = string.Empty;
		// pick_laser is used when customData has no pickdata key; if the lookup yields null,
		// GetDigSpeed falls back to 10.
		deployableData.customData.getString( "pickdata", out hold, "pick_laser" );
		laserPickData = EGame.i.getDatabase().getTangible<ToolPickData>( hold );

		base.init();

		if( deployableData.loopSound != string.Empty )
		{
			loopSound = gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>( deployableData.loopSound ), deployable.pos );
			loopSound.loop = true;
		}

		damageRemainders = new double[3];
		deployable.size = deployableData.size;
	}
	
	public override void update()
	{
		// Clients return before anything runs, base.update included.
		if( gc.net.IsClient )
			return;

		if( unDeploy == false)
		{
			// This runs once to determine which way face and move
			if( moveDirection == -1 )
			{
				// When customData supplies movedir, that value is kept and this frame ends early.
				// It is also the only way to get direction 0.
				if( deployable.data.customData.getInt( "movedir", out moveDirection, -1 ) )
					return;

				// With no deploy vector the direction stays -1, so the check repeats next frame.
				if( deployable.deployVector == Vector2.zero)
					return;

				// Example: vector (-1,0) gives 180, so direction 1 with rotation 90. Vector (1,-1)
				// gives -45, which normalizes to 315, so direction 2 with rotation 270.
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
				// unDeploy stops this block on later frames, while the Death-frame check below
				// keeps running.
				unDeploy = true;
				if( loopSound != null )
				{
					loopSound.Stop();
					loopSound = null;
				}
			}

			if( deployable.currentAnim == deployable.anims[ "Move" ] && mineRate.expired() )
			{
				// Tile under the miner's center, with each coordinate rounded by adding 0.5 before
				// truncating.
				Point tile = new Point( (int)(deployable.pos.x +0.5), (int)(deployable.pos.y +0.5) );
				bool hitWall = false;
				switch( moveDirection )
				{
				case 0:
				{
					tile = new Point( (int)(deployable.pos.x +0.5), (int)(deployable.pos.y +0.5) );
					// Steps past up to two empty rows in +y to find the tile to damage. Its
					// digSpeed is looked up first so the rate matches that block.
					if( deployable.EOSWorld.GetForeground( tile.x, tile.y ) == TerrainType.Empty )
					{
						tile.y++;
						if( deployable.EOSWorld.GetForeground( tile.x, tile.y ) == TerrainType.Empty )
							tile.y++;
					}
					GetDigSpeed( tile );
					// Example: digSpeed 40 and 0.1 elapsed add 0.25. After five such ticks the
					// slot holds 1.25, so 1 damage is applied and 0.25 carries over.
					damageRemainders[1] += (100/digSpeed)*(gc.system.Time - lastDigTime);
					if( damageRemainders[1] > 1 )
					{
						deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[1] ), tile.x, tile.y, true, true );
					}
					// Keeps x aligned with the column being dug.
					deployable.pos.x = tile.x;
				}
					break;
				case 1:
				{
					// See if you can dig Left
					tile.x--;
					// The one-row branch checks only row y-1 in the column ahead. The three-row
					// branch checks y-1, y and y+1 in that column, into slots 0, 1 and 2.
					if( extraTiles == 0 )
					{
						tile.y--;
						// Only tiles that TileRules counts as editable accumulate damage and mark
						// a wall.
						if( TileRules.IsEditable( deployable.EOSWorld.GetForeground( tile.x, tile.y ) ) )
						{
							GetDigSpeed( tile );
							damageRemainders[0] += (100/digSpeed)*(gc.system.Time - lastDigTime);
							hitWall = true;
							if( damageRemainders[0] > 1 )
							{
								deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[0] ), tile.x, tile.y, true, true );
							}
						}
					}
					else
					{
						tile.y--;
						if( TileRules.IsEditable( deployable.EOSWorld.GetForeground( tile.x, tile.y ) ) )
						{
							GetDigSpeed( tile );
							damageRemainders[0] += (100/digSpeed)*(gc.system.Time - lastDigTime);
							hitWall = true;
							if( damageRemainders[0] > 1 )
							{
								deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[0] ), tile.x, tile.y, true, true );
							}
						}
						tile.y++;
						if( TileRules.IsEditable( deployable.EOSWorld.GetForeground( tile.x, tile.y ) ) )
						{
							GetDigSpeed( tile );
							damageRemainders[1] += (100/digSpeed)*(gc.system.Time - lastDigTime);
							hitWall = true;
							if( damageRemainders[1] > 1 )
							{
								deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[1] ), tile.x, tile.y, true, true );
							}
						}
						tile.y++;
						if( TileRules.IsEditable( deployable.EOSWorld.GetForeground( tile.x, tile.y ) ) )
						{
							GetDigSpeed( tile );
							damageRemainders[2] += (100/digSpeed)*(gc.system.Time - lastDigTime);
							hitWall = true;
							if( damageRemainders[2] > 1 )
							{
								deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[2] ), tile.x, tile.y, true, true );
							}
						}
					}
					// While any tile ahead is being dug, the miner stops horizontally. Otherwise
					// it accelerates left, capped by the maxVel.x of 5 set in init.
					if( hitWall )
					{
						deployable.accel.x = 0;
						deployable.vel.x = 0;
					}
					else
						deployable.accel.x = -5f;
				}
					break;
				case 2:
				{
					// See if you can dig Right
					tile.x++;
					if( extraTiles == 0 )
					{
						tile.y--;
						if( TileRules.IsEditable( deployable.EOSWorld.GetForeground( tile.x, tile.y ) ) )
						{
							GetDigSpeed( tile );
							damageRemainders[2] += (100/digSpeed)*(gc.system.Time - lastDigTime);
							hitWall = true;
							if( damageRemainders[2] > 1 )
							{
								deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[2] ), tile.x, tile.y, true, true );
							}
						}
					}
					else
					{
						tile.y--;
						if( TileRules.IsEditable( deployable.EOSWorld.GetForeground( tile.x, tile.y ) ) )
						{
							GetDigSpeed( tile );
							damageRemainders[0] += (100/digSpeed)*(gc.system.Time - lastDigTime);
							hitWall = true;
							if( damageRemainders[0] > 1 )
							{
								deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[0] ), tile.x, tile.y, true, true );
							}
						}
						tile.y++;
						if( TileRules.IsEditable( deployable.EOSWorld.GetForeground( tile.x, tile.y ) ) )
						{
							GetDigSpeed( tile );
							damageRemainders[1] += (100/digSpeed)*(gc.system.Time - lastDigTime);
							hitWall = true;
							if( damageRemainders[1] > 1 )
							{
								deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[1] ), tile.x, tile.y, true, true );
							}
						}
						tile.y++;
						if( TileRules.IsEditable( deployable.EOSWorld.GetForeground( tile.x, tile.y ) ) )
						{
							GetDigSpeed( tile );
							damageRemainders[2] += (100/digSpeed)*(gc.system.Time - lastDigTime);
							hitWall = true;
							if( damageRemainders[2] > 1 )
							{
								deployable.EOSWorld.DoDamageTile( foregroundMode, TileDamageType.Heat, true, (int)Math.Floor( damageRemainders[2] ), tile.x, tile.y, true, true );
							}
						}
					}
					// Same stop-or-advance rule as the left case, accelerating toward positive x.
					if( hitWall )
					{
						deployable.accel.x = 0;
						deployable.vel.x = 0;
					}
					else
						deployable.accel.x = 5f;
				}
					break;
				}

				// Removes the whole units just applied and keeps only the fractions for the next
				// tick; a slot at or below 1 keeps accumulating.
				damageRemainders[0] -= Math.Floor( damageRemainders[0] );
				damageRemainders[1] -= Math.Floor( damageRemainders[1] );
				damageRemainders[2] -= Math.Floor( damageRemainders[2] );
				// Stamped only on mining ticks, so the next tick's elapsed time spans every frame
				// in between.
				lastDigTime = gc.system.Time;
			}

			// Keeps the looping sound positioned on the miner as it moves.
			if( loopSound != null )
				loopSound.Position = deployable.pos;
		}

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

	/// <summary>
	/// Sets digSpeed from the pick data for the block at tile. Callers add damage right after, so
	/// the rate reflects the block being hit.
	/// </summary>
	private void GetDigSpeed( Point tile )
	{
		// Without pick data every block digs at the default rate of 10.
		if( laserPickData == null )
		{
			digSpeed = 10;
			return;
		}

		TerrainType blockType = deployable.EOSWorld.GetForeground( tile.x, tile.y );
		// An empty tile defers to the one at y+1. If that one is empty too, the default of 10 is
		// used.
		if( blockType == TerrainType.Empty )
		{
			blockType = deployable.EOSWorld.GetForeground( tile.x, tile.y+1 );
			if( blockType == TerrainType.Empty )
			{
				digSpeed = 10;
				return;
			}
		}

		// Terrain types not listed below leave digSpeed at whatever value it last held.
		if( foregroundMode )
		{
			switch( blockType )
			{
			case TerrainType.Dirt:
				digSpeed = laserPickData.foreDirt;
				break;
			case TerrainType.Rock:
				digSpeed = laserPickData.foreRock;
				break;
			case TerrainType.Mud:
				digSpeed = laserPickData.foreMud;
				break;
			case TerrainType.Clay:
				digSpeed = laserPickData.foreClay;
				break;
			case TerrainType.Aluminum:
				digSpeed = laserPickData.foreAluminum;
				break;
			case TerrainType.Titanium:
				digSpeed = laserPickData.foreTitanium;
				break;
			case TerrainType.Uranium:
				digSpeed = laserPickData.foreUranium;
				break;
			case TerrainType.Radium:
				digSpeed = laserPickData.foreRadium;
				break;
			case TerrainType.Promethium:
				digSpeed = laserPickData.forePromethium;
				break;
			case TerrainType.Ice:
				digSpeed = laserPickData.foreIce;
				break;
			case TerrainType.DarkMatter:
				digSpeed = laserPickData.foreDarkMatter;
				break;
			case TerrainType.Biomass:
				digSpeed = laserPickData.foreBiomass;
				break;
			case TerrainType.StructureDirt:
				digSpeed = laserPickData.foreStructDirt;
				break;
			case TerrainType.StructureClay:
				digSpeed = laserPickData.foreStructClay;
				break;
			case TerrainType.StructureMud:
				digSpeed = laserPickData.foreStructMud;
				break;
			case TerrainType.StructureRock:
				digSpeed = laserPickData.foreStructRock;
				break;
			case TerrainType.StructureIce:
				digSpeed = laserPickData.foreStructIce;
				break;
			case TerrainType.StructureAluminum:
				digSpeed = laserPickData.foreStructAluminum;
				break;
			case TerrainType.StructureTitanium:
				digSpeed = laserPickData.foreStructTitanium;
				break;
			case TerrainType.StructureUranium:
				digSpeed = laserPickData.foreStructUranium;
				break;
			case TerrainType.StructurePromethium:
				digSpeed = laserPickData.foreStructPromethium;
				break;
			case TerrainType.StructureRadium:
				digSpeed = laserPickData.foreStructRadium;
				break;
			case TerrainType.StructureDarkMatter:
				digSpeed = laserPickData.foreStructDarkMatter;
				break;
			case TerrainType.StructureBiomass:
				digSpeed = laserPickData.foreStructBiomass;
				break;
			}
		}
		else
		{
			// Background mode reads the background of tile itself, not the y+1 fallback. It uses 1
			// when that tile is empty, so damage accrues ten times faster than at the default of
			// 10.
			blockType = deployable.EOSWorld.GetBackground( tile.x, tile.y );
			if( blockType == TerrainType.Empty )
			{
				digSpeed = 1;
				return;
			}

			switch( blockType )
			{
			case TerrainType.Dirt:
				digSpeed = laserPickData.backDirt;
				break;
			case TerrainType.Rock:
				digSpeed = laserPickData.backRock;
				break;
			case TerrainType.Mud:
				digSpeed = laserPickData.backMud;
				break;
			case TerrainType.Clay:
				digSpeed = laserPickData.backClay;
				break;
			case TerrainType.Aluminum:
				digSpeed = laserPickData.backAluminum;
				break;
			case TerrainType.Titanium:
				digSpeed = laserPickData.backTitanium;
				break;
			case TerrainType.Uranium:
				digSpeed = laserPickData.backUranium;
				break;
			case TerrainType.Radium:
				digSpeed = laserPickData.backRadium;
				break;
			case TerrainType.Promethium:
				digSpeed = laserPickData.backPromethium;
				break;
			case TerrainType.Ice:
				digSpeed = laserPickData.backIce;
				break;
			case TerrainType.DarkMatter:
				digSpeed = laserPickData.backDarkMatter;
				break;
			case TerrainType.Biomass:
				digSpeed = laserPickData.backBiomass;
				break;
			case TerrainType.StructureDirt:
				digSpeed = laserPickData.backStructDirt;
				break;
			case TerrainType.StructureClay:
				digSpeed = laserPickData.backStructClay;
				break;
			case TerrainType.StructureMud:
				digSpeed = laserPickData.backStructMud;
				break;
			case TerrainType.StructureRock:
				digSpeed = laserPickData.backStructRock;
				break;
			case TerrainType.StructureIce:
				digSpeed = laserPickData.backStructIce;
				break;
			case TerrainType.StructureAluminum:
				digSpeed = laserPickData.backStructAluminum;
				break;
			case TerrainType.StructureTitanium:
				digSpeed = laserPickData.backStructTitanium;
				break;
			case TerrainType.StructureUranium:
				digSpeed = laserPickData.backStructUranium;
				break;
			case TerrainType.StructurePromethium:
				digSpeed = laserPickData.backStructPromethium;
				break;
			case TerrainType.StructureRadium:
				digSpeed = laserPickData.backStructRadium;
				break;
			case TerrainType.StructureDarkMatter:
				digSpeed = laserPickData.backStructDarkMatter;
				break;
			case TerrainType.StructureBiomass:
				digSpeed = laserPickData.backStructBiomass;
				break;
			}
		}
	}

	/// <summary>
	/// Stops the loop sound if the entity is killed while it is still playing.
	/// </summary>
	public override void onKill ()
	{
		if( loopSound != null )
		{
			loopSound.Stop();
			loopSound = null;
		}
	}
}
