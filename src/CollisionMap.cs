using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tile collision grid. data is indexed [y, x], and the trace and raycast code treats one tile as
/// one world unit, which is why positions are floored directly into tile indexes.
/// </summary>
public class CollisionMap
{
	#region TCMap Constants
	
	private const float H = 0f; // half

	private const float N = 0f; // none

	private const float M = 0;

	private const int SOLID = 1;

	private const int NON_SOLID = 0;
	#endregion

	#region Public member variables

	/// <summary>
	/// Contains tile collision level data.
	/// </summary>
	public Tile[,] data;

	/// <summary>
	/// Name of the level.
	/// </summary>
	public string name;
	#endregion

	#region Private member variables
	/// <summary>
	/// Tile definitions keyed by id. The constructor falls back to defaultTileDef when none is
	/// given.
	/// </summary>
	private Dictionary<int, int[]> tiledef;

	public static Dictionary<int, int[]> defaultTileDef;

	/// <summary>
	/// Highest key in tiledef. It starts at 1, so it never drops below 1 even when every key is
	/// smaller.
	/// </summary>
	private int lastSlope = 1;

	/// <summary>
	/// Scratch buffer that SampleAllNeighbours overwrites on every GetSlopeType call, so its
	/// contents are only valid until the next call.
	/// </summary>
	private Point[] sampleAllNeigh = new Point[8];
	#endregion

	#region Public member metods

	public CollisionMap()
	{
	}

	/*************************/
	/** Constructor          */
	/*************************/
	/// <param name="tileSize">
	/// Tile size of each tile in the collision map.
	/// </param>
	/// <param name="data">
	/// Collision data stored as an array of ints. They must match
	/// TCMap definitions NON_SOLID or SOLID.
	/// </param>
	/// <param name="width">
	/// Width of the collision map to be generated from the array.
	/// </param>
	/// <param name="height">
	/// Height of the collision map to be generated from the array.
	/// </param>
	public CollisionMap(int tileSize, Tile[,] data, int width,
		int height, Dictionary<int, int[]> tiledef)
	{
		this.tileSize = tileSize;
		this.data = data;
		this.width = width;
		this.height = height;

		// With a null tiledef, init() must already have run. Otherwise this.tiledef stays null and
		// the key loop below throws.
		if (tiledef != null)
		{
			this.tiledef = tiledef;
		}
		else
		{
			this.tiledef = defaultTileDef;
		}

		foreach (int k in this.tiledef.Keys)
		{
			if (k > lastSlope)
			{
				lastSlope = k;
			}
		}
	}
	
	public int tileSize = 8;
	
	public int width = 1;
	
	public int height = 1;

	/// <summary>
	/// Perform a squared raycast with a CollisionMap and finds
	/// the first collidable voxel it hits.
	/// </summary>
	/// <param name="x"> Starting x coordinate in world units (not tiles) </param>
	/// <param name="y"> Starting y coordinate in world units (not tiles) </param>
	/// <param name="w">  Width of the ray box </param> 
	/// <param name="vx"> Horizontal component of vector of ray direction </param> 
	/// <param name="fy"> Vertical component of vector ray direction  </param>
	/// <param name="test"> Perform extra test for a hit when the voxel is
	/// non-empty delegate, supplied tile position as parameter, returns bool result of if the collision should be ignored (terrain is solid by default)
	/// true result supplied to parameters : i is tile x, j is tile y </param>
	/// <param name="distance"> Ouput distance to collidable voxel. Equal to vector magnitude of 
	/// ray times fraction of the vector traveled. </param>
	/// <param name="tile"> Output voxel location of hit. May be set to any nonempty
	/// value when no hit is returned.</param>
	/// <returns><c>true</c> if a collison with an occupied voxel is found before the ray leaves the map,
	/// or <c>false</c> otherwise.</returns>
	public virtual bool raycastSquared(float x, float y, float w,
		float vx, float fy,
		CollisionTest test,
		out float distance, out Point tile)
	{ 
		distance = 0;

		tile = new Point();
		return false;
	}

