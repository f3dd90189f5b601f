/*
 * Reports which biome a world tile belongs to: either a single override set through setBiome, or a
 * band chosen from the tile's height. The most recently constructed instance is kept in the static
 * i. SetPlanetoids keeps the planetoid array and builds a dictionary from 64-unit chunk cell keys
 * to the planetoids whose bounds overlap those cells.
 */
#region Using Statements

using System;
using Color = UnityEngine.Color;
using System.Collections.Generic;
using IO = System.IO;
using UnityEngine;
using Random = System.Random;
using System.Linq;
using LitJson;

#endregion Using Statements

public class BiomeMapping
{
    public static BiomeMapping i;
    private Planetoid[] planetoids;
    private Dictionary<long, List<Planetoid>> hash;
    /// <summary>
    /// Biome.Count serves as the marker for no override.
    /// </summary>
    private Biome overrideBiome = Biome.Count;

    public BiomeMapping()
    {
        BiomeMapping.i = this;
    }

    /// <summary>
    /// Colour table indexed by position; entries with no distinct colour are white.
    /// </summary>
    public static Color[] biomeColors = new Color[]
    {
        new Color(0.96f,0.8f,0.8f),
        new Color(0.15f,0.3f,0.9f),
        new Color(0.95f,0.8f,1),
        Color.white,
        Color.white,
        new Color(0.8f,0.2f,1),
        Color.white,
        Color.white
    };

    private static long HashKey(int x, int y)
    {
        return x | y;
    }

    public void SetPlanetoids(Planetoid[] planetoids)
    {
        this.planetoids = planetoids;
        hash = new Dictionary<long, List<Planetoid>>();

        const int chunkSize = 64;
        for (int i = 0; i < this.planetoids.Length; i++)
        {
            Rect bounds = this.planetoids[i].getBounds();

            Planetoid plan = this.planetoids[i];

            // The cell range covers every chunk the bounds overlap; bounds x from 10 to 130 give
            // minX 0 and an exclusive maxX of 3, so cells 0, 1 and 2.
            int minX = Mathf.FloorToInt(bounds.xMin / chunkSize);
            int minY = Mathf.FloorToInt(bounds.yMin / chunkSize);
            int maxX = Mathf.FloorToInt(bounds.xMax / chunkSize) + 1;
            int maxY = Mathf.FloorToInt(bounds.yMax / chunkSize) + 1;

            for (int x = minX; x < maxX; x++)
            {
                for (int y = minY; y < maxY; y++)
                {
                    long key = HashKey(x, y);
                    // A key's list is created the first time a planetoid lands in it; later
                    // planetoids are appended.
                    if (!hash.ContainsKey(key))
                    {
                        List<Planetoid> list = new List<Planetoid>();
                        hash.Add(key, list);
                        list.Add(plan);
                    }
                    else
                    {
                        List<Planetoid> list = hash[key];
                        list.Add(plan);
                    }

                }

            }

        }

    }

    public Biome GetBiome(int x, int y)
    {
        // An override replaces the height rule for every tile.
        if (this.overrideBiome != Biome.Count)
        {
            return overrideBiome;
        }

        return getDefaultBiome(x, y);

    }

    private Biome getDefaultBiome(int x, int y)
    {
        // Negative y is clamped to 0, and each 1600 units of height is one biome step: y 3500
        // gives 2.
        y = Mathf.Max(y, 0);
        return (Biome)(byte)Mathf.FloorToInt(y / 1600f);
    }

    public void Load(IO.BinaryReader reader)
    {
    }

    public void Flush(IO.BinaryWriter writer)
    {
    }

    /// <summary>
    /// Passing Biome.Count turns the override off again.
    /// </summary>
    public void setBiome(Biome biome)
    {
        this.overrideBiome = biome;
    }
}
