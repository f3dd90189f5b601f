/*
 * Runs a host-side cellular liquid simulation on the tile grid, storing cells sparsely in 64×64
 * sectors keyed by EdgeWorld.GetPointHash. UpdatePlayerSectors wakes the sectors that hold liquid
 * in the 3×3 block around a point. On each timer tick, Update commits queued changes, simulates
 * every awake sector, and drops sectors that are empty or were not woken within SECTOR_SLEEP_TIME.
 * Simulation reads and writes new_mass and then copies it into mass, while Draw renders mass as
 * quads. Sectors are created when a cell is written and removed when their last cell is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LibNoise;
using System.Threading;
using Lidgren.Network;
using System.Security.Cryptography;

public class LiquidSimulation {

	private const int VERSION = 0;

	/// <summary>
	/// Seconds of game time a sector stays awake after UpdatePlayerSectors last touched it.
	/// </summary>
	private const float SECTOR_SLEEP_TIME = 30.0f;
	/// <summary>
	/// Mass of a full cell; vertical flow never fills a cell past this, and DrawSector divides by 8
	/// to get the fill fraction.
	/// </summary>
	private const int MAX_MASS = 8;

	private EdgeDynamicWorld world;
	private Material material;

	/// <summary>
	/// Every sector that holds at least one cell object; DestroyLiquid removes a sector when its
	/// count reaches zero.
	/// </summary>
	private Dictionary<int, LiquidSector> liquidSectors = new Dictionary<int, LiquidSector>();

	private Dictionary<int, LiquidSector> awakeSectors = new Dictionary<int, LiquidSector>();
	/// <summary>
	/// Mirrors the keys of awakeSectors, giving Update a list to index while removals wait until
	/// after the loop.
	/// </summary>
	private List<int> awakeSectorKeys = new List<int>();
	private bool everyOtherX;
	/// <summary>
	/// Drained by ProcessChanges at the start of each tick, which copies new_mass into mass for
	/// each queued cell.
	/// </summary>
	private Queue<Liquid> changedLiquids = new Queue<Liquid>();
	System.Random random = new System.Random();

	/// <summary>
	/// Update simulates only when this reports expired, and then resets it.
	/// </summary>
	Timer timer = new Timer(0.05f);

	// Tweaks the way we determin when the sectors should awaken.
	private static Point[] visibleSectorOffsets = new Point[] {
		new Point(0,0),
		new Point(0,-1),
		new Point(1,-1),
		new Point(1,0),
		new Point(1,1),
		new Point(0,1),
		new Point(-1,1),
		new Point(-1,0),
		new Point(-1,-1)
	};
	
	/// <summary>
	/// The material is created through ThreadEvents.Main because Shader.Find and new Material need
	/// Unity's main thread; Draw does nothing until it exists.
	/// </summary>
	public void Setup(EdgeDynamicWorld world) {
		this.world = world;

		ThreadEvents.Main(delegate () {
			material = new Material(Shader.Find("Lines/Colored Blended"));
		}, null);
	}

	/// <summary>
	/// Returns null both when the sector is absent and when the cell slot is empty.
	/// </summary>
	public Liquid GetLiquid(int x, int y) {
		LiquidSector sector = GetSector(GetSectorID(x,y));
		if(sector == null) {
			return null;
		}
		
		int index = ConvertWorldSpaceToSectorIndex(x,y);
		return sector.liquids[index];
	}

	/// <summary>
	/// Replaces rather than adds: mass and new_mass are both set so the value survives the next
	/// commit, and the type is overwritten too.
	/// </summary>
	public void AddLiquid(int x, int y, byte mass, LiquidType type) {
		Liquid liquid = null;
		liquid = GetLiquid(x,y);
		if(liquid == null) {
			liquid = CreateLiquid(x,y);
		}

		liquid.new_mass = mass;
		liquid.mass = mass;
		liquid.type = type;
	}

	private bool HasLiquidSector(int x, int y) {
		return liquidSectors.ContainsKey(GetSectorID(x,y));
	}

	private bool CreateLiquidSector(int x, int y) {
		return CreateLiquidSector(GetSectorID(x,y));
	}

	private bool CreateLiquidSector(int sectorID) {
		if(liquidSectors.ContainsKey(sectorID)) {
			return false;
		}

		liquidSectors.Add(sectorID, new LiquidSector());
		return true;
	}

	private bool DestroyLiquidSector(int x, int y) {
		int sectorID = GetSectorID(x,y);
		if(!liquidSectors.ContainsKey(sectorID)) {
			return false;
		}

		return liquidSectors.Remove(sectorID);
	}

	/// <summary>
	/// Creates the sector if needed. The live count rises only when the slot was empty; an occupied
	/// slot is logged and still replaced with a fresh cell.
	/// </summary>
	private Liquid CreateLiquid(int x, int y) {
		LiquidSector sector = GetSector(GetSectorID(x,y));
		if(sector == null) {
			CreateLiquidSector(x,y);
			sector = GetSector(GetSectorID(x,y));
		}
		int sectorIndex = ConvertWorldSpaceToSectorIndex(x,y);
		if(sector.liquids[sectorIndex] != null) {
			Debug.LogError("Error! Should not have been creating a liquid!");
		}else{
			sector.activeLiquids++;
		}
		sector.liquids[sectorIndex] = new Liquid();
		return sector.liquids[sectorIndex];
	}

	/// <summary>
	/// Returns false when there is no sector or no cell. Removing the last cell deletes the sector
	/// from liquidSectors, but its awake entry stays until Update sees activeLiquids == 0 and drops
	/// it.
	/// </summary>
	private bool DestroyLiquid(int x, int y) {
		LiquidSector sector = GetSector(GetSectorID(x,y));
		if(sector == null) {
			return false;
		}
		
		int sectorIndex = ConvertWorldSpaceToSectorIndex(x,y);
		if(sector.liquids[sectorIndex] != null) {
			sector.activeLiquids--;
			sector.liquids[sectorIndex] = null;
			
			if(sector.activeLiquids == 0) {
				DestroyLiquidSector(x,y);
			}
			return true;
		}
		return false;
	}

	private LiquidSector GetSector(int sectorID) {
		LiquidSector sector = null;
		if(!liquidSectors.TryGetValue(sectorID, out sector)) {
			return null;
		}else{
			return sector;
		}
	}

	private int GetSectorID(int x, int y) {
		// Shifting right by 6 divides by 64 for non-negative coordinates, e.g. tile (130, 70) lies
		// in sector (2, 1).
		return EdgeWorld.GetPointHash((ushort) (x >> 6), (ushort) (y >> 6));
	}

	private int ConvertWorldSpaceToSectorIndex(int x, int y) {
		// Masking with 63 gives the position inside the sector; tile (130, 70) gives local (2, 6)
		// and index 2 + 6 × 64 = 386.
		int localX = x & 63;
		int localY = y & 63;
		return localX +  localY * 64;
	}
	
	private void SimulateSector(int hash, LiquidSector sector) {
		ushort sectorX;
		ushort sectorY;
		// Decodes the hash back to sector coordinates, then scales them to the sector's first
		// tile.
		EdgeWorld.GetPointHash(hash, out sectorX, out sectorY);
		sectorX *= 64;
		sectorY *= 64;

		for(int x = 0; x < 64; x++) {
			for(int y = 0; y < 64; y++) {
				// tile pos
				int wx = x + sectorX;
				// Rows are visited from the highest wy downward, so the wy+1 neighbour named top
				// has already been visited in this pass when a cell pushes mass into it.
				int wy = 63 - y + sectorY;

				Liquid liq = GetLiquid(wx,wy);
				if(liq == null) {
					continue;
				}

				// A cell that is empty in both buffers is destroyed; a cell with mass 0 but
				// pending new_mass is kept.
				if(liq.mass == 0 && liq.new_mass == 0) {
					DestroyLiquid(wx,wy);
				}else if(liq.changed) {
					liq.changed = false;
				}else{
					// Neighbour masses are read from new_mass, so moves already made in this pass
					// are taken into account.
					byte thisMass = GetLiquidNewMass(wx,wy);
					byte topMass = GetLiquidNewMass(wx,wy+1);

					byte bottomMass = GetLiquidNewMass(wx,wy-1);
					byte leftMass = GetLiquidNewMass(wx-1,wy);
					byte rightMass = GetLiquidNewMass(wx+1,wy);

					byte thisNewMass = thisMass;
					byte topNewMass = topMass;
					byte leftNewMass = leftMass;
					byte rightNewMass = rightMass;

					bool topIsSolid = IsSolidTile(wx,wy+1);
					bool leftIsSolid = IsSolidTile(wx-1,wy);
					bool rightIsSolid = IsSolidTile(wx+1,wy);
					bool bottomIsSolid = IsSolidTile(wx,wy-1);


					// Records as flags the sides that are solid or already hold liquid.
					liq.blockedSide = PolarDirection.None;
					if(topIsSolid || topMass > 0) {
						liq.blockedSide |= PolarDirection.North;
					}
					if(rightIsSolid || rightMass > 0) {
						liq.blockedSide |= PolarDirection.East;
					}
					if(bottomIsSolid || bottomMass > 0) {
						liq.blockedSide |= PolarDirection.South;
					}
					if(leftIsSolid || leftMass > 0) {
						liq.blockedSide |= PolarDirection.West;
					}

					// Mass first flows into the top neighbour, up to MAX_MASS. E.g. this 5 and top
					// 6 make 11, which exceeds 8, so this keeps 3 and top becomes 8; with this 2
					// and top 3, all 2 move and top becomes 5.
					if(!topIsSolid && topMass < MAX_MASS) {
						if(topMass + thisMass > MAX_MASS) {
							thisNewMass = (byte) (thisMass + topMass - MAX_MASS);
							topNewMass = MAX_MASS;
						}else{
							thisNewMass = 0;
							topNewMass += thisMass;
						}
					}

					// Whatever stays behind may spread sideways if at least one side is open.
					if (thisNewMass != 0) {
						if(!leftIsSolid || !rightIsSolid) {
							byte total = thisNewMass;
							// With both sides open and both neighbours lower, the three cells are
							// levelled; e.g. this 5, left 1 and right 0 make 6, split as 2, 2 and
							// 2.
							if(!rightIsSolid && !leftIsSolid && leftMass < total && rightMass < total) {
								// slow down the liquid so when multiple liquids start falling its not so obvious.
								// This assumes the liquid will never drop down from max mass to 5(this cell with 3, surounding cells with 1)
								float combined = total + leftMass + rightMass;
								float split = combined / 3;
								leftNewMass = (byte) split;
								rightNewMass = (byte) split;
								thisNewMass = (byte) split;
								// we may have some left over mass.
								float remaining = (combined - (int) split * 3);
								if(remaining > 0) {
									if(remaining <= 1) {
										LiquidBias bias = GetLiquidBias(wx, wy);
										// The chosen bias is stored on all three cells so the odd
										// unit keeps going the same way on later ticks; a random
										// side is picked only when none is set.
										if(bias == LiquidBias.None) {
											bias = (random.NextDouble() > 0.5) ? LiquidBias.Right : LiquidBias.Left;
										}

										SetLiquidBias(wx, wy, bias);
										SetLiquidBias(wx+1, wy, bias);
										SetLiquidBias(wx-1, wy, bias);

										if(bias == LiquidBias.Left) {
											leftNewMass++;
										}else{
											rightNewMass++;
										}
									}else{
										// Should only happen if there are more then 1 remaining. i think.
										SetLiquidBias(wx, wy, LiquidBias.None);
										SetLiquidBias(wx+1, wy, LiquidBias.None);
										SetLiquidBias(wx-1, wy, LiquidBias.None);
										leftNewMass++;
										rightNewMass++;
									}
								}
							}else if(!rightIsSolid && leftIsSolid || !rightIsSolid && leftMass > rightMass) {
								// right
								SetLiquidBias(wx, wy, LiquidBias.Right);
								SetLiquidBias(wx+1, wy, LiquidBias.Right);
								// Against a wall, or when the pair would exceed MAX_MASS, the two
								// cells split evenly with the odd unit going right; e.g. this 5
								// and right 4 become 4 and 5.
								if(leftIsSolid || thisNewMass + rightMass > MAX_MASS) {
									float space = ((float) thisNewMass + rightMass)/ 2;
									thisNewMass = (byte) space;
									rightNewMass = (byte) space;
									if(space % 1.0f != 0) {
										rightNewMass ++;
									}
								}else if(thisNewMass + rightMass > leftMass) {
									thisNewMass = (byte) (thisNewMass + rightMass - leftMass);
									rightNewMass = leftMass;
								}else {
									thisNewMass = 0;
									rightNewMass += total;
								}
							}else if(!leftIsSolid && rightIsSolid || !leftIsSolid && rightMass > leftMass) {
								// left
								SetLiquidBias(wx, wy, LiquidBias.Left);
								SetLiquidBias(wx-1, wy, LiquidBias.Left);
								if(rightIsSolid || thisNewMass + leftMass > MAX_MASS) {
									float space = ((float) thisNewMass + leftMass)/ 2;
									thisNewMass = (byte) space;
									leftNewMass = (byte) space;
									if(space % 1.0f != 0) {
										leftNewMass ++;
									}
								}else if(thisNewMass + leftMass > rightMass) {
									thisNewMass = (byte) (thisNewMass + leftMass - rightMass);
									leftNewMass = rightMass;
								}else {
									thisNewMass = 0;
									leftNewMass += total;
								}
							}
						}
					}

					// failsafe
					if((thisNewMass + topNewMass + leftNewMass + rightNewMass) != (thisMass + topMass + leftMass + rightMass)) {
						// Reached only when the four-cell totals before and after differ; the
						// message tells which way, and the continue skips every write for this
						// cell so the mismatch is never committed.
						if ((thisNewMass + topNewMass + leftNewMass + rightNewMass) > (thisMass + topMass + leftMass + rightMass)) {
							Debug.LogError("More mass then before when smoothing out liquid!");
						}else {
							Debug.LogError("Less mass then before when smoothing out liquid!");
						}
						continue;
					}
					// Post processing
					if(thisMass != thisNewMass) {
						// The cell's own write is not flagged as changed, but each neighbour write
						// below is; writing to an empty neighbour creates the cell and, if needed,
						// its sector.
						SetLiquidNewMass(wx,wy,thisNewMass);
					}

					if(topMass != topNewMass) {
						SetLiquidNewMass(wx,wy+1,topNewMass, true);
					}

					if(leftMass != leftNewMass) {
						SetLiquidNewMass(wx-1,wy,leftNewMass, true);
					}
					if(rightMass != rightNewMass) {
						SetLiquidNewMass(wx+1,wy,rightNewMass, true);
					}
				}
			}
		}
		
		// Commits the tick by copying new_mass into mass for every cell of this sector.
		for(int y = 0; y < 64; y++) {
			for(int x = 0; x < 64; x++) {
				// tile pos
				int wx = x + sectorX;
				int wy = y + sectorY;

				Liquid tmp = GetLiquid(wx,wy);
				if(tmp == null) {
					continue;
				}

				tmp.mass = tmp.new_mass;
			}
		}
	}

	private bool IsSolidTile(int x, int y) {
		// Any visible foreground tile counts as solid.
		return TileRules.IsVisible(world.GetForeground(x,y));
	}

	private LiquidBias GetLiquidBias(int x, int y) {
		Liquid liquid = GetLiquid(x,y);
		if (liquid == null) {
			return LiquidBias.None;
		}else{
			return liquid.bias;
		}
	}

	private void SetLiquidBias(int x, int y, LiquidBias bias) {
		Liquid liquid = GetLiquid(x,y);
		if (liquid == null) {
			return;
		}

		liquid.bias = bias;
	}
	
	/// <summary>
	/// Creates the cell if absent; flag marks a neighbour that received mass, so SimulateSector
	/// skips it once.
	/// </summary>
	private void SetLiquidNewMass(int x, int y, byte mass, bool flag = false) {
		Liquid liquid = GetLiquid(x,y);
		if(liquid == null) {
			liquid = CreateLiquid(x,y);
		}
		if (flag) {
			liquid.changed = true;
		}
		
		liquid.new_mass = mass;
	}

	private byte GetLiquidMass(int x, int y) {
		Liquid liquid = GetLiquid(x,y);
		if(liquid == null) {
			return 0;
		}else{
			return liquid.mass;
		}
	}

	private byte GetLiquidNewMass(int x, int y) {
		Liquid liquid = GetLiquid(x,y);
		if(liquid == null) {
			return 0;
		}else{
			return liquid.new_mass;
		}
	}
	/// <summary>
	/// Called before simulation so queued cells start the tick with their committed mass.
	/// </summary>
	private void ProcessChanges() {
		while(changedLiquids.Count != 0) {
			Liquid liquid = changedLiquids.Dequeue();
			liquid.mass = liquid.new_mass;
		}
	}
	
	/// <summary>
	/// Runs between GL.Begin(GL.QUADS) and GL.End, as Draw arranges; sector coordinates are scaled
	/// to tiles and one quad is emitted per cell with mass.
	/// </summary>
	private void DrawSector(int sx, int sy, LiquidSector sector) {
		sx *= 64;
		sy *= 64;
		for(int y = 0; y < 64; y++) {
			for(int x = 0; x < 64; x++) {
				// sector pos
				int wx = x + sx;
				int wy = y + sy;

				Liquid liquid = GetLiquid(wx, wy);
				if(liquid == null || liquid.mass == 0) {
					continue;
				}

				// When the wy-1 cell is empty, the quad's edge on that side is pulled in by the
				// missing fraction; e.g. mass 4 gives dif 0.5, so the quad spans wy + 0.5 to wy +
				// 1, and a full cell of 8 gives 0.
				float dif = 0.0f;
				byte top = GetLiquidMass(wx, wy - 1);
				if(top == 0) {
					dif = 1.0f - (liquid.mass/8.0f);
				}

				GL.TexCoord2(1.0f, 0);
				GL.Vertex3(wx + 0.0f, wy + 0.0f + dif, 0.0f);
				
				GL.TexCoord2(1.0f, 1.0f);
				GL.Vertex3(wx + 1.0f, wy + 0.0f + dif, 0.0f);
				
				GL.TexCoord2(0.0f, 1.0f);
				GL.Vertex3(wx + 1.0f, wy + 1.0f, 0.0f);
				
				GL.TexCoord2(0.0f, 0.0f);
				GL.Vertex3(wx + 0.0f, wy + 1.0f, 0.0f);
			}
		}
	}

	/// <summary>
	/// Host-only. Sectors that are already awake only get their wakeTime refreshed; other sectors
	/// are woken only if they exist and have live cells.
	/// </summary>
	public void UpdatePlayerSectors(Point point) {
		if(gc.net.IsClient) {
			return;
		}

		int PX = point.x / 64;
		int PY = point.y / 64;

		for (int i = 0; i < visibleSectorOffsets.Length; i++) {
			ushort wx = (ushort) (PX + visibleSectorOffsets [i].x);
			ushort wy = (ushort) (PY + visibleSectorOffsets [i].y);

			int sectorHash = EdgeWorld.GetPointHash (wx, wy);
			LiquidSector sector = null;
			if (!awakeSectors.TryGetValue (sectorHash, out sector)) {
				if (!liquidSectors.TryGetValue (sectorHash, out sector)) {
					continue;
				}

				sector = GetSector(sectorHash);
				if(sector == null) {
					Debug.LogError("Error");
					return;
				}
				if (sector.activeLiquids == 0) {
					continue;
				}

				awakeSectorKeys.Add (sectorHash);
				awakeSectors.Add (sectorHash, sector);
			}

			sector.wakeTime = (float) gc.system.Time;
		}
	}

	public void Update() {
		if(gc.net.IsClient) {
			return;
		}
		
		if (timer.expired()==false) {
			return;
		}

		timer.reset();

		ProcessChanges();

		List<int> removalQueue = new List<int>();
		for (int i = 0; i < awakeSectorKeys.Count; i++) {
			LiquidSector sector = awakeSectors[awakeSectorKeys[i]];
			SimulateSector(awakeSectorKeys[i], sector);
			// A sector sleeps when it has not been refreshed for SECTOR_SLEEP_TIME seconds or has
			// no live cells; removal waits until after the loop so awakeSectorKeys is not changed
			// while it is being indexed.
			if(sector.wakeTime + SECTOR_SLEEP_TIME < gc.system.Time || sector.activeLiquids == 0) {
				removalQueue.Add(awakeSectorKeys[i]);
			}
		}
		
		for(int i = 0; i < removalQueue.Count; i++) {
			awakeSectorKeys.Remove(removalQueue[i]);
			awakeSectors.Remove(removalQueue[i]);
		}
	}

	/// <summary>
	/// xstart and ystart are tile coordinates; the 3×3 sectors around their sector are drawn in one
	/// quad batch, all in the same color.
	/// </summary>
	public void Draw(int xstart, int ystart) {
		if(material == null) {
			return;
		}

		int SX = xstart / 64;
		int SY = ystart / 64;


		GL.Begin(GL.QUADS);
		GL.Color(XKCDColors.DarkAquamarine);
		material.SetPass(0);

		for (int i = 0; i < visibleSectorOffsets.Length; i++) {
			int wx = SX + visibleSectorOffsets [i].x;
			int wy = SY + visibleSectorOffsets [i].y;

			int sectorHash = EdgeWorld.GetPointHash ((ushort) wx, (ushort) wy);
			LiquidSector sector = GetSector (sectorHash);
			if (sector == null || sector.activeLiquids <= 0) {
				continue;
			}
			
			DrawSector(wx, wy, sector);
		}
		GL.End();
	}
}
