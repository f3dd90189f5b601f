/*
 * Lays out the world's planetoid belts and indexes them for point queries. The constructor stacks
 * 15 belts upward along y; Load reads them back in the order Flush writes them (count first, then
 * each belt). Both then build a spatial hash of 64-unit cells, mapping each cell to the planetoids
 * whose bounds overlap it. Point lookups hash the coordinate to one cell and test only that cell's
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
public class Magnetosphere {

	private PlanetoidBelt[] belts;

	/// <summary>
	/// Keyed by HashKey of cell coordinates; each list holds every planetoid whose bounds overlap
	/// that cell, each listed once.
	/// </summary>
	private Dictionary<long, List<Planetoid>> hash;

	private const int cellSize = 64;

	private Magnetosphere(){}
	public Magnetosphere(int worldWidth, WorldGenerator generator, System.Random random)
	{
		// Indices 1, 4, 7, 10 and 13 get 400-tall belts with argument 3, the others 600-tall with
		// argument 2. Together they span 10 × 600 + 5 × 400 = 8000 units.
		int beltCount = 15;
		belts = new PlanetoidBelt[beltCount];
		int curOffset = 0;
		for (int i = 0; i < beltCount; i++) {
			// The biome is sampled at x 0 and the belt's bottom y.
			Biome currentBiome = generator.GetBiome (0, curOffset);
			if (i%3 != 1)
			{			
				belts [i] = new PlanetoidBelt (2, curOffset, worldWidth, 600, random, currentBiome);
				curOffset += 600;
			}
			else
			{
				belts[i] = new PlanetoidBelt(3,curOffset, worldWidth, 400, random, currentBiome); 
				curOffset += 400;
			}
		}

		GenerateHash ();
	}

	public PlanetoidBelt[] Belts {
		get {
			return belts;
		}
	}

	static long HashKey(int x, int y)
	{
		// Puts x in the high 32 bits and y in the low 32; the uint cast stops a negative y from
		// sign-extending over x. For example, (1, -1) gives 0x00000001FFFFFFFF.
		return ((long)x << 32) | (uint)y;
	}

	public static Magnetosphere Load(EdgeOverworld world, BinaryReader reader)
	{
		Magnetosphere magne = new Magnetosphere ();
		magne.belts = new PlanetoidBelt[reader.ReadInt32()];
		for (int i = 0; i < magne.belts.Length; i++)
		{
			magne.belts[i] = PlanetoidBelt.Load(world, reader);
		}
		magne.GenerateHash ();
		return magne;
	}

	public List<Rect> GetPlanetoidRects()
	{
		List<Rect> rects = new List<Rect>();
		for (int i=0; i < belts.Length; i++)
		{
			System.Collections.ObjectModel.ReadOnlyCollection<Planetoid> beltPlanetoids = belts[i].getPlanetoids(); 
			foreach (Planetoid p in beltPlanetoids)
			{
				rects.Add(p.getBounds());
			}
		}
		return rects;
	}

	public void Flush(EdgeOverworld world, BinaryWriter writer)
	{
		writer.Write(belts.Length);
		for (int i = 0; i < belts.Length; i++)
		{
			belts[i].Flush(world, writer);
		}
	}

	void GenerateHash()
	{
		hash = new Dictionary<long, List<Planetoid>>();

		HashSet<int> dupe = new HashSet<int>();

		foreach (PlanetoidBelt belt in belts)
		{
			System.Collections.ObjectModel.ReadOnlyCollection<Planetoid> beltPlanetoids = belt.getPlanetoids();
			for (int i = 0; i < beltPlanetoids.Count; i++){
				Rect bounds = beltPlanetoids[i].getBounds();
				Planetoid planetoid = beltPlanetoids[i];
				//loop through hash grid for planets
				int minX = Mathf.FloorToInt(bounds.xMin / cellSize);
				int minY = Mathf.FloorToInt(bounds.yMin / cellSize);
				// Ceil on the max edge makes the exclusive loop bound include the last partial
				// cell. Bounds x 100 to 200 give minX 1 and maxX ceil(3.125) = 4, so cells 1, 2
				// and 3 are covered.
				int maxX = Mathf.CeilToInt(bounds.xMax / cellSize);
				int maxY = Mathf.CeilToInt(bounds.yMax / cellSize);
				
				for (int x = minX; x < maxX; x++)
				{
					for (int y = minY; y < maxY; y++)
					{
						long h = HashKey(x,y);

						if (!hash.ContainsKey(h)){
							List<Planetoid> planets = new List<Planetoid>();
							hash.Add(h, planets);
							planets.Add(planetoid);
						}
						else 
						{
							List<Planetoid> planets = hash[h];
							// One planetoid can reach a cell only once per pass, but this check
							// still keeps each list free of duplicates.
							if (!planets.Contains(planetoid))
								planets.Add(planetoid);
						}
					}
				}
				
			}
		}
	}

	/// <summary>
	/// Fills the caller's buffer with planetoids whose region contains the point, then writes a
	/// null after them if there is room. Callers read up to the first null or the array's end. The
	/// array must have at least one slot.
	/// </summary>
	public void getPlanetoidsNear(int x, int y, ref Planetoid[] planetoids)
	{
		planetoids[0] = null;
		if (hash == null)
		{
			Debug.Log("Magnet not init, safe to ignore in menu"); 
			return;
		}
		
		long key = HashKey(x / cellSize, y / cellSize);
		List<Planetoid> possiblePlanets = null;
		if (hash.ContainsKey(key))
		{
			possiblePlanets = hash[key];
		}
			
		int i = 0;
		if (possiblePlanets != null)
		{
			foreach (Planetoid planet in possiblePlanets)
			{
				// Uses PointInRegion, while getPlanetoid uses PointInBounds.
				if (planet.PointInRegion(new Vector2(x,y) ))
				{
					planetoids[i++] = planet;
				}
				if (i >= planetoids.Length)
					break;
			}
		}
		if (i < planetoids.Length)
			planetoids[i++] = null;
	}
	
	/// <summary>
	/// Returns the first planetoid in the cell's list whose bounds contain the point, or null.
	/// </summary>
	public Planetoid getPlanetoid(int x, int y)
	{
		if (hash == null)
		{
			Debug.Log("Magnet not init, safe to ignore in menu"); 
			return null;
		}
		
		long key = HashKey(x / cellSize, y / cellSize);
		List<Planetoid> possiblePlanets = null;
			if (hash.ContainsKey(key))
		{
			possiblePlanets = hash[key];
			}
		
		if (possiblePlanets != null)
		{
			foreach (Planetoid planet in possiblePlanets)
			{
				if (planet.PointInBounds(new Vector2(x,y) ))
				{
					return planet;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Flattens all belts into one array, keeping belt order.
	/// </summary>
	public Planetoid[] getPlanetoids()
	{
		List<Planetoid> planetoids = new List<Planetoid> ();
		foreach (PlanetoidBelt belt in Belts)
		{
			foreach (Planetoid planetoid in belt.getPlanetoids())
			{
				planetoids.Add(planetoid);
			}
		}
		return planetoids.ToArray ();
	}

	public List<Planetoid> getPlanetoids(Biome biome)
	{
		List<Planetoid> planetoids = new List<Planetoid> ();
		foreach (PlanetoidBelt belt in Belts)
		{
			foreach (Planetoid planetoid in belt.getPlanetoids())
			{
				if (planetoid.getBiome()==biome)
					planetoids.Add(planetoid);
			}
		}
		return planetoids;
	}
}
