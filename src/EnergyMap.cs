/*
 * Keeps a seeded Perlin energy field for a world and a set of energy sensors bucketed by their
 * tile position. SampleEnergy reads the field at a tile. Draw finds the sensors inside the visible
 * window, then tints every tile within each sensor's radius using the noise value and the terrain
 * there. EnergySensor's property setters move the sensor between buckets through RemoveSensor and
 * AddSensorHash, so the buckets follow any position change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LibNoise;

/// <summary>
/// THIS IS THE CLASS THAT MANAGES PERLIN NOISE TEXTURES OF THE WORLD AND GENERATORS, SENSORS AND THINGS
/// </summary>
public class EnergyMap
{
    EdgeDynamicWorld world;

    int width;
    int height;

    Perlin energyHeatMap;
    /// <summary>
    /// Sensors grouped by the point hash of their tile; empty lists are removed so the Count check
    /// in Draw stays meaningful.
    /// </summary>
    Dictionary<int, List<EnergySensor>> sensors = new Dictionary<int, List<EnergySensor>>();
    /// <summary>
    /// Scratch list filled and cleared within each Draw call.
    /// </summary>
    BetterList<EnergySensor> drawSensors = new BetterList<EnergySensor>();

    protected Image heatTiles;

    int seed;

    public EnergyMap(EdgeDynamicWorld world, int seed)
    {
        this.seed = seed;
        this.world = world;
        width = world.width;
        height = world.height;

        heatTiles = new Image("Effects.Effects.EMPSpriteSheet");
 
        // Six octaves at frequency 0.05, lacunarity 2 and persistence 0.5; the same seed always
        // gives the same field.
        energyHeatMap = new Perlin();
        energyHeatMap.Seed = seed;
        energyHeatMap.OctaveCount = 6;
        energyHeatMap.Frequency = 0.05f;
        energyHeatMap.Lacunarity = 2;
        energyHeatMap.Persistence = 0.5;
    }

    public EnergySensor AddSensor(int x, int y, float range)
    {
        EnergySensor sensor = new EnergySensor(this);
        sensor.X = x;
        sensor.Y = y;
        sensor.Range = range;
        AddSensorHash(sensor);
        return sensor;
    }

    public void AddSensorHash(EnergySensor sensor)
    {
        lock (sensors)
        {
            // The bucket depends only on X and Y; Range changes re-add the sensor to the same
            // bucket.
            int hash = EdgeWorld.GetPointHash((ushort)sensor.X, (ushort)sensor.Y);

            List<EnergySensor> list = null;

            if (sensors.ContainsKey(hash))
            {
                list = sensors[hash];
            }
            else
            {
                list = new List<EnergySensor>();
                sensors.Add(hash, list);
            }

            // AddSensor ends up adding the sensor twice (once through its setters, once here), and
            // this check keeps a single entry.
            if (!list.Contains(sensor))
                list.Add(sensor);
        }
    }

    public void RemoveSensor(EnergySensor sensor)
    {
        lock (sensors)
        {
            int hash = EdgeWorld.GetPointHash((ushort)sensor.X, (ushort)sensor.Y);

            if (!sensors.ContainsKey(hash))
                return;

            List<EnergySensor> list = sensors[hash];
            list.Remove(sensor);

            // Removing the last sensor drops the bucket.
            if (list.Count == 0) sensors.Remove(hash);
        }
    }

    public void Update(int xstart, int ystart, int xrange, int yrange)
    {
    }

    /// <summary>
    /// This will be used by the energy sensors and generators.
    /// </summary>
    public float SampleEnergy(int x, int y)
    {
        return (float)energyHeatMap.GetValue(x, y, 0);
    }

    /// <summary>
    /// This will display the EMV fog and because it is a perlin noise not all the terrane is under the vision of the player
    /// </summary>
    public void Draw(int xstart, int ystart, int xrange, int yrange)
    {
        if (sensors.Count == 0)
            return;
        
        // The window is centred on (xstart, ystart) and clamped to the world: xstart 100 with
        // xrange 40 scans x 80 to 119.
        int xs = Mathf.Clamp(xstart - xrange / 2, 0, world.width);
        int ys = Mathf.Clamp(ystart - yrange / 2, 0, world.height);
        int xe = Mathf.Clamp(xstart + xrange / 2, 0, world.width);
        int ye = Mathf.Clamp(ystart + yrange / 2, 0, world.height);

        for (int ix = xs; ix < xe; ix++)
        {
            for (int iy = ys; iy < ye; iy++)
            {
                int hash = EdgeWorld.GetPointHash((ushort)ix, (ushort)iy);
                if (sensors.ContainsKey(hash))
                {
                    List<EnergySensor> list = sensors[hash];
                    foreach(EnergySensor sensor in list)
                        drawSensors.Add(sensor);
                }
            }
        }

        if (drawSensors.size == 0)
            return;

        if (heatTiles.material != null)
        {
            GL.Begin(GL.QUADS);
            heatTiles.material.SetPass(0);

            foreach (EnergySensor sensor in drawSensors)
            {
                // Each sensor's square bounds are clamped to the world, and the distance test
                // below trims them to a circle of radius Range.
                xs = (int)Mathf.Clamp(sensor.X - sensor.Range, 0, world.width);
                ys = (int)Mathf.Clamp(sensor.Y - sensor.Range, 0, world.height);
                xe = (int)Mathf.Clamp(sensor.X + sensor.Range, 0, world.width);
                ye = (int)Mathf.Clamp(sensor.Y + sensor.Range, 0, world.height);
                for (int ix = xs; ix < xe; ix++)
                {
                    for (int iy = ys; iy < ye; iy++)
                    {
                        float dister = (new Vector2(sensor.X, sensor.Y) - new Vector2(ix, iy)).sqrMagnitude;
                        if (dister > sensor.Range * sensor.Range)
                            continue;

                        //float per perlyn noise :S much as 1 is plenty of noise and 0 is less .5f is none
                        float dither = (1.0f - (float)energyHeatMap.GetValue(ix, iy, 0) / 2.0f);
                        Color c;


                        // Tiles with foreground terrain get alpha 0.33; all other tiles get 0.5.
                        if (world.GetForeground(ix, iy) == TerrainType.Empty && world.GetBackground(ix, iy) == TerrainType.Empty)
                            c = new Color(dither, 1f, 1f, 0.5f);
                        else if (world.GetForeground(ix, iy) != TerrainType.Empty)
                            c = new Color(dither, 1f, 1f, 0.33f);
                        else
                            c = new Color(dither, 1f, 1f, 0.5f);

                        GL.Color(c);

                        heatTiles.drawTile(ix, iy, 0, 32, 32, false, false, 0, 0, 0, 0, 0);
                    }
                }
            }
            GL.End();
        }

        // Cleared even when the material is missing, so sensors never accumulate across frames.
        drawSensors.Clear();
    }
}

/// <summary>
/// THIS WILL SENSE EMV IN A RADIENCE TO PERLIN NOISIE AND EFFECT REMOTE FIRING WEAPONS AND SENSORS
/// </summary>
public class EnergySensor
{
    EnergyMap map;

    int x;
    int y;
    float range;

    public EnergySensor(EnergyMap map)
    {
        this.map = map;
    }

    public int X
    {
        get { return x; }
        // Each setter removes the sensor under its old hash, changes the value, and re-adds it. In
        // AddSensor, setting X moves it from (0,0) to (x,0), and setting Y moves it to (x,y).
        set { map.RemoveSensor(this); x = value; map.AddSensorHash(this); }
    }
    public int Y { get { return y; } set { map.RemoveSensor(this); y = value; map.AddSensorHash(this); } }
    public float Range { get { return range; } set { map.RemoveSensor(this); range = value; map.AddSensorHash(this); } }
}
