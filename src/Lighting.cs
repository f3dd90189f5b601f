/*
 * Buckets dynamic lights into 64-unit square sectors keyed by EdgeWorld.GetPointHash, and draws
 * only the sectors near the player. UpdatePlayerIntersectSector wakes or refreshes the 3 by 3
 * block of sectors around a point. Draw renders the lights of each awake sector, then puts to
 * sleep any sector not refreshed for 10 seconds. Draw also collects the lights that have a colour,
 * so DrawColors must follow Draw in the same frame to tint them in a second pass. Both materials
 * are created through ThreadEvents.Main, and both draw methods do nothing until that callback has
 * run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Lighting
{
	private Material lightMaterial;
	private Material colorMaterial;

	// All lights that are not transient ecslie contained in the world.
	private Dictionary<int, LightSector> allLightSources = new Dictionary<int, LightSector>();

	// All lights that are currently awake.
	private Dictionary<int, LightSector> awakeLightSources = new Dictionary<int, LightSector>();
	
	// The lights that are currently being drawn.
	private LinkedList<LightSector> activeLightSources = new LinkedList<LightSector>();
    /// <summary>
    /// Offsets of a sector and its eight neighbours, filled in by the constructor.
    /// </summary>
    private Point[] sectorNeighbourhood = new Point[9];

	private List<DynamicLight> coloredLights = new List<DynamicLight>();

	public Lighting()
	{
		this.sectorNeighbourhood[0] = new Point(0, 0);
		this.sectorNeighbourhood[1] = new Point(1, 0);
		this.sectorNeighbourhood[2] = new Point(-1, 0);
		this.sectorNeighbourhood[3] = new Point(0, -1);
		this.sectorNeighbourhood[4] = new Point(0, 1);
		this.sectorNeighbourhood[5] = new Point(-1, -1);
		this.sectorNeighbourhood[6] = new Point(1, -1);
		this.sectorNeighbourhood[7] = new Point(-1, 1);
		this.sectorNeighbourhood[8] = new Point(1, 1);
        
        ThreadEvents.Main(new onCallback(()=>
        {
            Texture2D lightTexture = gc.system.getContent().Load<Texture2D>("FX/Light");
            this.lightMaterial = new Material(Shader.Find("Tangram/Lighting/DynamicLight"));
            this.lightMaterial.mainTexture = lightTexture;
            this.lightMaterial.color = new Color(0x00 / 255f, 0xFF / 255f, 0xFF / 255f, 1.0f);
            
            this.colorMaterial = new Material(Shader.Find("Tangram/Lighting/DynamicLightColor"));
            this.colorMaterial.mainTexture = lightTexture;
        }), null);
	}

	public DynamicPointLight CreatePointLight(Vector2 pos, float radius, float brightness)
	{
		DynamicPointLight light = new DynamicPointLight();
		light.Position = pos;
		light.radius = radius;
		light.brightness = brightness;
		light.lighting = this;
		this.RegisterLightSource(light);
		return light;
	}

	public DynamicBeamLight CreateBeamLight(Vector2 start, Vector2 end, float width, float brightness)
	{
		DynamicBeamLight light = new DynamicBeamLight();
		light.Position = start;
		light.end = end;
		light.width = width;
		light.brightness = brightness;
		light.lighting = this;
		this.RegisterLightSource(light);
		return light;
	}

	/// <summary>
	/// Shares its name with the beam overload but takes separate start and end widths, and produces
	/// a cone light.
	/// </summary>
	public DynamicConeLight CreateBeamLight(Vector2 start, Vector2 end, float startWidth, float endWidth, float brightness)
	{
		DynamicConeLight light = new DynamicConeLight();
		light.Position = start;
		light.end = end;
		light.startWidth = startWidth;
		light.endWidth = endWidth;
		light.brightness = brightness;
		light.lighting = this;
		this.RegisterLightSource(light);
		return light;
	}

	// Checks if the specified point is in light.
	public bool IsPointInLight(int x, int y)
	{
		// Only lights in awake sectors are tested, so a point lit only by a sleeping sector
		// returns false.
		for (LinkedListNode<LightSector> lightSectorNode = this.activeLightSources.First; lightSectorNode != null; lightSectorNode = lightSectorNode.Next)
        {
            for (LinkedListNode<DynamicLight> lightNode = lightSectorNode.Value.lightmap.First; lightNode != null; lightNode = lightNode.Next)
			{
                if (lightNode.Value.InsideLight(x, y))
				{
					return true;
				}
			}
		}
		return false;
	}

	// Updates the awake sectors based on the position of the player.
	public void UpdatePlayerIntersectSector(int x, int y)
	{
		for (int i = 0; i < this.sectorNeighbourhood.Length; i++)
		{
			// Sector coordinates truncate toward zero and then wrap into ushort. For example, x =
			// 130 gives sector 2 with neighbours 1 to 3, x from -63 to 63 all falls in sector 0,
			// and x = 0 with offset -1 becomes 65535.
			int sectorID = EdgeWorld.GetPointHash((ushort)(x / 64 + this.sectorNeighbourhood[i].x), (ushort)(y / 64 + this.sectorNeighbourhood[i].y));
			LightSector sector = null;
			if (this.awakeLightSources.TryGetValue(sectorID, out sector))
			{
				// Refreshing the time keeps Draw from putting this sector to sleep for another 10
				// seconds.
				sector.time = Time.time;
			}
			else
			{
				// A sector with no lights is not in allLightSources, so waking it does nothing and
				// is tried again on the next call.
				WakeLightSector(sectorID);
			}
		}
	}

	// RIP INLINING
	private void RegisterLightSource(DynamicLight lightSource)
	{
		AddLightSource(lightSource);
	}

	// RIP INLINING
	private void UnregisterLightSource(DynamicLight lightSource)
	{
		RemoveLightSource(lightSource);
	}

	// Wakes up a sector by adding it to the awake light sources.
	private void WakeLightSector(int sectorID)
	{
		LightSector sector = null;
		if (this.allLightSources.TryGetValue(sectorID, out sector))
		{
			// Add throws on an existing key; the only caller reaches this after TryGetValue on
			// awakeLightSources has failed.
			this.awakeLightSources.Add(sectorID, sector);
			// activeLightSources mirrors awakeLightSources as an ordered list, so Draw can walk it
			// and unlink entries mid-loop.
			this.activeLightSources.AddLast(sector);
			sector.time = Time.time;
		}
	}

	// Removes the sector from the awake light sources.
	private void SleepLightSector(int sectorID)
	{
		LightSector sector = null;
		if (this.awakeLightSources.TryGetValue(sectorID, out sector))
		{
			this.awakeLightSources.Remove(sectorID);
			this.activeLightSources.Remove(sector);
		}
	}

	// Adds a light source to the light source collection.
	public void AddLightSource(DynamicLight lightSource)
	{
		// The sector is taken from the light's position at the time of this call.
		int sectorID = EdgeWorld.GetPointHash((ushort)((int)lightSource.Position.x / 64), (ushort)((int)lightSource.Position.y / 64));
		LightSector sector = null;
		if (!this.allLightSources.TryGetValue(sectorID, out sector))
		{
			sector = new LightSector();
			sector.sectorID = sectorID;
			this.allLightSources.Add(sectorID, sector);
		}
		sector.lightmap.AddLast(lightSource);
	}

	// Removes a light source from the light source collection.
	public void RemoveLightSource(DynamicLight lightSource)
	{
		// The light must still sit in the sector it was added under, because the sector is found
		// from its current position.
		int sectorID = EdgeWorld.GetPointHash((ushort)((int)lightSource.Position.x / 64), (ushort)((int)lightSource.Position.y / 64));
		LightSector sector = null;
		if (!this.allLightSources.TryGetValue(sectorID, out sector))
		{
			return;
		}
		sector.lightmap.Remove(lightSource);
		// An emptied sector is dropped from all three collections, so it is no longer drawn or
		// woken.
		if (sector.lightmap.Count == 0)
		{
			this.allLightSources.Remove(sectorID);
			this.awakeLightSources.Remove(sectorID);
			this.activeLightSources.Remove(sector);
		}
	}

	// Checks if the specified points is in the same sector.
	public static bool IsSameSector(int x, int y, int nx, int ny)
	{
		return EdgeWorld.GetPointHash((ushort)(x / 64), (ushort)(y / 64)) == EdgeWorld.GetPointHash((ushort)(nx / 64), (ushort)(ny / 64));
	}

	// Attempts to retrieve the light sector for the specified point.
	private LightSector GetLightSector(int x, int y)
	{
		int sectorID = EdgeWorld.GetPointHash((ushort)(x / 64), (ushort)(y / 64));
		LightSector sector = null;
		allLightSources.TryGetValue(sectorID, out sector);
		return sector;
	}

	// Attempts to retrieve the light sector from the awake sectors.
	private LightSector GetAwakeLightSector(int x, int y)
	{
		int sectorID = EdgeWorld.GetPointHash((ushort)(x / 64), (ushort)(y / 64));
		LightSector sector = null;
		awakeLightSources.TryGetValue(sectorID, out sector);
		return sector;
	}

	// Draws all light sources that are awake.
	public void Draw(int xstart, int ystart, int xrange, int yrange)
	{
        if(lightMaterial == null)
        {
            return;
        }

		GL.Begin(7);
		lightMaterial.SetPass(0);

		coloredLights.Clear();
        // The step to the next node happens in the body, so a sleeping sector can be unlinked
        // after its next node is saved.
        for (LinkedListNode<LightSector> sourceNode = this.activeLightSources.First; sourceNode != null; )
		{
            for (LinkedListNode<DynamicLight> lightNode = sourceNode.Value.lightmap.First; lightNode != null; lightNode = lightNode.Next)
			{
                // Lights with zero brightness are skipped in both passes, because DrawColors only
                // sees what this loop adds.
                if (lightNode.Value.brightness != 0f)
				{
					// Red is 0 and blue is 1, with the light's brightness carried in the green
					// channel.
					GL.Color(new Color(0x00 / 255f, lightNode.Value.brightness, 0xFF / 255f, 1f));

                    lightNode.Value.Draw();

                    if (lightNode.Value.HasColor())
                    {
                        coloredLights.Add(lightNode.Value);
                    }
				}
			}

            // A sector not refreshed in the last 10 seconds is still drawn this frame, then put to
            // sleep.
            if (sourceNode.Value.time + 10f < Time.time)
			{
                LinkedListNode<LightSector> nextNode = sourceNode.Next;
                this.SleepLightSector(sourceNode.Value.sectorID);
				sourceNode = nextNode;
			}
			else
			{
                sourceNode = sourceNode.Next;
			}
		}

		GL.End();
	}

	public void DrawColors()
	{
        if(colorMaterial == null)
        {
            return;
        }

		GL.Begin(7);
		colorMaterial.SetPass(0);

		for (int i = 0; i < coloredLights.Count; i++)
		{
			GL.Color(coloredLights[i].color);
			coloredLights[i].Draw();
		}

		GL.End();
	}
}
