/*
 * Lays out a horizontal strip of planetoids side by side and saves or loads them. The constructor
 * splits the strip width evenly and numbers the planetoids from 1 using the shared static counter.
 * Load reads the header and count written by Flush and numbers the planetoids 1 to n to match. It
 * takes the biome from the overworld at the strip's left edge and top row rather than from the
 * file.
 */
using System.IO;
using UnityEngine;

public class PlanetoidBelt
{
    private Tile[,] terrain;
    private int worldWidth;
    private int worldHeight;



    private Biome biome;

    private Planetoid[] planetoids;

    public int top;
    public int width;
    public int height;

    private PlanetoidBelt()
    {
    }

    /// <summary>
    /// Next planetoid ID. Each constructor resets it to 1, so IDs restart for every belt.
    /// </summary>
    public static int totalPlanetoids = 1;
    public PlanetoidBelt(int planetoidCount, int top, int width, int height, System.Random random, Biome biome)
    {
        this.top = top;
        this.width = width;
        this.height = height;

        planetoids = new Planetoid[planetoidCount];
        totalPlanetoids = 1;

        float startX = 0;
        for (int i = 0; i < planetoidCount; ++i)
        {
            // Integer division: a width of 1000 with 3 planetoids gives 333 each, at x 0, 333 and
            // 666, leaving 1 unit uncovered. Each outline has 40 sides.
            float planetoidWidth = width / planetoidCount;
            Planetoid planetoid = new Planetoid(totalPlanetoids++, random, biome, 40, new Rect(startX, top, planetoidWidth, height));
            startX += planetoidWidth;

            planetoids[i] = planetoid;
        }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<Planetoid> getPlanetoids()
    {
        return new System.Collections.ObjectModel.ReadOnlyCollection<Planetoid>(planetoids);
    }

    public static PlanetoidBelt Load(EdgeOverworld world, BinaryReader reader)
    {
        PlanetoidBelt planetoidBelt = new PlanetoidBelt();
        planetoidBelt.top = reader.ReadInt32();
        planetoidBelt.width = reader.ReadInt32();
        planetoidBelt.height = reader.ReadInt32();

        Biome biome = world.GetBiome(0, planetoidBelt.top);

        planetoidBelt.planetoids = new Planetoid[reader.ReadInt32()];
        for (int i = 0; i < planetoidBelt.planetoids.Length; ++i)
        {
            planetoidBelt.planetoids[i] = Planetoid.Load(world, biome, i + 1, reader);
        }

        return planetoidBelt;
    }

    /// <summary>
    /// Writes top, width, height and count, then each planetoid in order, which Load reads back in
    /// the same order.
    /// </summary>
    public void Flush(EdgeOverworld world, BinaryWriter writer)
    {
        writer.Write(top);
        writer.Write(width);
        writer.Write(height);
        writer.Write(planetoids.Length);
        for (int i = 0; i < planetoids.Length; i++)
        {
            planetoids[i].Flush(world, writer);
        }
    }
}