	/// <summary>
	/// Perform a voxel raycast with a CollisionMap and finds
	/// the first collidable voxel it hits.
	/// </summary>
	/// <param name="x"> Starting x coordinate in world units (not tiles) </param>
	/// <param name="y"> Starting y coordinate in world units (not tiles) </param>
	/// <param name="vx"> Horizontal component of vector of ray direction </param> 
	/// <param name="vy"> Vertical component of vector ray direction  </param>
	/// <param name="foreground"> True if the ray should be tested against the foreground, false
	/// otherwise. </param>
	/// <param name="test"> Perform extra test for a hit when the voxel is
	/// non-empty delegate, supplied tile position as parameter, returns bool result of if the collision should be ignored (terrain is solid by default)
	/// true result supplied to parameters : i is tile x, j is tile y </param>
	/// <param name="distance"> Ouput distance to collidable voxel. Equal to vector magnitude of 
	/// ray times fraction of the vector traveled. </param>
	/// <param name="tile"> Output voxel location of hit. May be set to any nonempty
	/// value when no hit is returned.</param>
	/// <returns><c>true</c> if a collison with an occupied voxel is found before the ray leaves the map,
	/// or <c>false</c> otherwise.</returns>
	public virtual bool raycastTest(float x, float y,
		float vx, float vy, bool foreground, CollisionTest test,
		out float distance, out Point tile)
	{
		tile = new Point(0, 0);
		distance = 0;

		// Each sample advances at most half a tile along the longer axis. With vx = 3 and vy = 1
		// there are 6 steps of (0.5, 0.1667). A zero vector gives 0 steps, so the loop is skipped
		// and the call returns false.
		var steps = Mathf.CeilToInt(Mathf.Max(Mathf.Abs(vx), Mathf.Abs(vy)) / 0.5f);

		var stepX = vx / steps;
		var stepY = vy / steps;

		var stepX2 = x;
		var stepY2 = y;

		var st = new Vector2(stepX, stepY).magnitude;

		// The start point itself is never tested. The first sample is one step along the ray.
		for (int i = 0; i < steps; i++)
		{
			stepX2 += stepX;
			stepY2 += stepY;
			// distance is the path length up to the sample that hit, not to the exact tile
			// boundary, so it can overshoot by up to one step.
			distance += st;

			var i2 = Mathf.FloorToInt(stepX2);
			var j2 = Mathf.FloorToInt(stepY2);

			// Leaving the map ends the ray as a miss, even if solid tiles lie beyond.
			if (i2 < 0 || i2 >= width) return false;
			if (j2 < 0 || j2 >= height) return false;

			// A true result from test counts as a hit at (i2, j2).
			if (test(foreground, i2, j2))
			{
				tile.x = i2;
				tile.y = j2;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Perform a voxel raycast with a CollisionMap and finds
	/// the first collidable voxel it hits.
	/// </summary>
	/// <param name="x"> Starting x coordinate in world units (not tiles) </param>
	/// <param name="y"> Starting y coordinate in world units (not tiles) </param>
	/// <param name="vx"> Horizontal component of vector of ray direction </param> 
	/// <param name="vy"> Vertical component of vector ray direction  </param>
	/// <param name="distance"> Ouput distance to collidable voxel. Equal to vector magnitude of 
	/// ray times fraction of the vector traveled. </param>
	/// <param name="tile"> Output voxel location of hit. May be set to any nonempty
	/// value when no hit is returned.</param>
	/// <returns><c>true</c> if a collison with an occupied voxel is found before the ray leaves the map,
	/// or <c>false</c> otherwise.</returns>
	public virtual bool raycastBackground(float x, float y,
		float vx, float vy,
		out float distance, out Point tile)
	{
		tile = new Point(0, 0);
		distance = 0;

		var steps = Mathf.CeilToInt(Mathf.Max(Mathf.Abs(vx), Mathf.Abs(vy)) / 0.5f);

		var stepX = vx / steps;
		var stepY = vy / steps;

		var stepX2 = x;
		var stepY2 = y;

		var st = new Vector2(stepX, stepY).magnitude;

		for (int i = 0; i < steps; i++)
		{
			stepX2 += stepX;
			stepY2 += stepY;
			distance += st;

			var i2 = Mathf.FloorToInt(stepX2);
			var j2 = Mathf.FloorToInt(stepY2);

			if (i2 < 0 || i2 >= width) return false;
			if (j2 < 0 || j2 >= height) return false;

			var data = (int)this.data[j2, i2].background;
			// Any nonzero background value stops the ray.
			if (data != 0)
			{
				tile.x = i2;
				tile.y = j2;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Perform a voxel raycast with a CollisionMap and finds
	/// the first collidable voxel it hits.
	/// </summary>
	/// <param name="x"> Starting x coordinate in world units (not tiles) </param>
	/// <param name="y"> Starting y coordinate in world units (not tiles) </param>
	/// <param name="vx"> Horizontal component of vector of ray direction </param> 
	/// <param name="vy"> Vertical component of vector ray direction  </param>
	/// <param name="distance"> Ouput distance to collidable voxel. Equal to vector magnitude of 
	/// ray times fraction of the vector traveled. </param>
	/// <param name="tile"> Output voxel location of hit. May be set to any nonempty
	/// value when no hit is returned.</param>
	/// <param name="placeableMask"> Bitmask to usd when testing against collision placeables</param>
	/// <returns><c>true</c> if a collison with an occupied voxel is found before the ray leaves the map,
	/// or <c>false</c> otherwise.</returns>
	public virtual bool raycastCollision(float x, float y,
										 float vx, float vy,
										 out float distance, out Point tile, CollisionType placeableMask = CollisionType.None)
	{
		tile = new Point(0, 0);
		distance = 0;

		var steps = Mathf.CeilToInt(Mathf.Max(Mathf.Abs(vx), Mathf.Abs(vy)) / 0.5f);

		var stepX = vx / steps;
		var stepY = vy / steps;

		var stepX2 = x;
		var stepY2 = y;

		var st = new Vector2(stepX, stepY).magnitude;

		for (int i = 0; i < steps; i++)
		{
			stepX2 += stepX;
			stepY2 += stepY;
			distance += st;

			var i2 = Mathf.FloorToInt(stepX2);
			var j2 = Mathf.FloorToInt(stepY2);

			if (i2 < 0 || i2 >= width) return false;
			if (j2 < 0 || j2 >= height) return false;

			// Only a collision value of exactly 1 for the given mask counts as a hit.
			if (data[j2, i2].GetCollisionData(placeableMask) == 1)
			{
				tile.x = i2;
				tile.y = j2;
				return true;
			}
		}
		return false;
	}

	/** Trace an object through the tile map following the velocity vector */
	public virtual TraceResult trace(float x, float y, float vx, float vy,
		float objectWidth, float objectHeight, bool ignorePlatforms = false, CollisionType placeableMask = CollisionType.None, bool ignoreFormations = true)
	{
		var res = new TraceResult();
		res.pos = new Vector2(x, y);

		// Substeps are capped at half a tile per axis, as in the raycasts. With vx = 2 and vy =
		// 0.3 there are 4 substeps of (0.5, 0.075).
		var steps = Mathf.CeilToInt(Mathf.Max(Mathf.Abs(vx), Mathf.Abs(vy)) / 0.5f);

		if (steps > 1)
		{
			var moveX = vx / steps;
			var moveY = vy / steps;
			// The loop ends early once both axes have been stopped by collisions.
			for (int i = 0; i < steps && (moveX != 0 || moveY != 0); i++)
			{
				_traceStep(ref res, x, y, moveX, moveY,
					objectWidth, objectHeight, ref vx, ref vy, i, ignorePlatforms, placeableMask, ignoreFormations);

				// _traceStep moves res.pos by the substep and may push it back, so the next
				// substep starts from the resolved position.
				x = res.pos.x;
				y = res.pos.y;

				// A blocked axis is zeroed both for the remaining substeps and in the velocity
				// passed to later calls.
				if (res.collision.x)
				{
					moveX = 0;
					vx = 0;
				}
				if (res.collision.y)
				{
					moveY = 0;
					vy = 0;
				}
				// A slope contact ends the trace after this substep.
				if (res.collision.isSlope)
				{
					break;
				}
			}
		}
		else
		{
			_traceStep(ref res, x, y, vx, vy,
				objectWidth, objectHeight, ref vx, ref vy, 0, ignorePlatforms, placeableMask, ignoreFormations);
		}
		return res;
	}

	/// <summary>
	/// Performs a single small step of a trace ray.
	/// </summary>
	/// <param name="res"></param>
	/// <param name="x"></param>
	/// <param name="y"></param>
	/// <param name="vx"></param>
	/// <param name="vy"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	/// <param name="rvx"></param>
	/// <param name="rvy"></param>
	/// <param name="step">Current step in trace (index of sample)</param>
	/// <param name="ignorePlatforms">Should this trace ignore collisions with platform block ?</param>
	private void _traceStep(ref TraceResult res, float x, float y, float vx, float vy,
		float width, float height, ref float rvx, ref float rvy, int step, bool ignorePlatforms = false, CollisionType placeableMask = CollisionType.None, bool ignoreFormations = true)
	{
		// The move is applied first, then undone per axis if a solid tile is found. The X axis is
		// resolved before Y, and the Y pass reads the corrected res.pos.x.
		res.pos.x += vx;
		res.pos.y += vy;

		// Movement in the x direction
		var t = SlopeType.EMPTY;
		if (vx != 0)
		{
			// signX is the leading-edge offset: the full width when moving right, 0 when moving
			// left.
			var signX = vx > 0 ? width : 0;
			// nVelX puts a left-moving box just past the tile it hit. Hitting tile 4 while moving
			// left gives pos.x = 4 - 0 + 1 = 5.
			var nVelX = vx < 0 ? 1 : 0;

			// Rows spanned by the box, clamped to the map.
			var startY = Mathf.Max(Mathf.Floor(y / 1f), 0);
			var endY = Mathf.Min(Mathf.Ceil((y + height) / 1f), this.height);
			var idX = Mathf.Floor((res.pos.x + signX) / 1f);
			var prevIdX = Mathf.Floor((x + signX) / 1f);

			// The previous column is only checked on the first substep, when the leading edge
			// crosses into a new column that started inside the map. -1 disables the check.
			if (step > 0 || idX == prevIdX || prevIdX < 0 || prevIdX > this.width)
			{
				prevIdX = -1;
			}

			if (idX >= 0 && idX < this.width)
			{
				var mt = SlopeType.EMPTY;
				float tileY = 0;
				for (float j = startY; j < endY; j++)
				{
					if (prevIdX != -1)
					{
						if (prevIdX >= this.width)
						{ t = SlopeType.NONE; }
						else { t = GetSlopeType((int)prevIdX, (int)j); }

						// If the column just left holds a slope at this row, the scan stops so the
						// slope handling wins.
						if (t > SlopeType.NONE) { break; }
					}

					t = GetSlopeType((int)idX, (int)j);

					// Placeable triggers never block. They only record the tile in
					// res.placeableTile.
					if (data[(int)j, (int)idX].foreground == TerrainType.PlaceableTrigger)
					{
						t = SlopeType.NONE;
						res.placeableTile = new Point((int)idX, (int)j);
						continue;
					}
					else if (data[(int)j, (int)idX].foreground == TerrainType.Formation)
					{
						if (ignoreFormations) { continue; }
					}
					else if (data[(int)j, (int)idX].foreground == TerrainType.PlaceableSolid)
					{
						t = SlopeType.NONE;
						res.placeableHit = true;
					}
					else
					{
						var tt = data[(int)j, (int)idX].foreground;
						if ((placeableMask & CollisionType.A) != 0 && tt == TerrainType.PlaceableCollideA)
						{
							t = SlopeType.NONE;
							res.placeableHit = true;
						}
						else if ((placeableMask & CollisionType.A) == 0 && tt == TerrainType.PlaceableCollideA)
						{
							continue;
						}
						else if ((placeableMask & CollisionType.B) != 0 && tt == TerrainType.PlaceableCollideB)
						{
							t = SlopeType.NONE;
							res.placeableHit = true;
						}
						else if ((placeableMask & CollisionType.B) == 0 && tt == TerrainType.PlaceableCollideB)
						{
							continue;
						}
					}

					// res.placeableHit is never reset during a trace, so after one placeable hit
					// the platform skips below stop applying for the rest of the trace.
					if (!res.placeableHit)
					{
						if (ignorePlatforms && data[(int)j, (int)idX].IsPlatform())
						{
							continue;
						}

						// Platform tiles are passed through when underSlope reports the box beyond
						// this tile's slope line.
						if (underSlope(t, x, y, width, height, idX + vx, j + vy) && data[(int)j, (int)idX].IsPlatform())
						{
							continue;
						}
					}

					// NONE is the value that blocks fully here. Slope values are collected instead
					// and resolved after the scan.
					if (t == SlopeType.NONE)
					{
						if (t > SlopeType.NONE && res.collision.isSlope)
						{
							break;
						}
						res.collision.x = true;
						res.tile.x = (int)idX;
						res.tile.y = (int)j;
						res.collision.normalX = Mathf.Sign(vx);

						// Revert the move
						res.pos.x = idX * 1f - signX + nVelX;
						x = res.pos.x;
						rvx = 0;
						// A solid hit cancels any slope found earlier in the column, so
						// _calculateSlope is skipped.
						mt = SlopeType.EMPTY;
						break;
					}
					else if (t != SlopeType.EMPTY)
					{
						// Map slope Triangle
						mt = t;
						tileY = j;
						rvx = 0;
					}
				}

				// Check against any slopes we've found
				if (mt > SlopeType.NONE && _calculateSlope(ref res, x, y, width, height, vx, vy, idX, tileY, mt))
				{
					res.tile.x = (int)idX;
					res.tile.y = (int)tileY;
					res.collision.isSlope = true;
					res.collision.y = true;
				}
			}
		}

		// Whether the X pass ended on a blocking tile. The Y pass uses this to decide how it
		// treats slopes.
		var hasXCollision = t == SlopeType.NONE;

		// Movement in the y direction
		if (vy != 0)
		{
			var signY = vy > 0 ? height : 0;
			var nVelY = vy < 0 ? 1 : 0;

			// Columns come from the position already corrected by the X pass.
			var startX = Mathf.Max(Mathf.Floor(res.pos.x / 1f), 0);
			var endX = Mathf.Min(Mathf.Ceil((res.pos.x + width) / 1f), this.width);
			var idY = Mathf.Floor((res.pos.y + signY) / 1f);
			var prevIdY = Mathf.Floor((y + signY) / 1f);

			if (step > 0 || idY == prevIdY || prevIdY < 0 || prevIdY >= this.height)
			{
				prevIdY = -1;
			}

			if (idY >= 0 && idY < this.height)
			{
				var mt = SlopeType.EMPTY;
				float tileX = 0;
				for (float i = startX; i < endX; i++)
				{
					if (prevIdY != -1)
					{
						t = GetSlopeType((int)i, (int)prevIdY);

						if (t > SlopeType.EMPTY) { break; }
					}
					var newSlopeType = GetSlopeType((int)i, (int)idY);
					// After an X collision, a non-platform slope facing the motion, or a MIDDLE
					// slope, is treated as empty. Any other non-empty tile becomes solid.
					if (!hasXCollision || data[(int)idY, (int)i].IsPlatform())
					{
						t = newSlopeType;
					}
					else
					{
						if (vx < 0 && newSlopeType == SlopeType.LEFT)
						{
							t = SlopeType.EMPTY;
						}
						else if (vx > 0 && newSlopeType == SlopeType.RIGHT)
						{
							t = SlopeType.EMPTY;
						}
						else if (newSlopeType == SlopeType.MIDDLE)
						{
							t = SlopeType.EMPTY;
						}
						else
						{
							t = (newSlopeType == SlopeType.EMPTY) ? SlopeType.EMPTY : SlopeType.NONE;
						}
					}

					if (data[(int)idY, (int)i].foreground == TerrainType.PlaceableTrigger)
					{
						t = SlopeType.NONE;
						res.placeableTile = new Point((int)i, (int)idY);
						continue;
					}
					else if (data[(int)idY, (int)i].foreground == TerrainType.Formation)
					{
						if (ignoreFormations) { continue; }
					}
					else if (data[(int)idY, (int)i].foreground == TerrainType.PlaceableSolid)
					{
						t = SlopeType.NONE;
						res.placeableHit = true;
					}
					else
					{
						var tt = data[(int)idY, (int)i].foreground;
						if ((placeableMask & CollisionType.A) != 0 && tt == TerrainType.PlaceableCollideA)
						{
							t = SlopeType.NONE;
							res.placeableHit = true;
						}
						else if ((placeableMask & CollisionType.A) == 0 && tt == TerrainType.PlaceableCollideA)
						{
							continue;
						}
						else if ((placeableMask & CollisionType.B) != 0 && tt == TerrainType.PlaceableCollideB)
						{
							t = SlopeType.NONE;
							res.placeableHit = true;
						}
						else if ((placeableMask & CollisionType.B) == 0 && tt == TerrainType.PlaceableCollideB)
						{
							continue;
						}
					}

					if (!res.placeableHit)
					{
						if (ignorePlatforms && data[(int)idY, (int)i].IsPlatform())
						{
							continue;
						}

						if (underSlope(t, x, y, width, height, i + vx, idY + vy) && data[(int)idY, (int)i].IsPlatform())
						{
							continue;
						}
					}

					if (t == SlopeType.NONE)
					{
						if (t > SlopeType.NONE && res.collision.isSlope)
						{
							break;
						}
						res.collision.y = true;
						res.tile.x = (int)i;
						res.tile.y = (int)idY;
						res.collision.normalY = Mathf.Sign(vy);

						// Revert the move
						res.pos.y = idY * 1f - signY + nVelY;

						mt = SlopeType.EMPTY;
						break;
					}
					else if (t != SlopeType.EMPTY)
					{
						// Map slope Triangle
						mt = t;
						tileX = i;
						rvy = 0;
					}
				}

				// Check against any slopes we've found
				if (mt > SlopeType.NONE && _calculateSlope(ref res, x, y, width, height, vx, vy, tileX, idY, mt))
				{
					res.tile.x = (int)tileX;
					res.tile.y = (int)idY;
					res.collision.isSlope = true;
					res.collision.y = true;
				}
			}
		}
	}

	/// <summary>
	/// Returns true if bounding box will under a sloped surface, false otherwise
	/// </summary>
	/// <returns></returns>
	/// <param name="t">slope type.</param>
	/// <param name="bX">bounding box left X position</param>
	/// <param name="bY">bounding box bottom Y position.</param>
	/// <param name="bWidth">bounding box width</param>
	/// <param name="bHeight">bounding box height</param>
	/// <param name="tileX">tile X position</param>
	/// <param name="tileY">tile Y position.</param>
	private bool underSlope(SlopeType t, float bX, float bY, float bWidth, float bHeight, float tileX, float tileY)
	{
		// Slope height for tile coordinates, in the same units as bY. Types other than LEFT, RIGHT
		// and MIDDLE leave it at tileY.
		var slope = tileY;
		if (t == SlopeType.LEFT)
		{
			// With tileX = 5 and the box right edge at 5.25, the height is tileY + 0.75.
			slope += Mathf.Max(0, 1f + (tileX - (bX + bWidth)));
		}
		else if (t == SlopeType.RIGHT)
		{
			// This reduces to tileY + max(0, bX - tileX). With bX = 5.25 and tileX = 5, that is
			// tileY + 0.25.
			slope += Mathf.Max(0, -1f + (1f - (tileX - bX)));
		}
		else if (t == SlopeType.MIDDLE)
		{
			var point = new Vector2(tileX + 0.5f, tileY + 0.5f);

			if (bX >= point.x)
			{
				slope = Mathf.Max(0, -1f + (0.5f - (tileX - bX)));
			}
			else
			{
				slope = Mathf.Max(0, 0.5f + (tileX - (bX + bWidth)));
			}

			slope += point.y;
		}

		return (bY + bHeight) > slope;
	}

	/// <summary>
	/// Checks if the bounding box has collided against a sloped surface.
	/// </summary>
	/// <returns><c>true</c>, if collision response was resolved, <c>false</c> otherwise.</returns>
	/// <param name="res"> Collision response.</param>
	/// <param name="bX"> Bounding box left X position. </param>
	/// <param name="bY"> Bounding box bottom Y position.</param>
	/// <param name="bWidth"> Bounding box width </param>
	/// <param name="bHeight"> Bounding box height </param>
	/// <param name="vx"> Velocity x component. </param>
	/// <param name="vy"> Velocity y component.</param>
	/// <param name="tileX"> </param>
	/// <param name="tileY"></param>
	/// <param name="t"></param>
	private bool _calculateSlope(ref TraceResult res,
		float bX, float bY, float bWidth, float bHeight, float vx, float vy,
		float tileX, float tileY, SlopeType t)
	{
		float slope = 0;

		// The slope is measured against the box after this step's movement.
		bX += vx;
		bY += vy;

		if (t == SlopeType.LEFT)
		{
			slope = tileY + Mathf.Max(0, 1f + (tileX - (bX + bWidth)));
		}
		else if (t == SlopeType.RIGHT)
		{
			slope = tileY + Mathf.Max(0, -1f + (1f - (tileX - bX)));
		}
		else if (t == SlopeType.MIDDLE)
		{
			var point = new Vector2(tileX + 0.5f, tileY + 0.5f);

			if (bX >= point.x)
			{
				slope = Mathf.Max(0, -1f + (0.5f - (tileX - bX)));
			}
			else
			{
				slope = Mathf.Max(0, 0.5f + (tileX - (bX + bWidth)));
			}

			slope += point.y;
		}
		else { return false; }

		if (bY + bHeight > slope)
		{
			// The box is snapped so that bY + bHeight equals the slope height.
			res.pos.y = slope - bHeight;

			// Leading-edge column and the cell at the slope top. These indexes are not
			// range-checked, so both must lie inside the map.
			var edX = vx > 0 ? Mathf.CeilToInt(bX) : Mathf.FloorToInt(bX);
			var edY = Mathf.CeilToInt(slope);

			// A solid non-platform cell, or PlaceableBlend, at that spot also sets a Y collision.
			// The contact is still reported as resolved either way.
			var subBlock = data[edY, edX].GetCollisionData();
			if (data[edY, edX].IsPlatform())
			{ subBlock = 0; }
			if (data[edY, edX].foreground == TerrainType.PlaceableBlend)
			{
				subBlock = 1;
			}

			if (subBlock == 1)
			{
				// Y axis collission
				res.collision.y = true;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rounds the specified number to n decimal places.
	/// </summary>
	/// <param name="v">The value to round.</param>
	/// <param name="n">The number of decimal places to round to.</param>
	/// <returns>The value with the decimal part rounded to (only) n places.</returns>
	private double trim(double v, double n)
	{
		double m = Math.Pow(10, n);
		return (Math.Round((v * m))) / m;
	}

	private int GetCollisionData(int x, int y)
	{
		if (y == height) { return data[y, x].GetCollisionData(); }
		else { if (data[y - 1, x].GetCollisionData() == 0 && data[y, x].GetCollisionData() == 1) { return 2; } return data[y, x].GetCollisionData(); }
	}

	/// <summary>
	/// Fills the 8 surrounding cells. GetSlopeType only range-checks them, so their order does not
	/// matter.
	/// </summary>
	protected void SampleAllNeighbours(int x, int y)
	{
		sampleAllNeigh[0].x = x;
		sampleAllNeigh[0].y = y - 1;

		sampleAllNeigh[1].x = x + 1;
		sampleAllNeigh[1].y = y + 1;

		sampleAllNeigh[2].x = x + 1;
		sampleAllNeigh[2].y = y;

		sampleAllNeigh[3].x = x - 1;
		sampleAllNeigh[3].y = y + 1;

		sampleAllNeigh[4].x = x;
		sampleAllNeigh[4].y = y + 1;

		sampleAllNeigh[5].x = x + 1;
		sampleAllNeigh[5].y = y - 1;

		sampleAllNeigh[6].x = x - 1;
		sampleAllNeigh[6].y = y;

		sampleAllNeigh[7].x = x - 1;
		sampleAllNeigh[7].y = y - 1;
	}

	SlopeType GetSlopeType(int x, int y)
	{
		SampleAllNeighbours(x, y);

		for (int i = 0; i != 8; ++i)
		{
			// A neighbour on or past any border gives a plain solid or empty result. With width
			// 10, only x from 2 to 8 can become a slope. This also keeps the ±1 indexes below
			// inside the array.
			if (sampleAllNeigh[i].x >= this.width || sampleAllNeigh[i].x <= 0)
			{
				return (SlopeType)(data[y, x].GetCollisionData() == 1 ? 1 : 0);
			}
			if (sampleAllNeigh[i].y >= this.height || sampleAllNeigh[i].y <= 0)
			{
				return (SlopeType)(data[y, x].GetCollisionData() == 1 ? 1 : 0);
			}
		}

		if (!data[y, x].IsPlatform())
		{
			// A solid tile with all four orthogonal neighbours empty is a full block. This check
			// runs before MIDDLE, so MIDDLE needs a solid y+1 neighbour.
			if (data[y - 1, x].GetCollisionData() == 0 && data[y, x - 1].GetCollisionData() == 0 && data[y + 1, x].GetCollisionData() == 0 && data[y, x + 1].GetCollisionData() == 0 && data[y, x].GetCollisionData() == 1)
			{
				return SlopeType.NONE;
			}
			if (data[y - 1, x].GetCollisionData() == 0 && data[y, x].GetCollisionData() == 1 && data[y, x - 1].GetCollisionData() == 0 && data[y, x + 1].GetCollisionData() == 0)
			{
				return SlopeType.MIDDLE;
			}
			// Open at y-1 and x-1 gives LEFT only when the y+1 cell is solid, and a full block
			// otherwise.
			if (data[y - 1, x].GetCollisionData() == 0 && data[y, x].GetCollisionData() == 1 && data[y, x - 1].GetCollisionData() == 0)
			{
				if (data[y + 1, x].GetCollisionData() == 1)
					return SlopeType.LEFT;
				return SlopeType.NONE;
			}
			if (data[y - 1, x].GetCollisionData() == 0 && data[y, x].GetCollisionData() == 1 && data[y, x + 1].GetCollisionData() == 0)
			{
				if (data[y + 1, x].GetCollisionData() == 1)
					return SlopeType.RIGHT;
				return SlopeType.NONE;
			}
		}
		else
		{
			// Platform rules look at the diagonal y+1 cells instead.
			if (data[y, x].GetCollisionData() == 1 && data[y + 1, x + 1].GetCollisionData() == 1 && data[y + 1, x - 1].GetCollisionData() == 1)
			{
				return SlopeType.NONE;
			}
			if (data[y, x].GetCollisionData() == 1 && data[y, x - 1].GetCollisionData() == 0 && data[y + 1, x - 1].GetCollisionData() == 1)
			{
				return SlopeType.LEFT;
			}
			if (data[y, x].GetCollisionData() == 1 && data[y, x + 1].GetCollisionData() == 0 && data[y + 1, x + 1].GetCollisionData() == 1)
			{
				return SlopeType.RIGHT;
			}
		}

		// Cast from the raw collision test: underlying value 1 when solid, 0 otherwise.
		return (SlopeType)(data[y, x].GetCollisionData() == 1 ? 1 : 0);
	}
	#endregion

	/// <summary>
	/// Must run before any CollisionMap is built with a null tiledef.
	/// </summary>
	public static void init()
	{
		defaultTileDef = new Dictionary<int, int[]>();

		defaultTileDef[2] = new int[] { NON_SOLID, SOLID, SOLID, NON_SOLID, SOLID }; // regular CollisionMap;
	}
}
