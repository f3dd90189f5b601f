/*
 * Models one polygon-shaped planetoid in the overworld: a random outline plus three shapes derived
 * from it. The belt is pushed 40 units outward, and the inner and deep shapes are pulled in by
 * fractions of the outline's maximum depth. The same derivation runs after fresh generation and
 * after Load, so Flush saves only the outline, name and flag. Point queries test against the
 * bounds, the outline or the belt, and count queries are answered by the overworld. The biome is
 * supplied by the caller rather than saved.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Planetoid
{
    private Polygon polygon;
    private Polygon belt;
    private Polygon inner;
    private Polygon deep;

    private float depth;

    private string name = string.Empty;

    //Used for getting tile color and sprite.
    private Biome biome;
    private int id;

    //Used to track the last time this planetoid was updated by any world active in it.
    public double lastUpdatedTime;

    public bool queued;

    private int buyingPower;
    private int maxCreatures;
    private PlanetoidFlag planetoidFlag;

    private const float BiomeModifier = 100f;
    private const float PlanetoidDepthModifier = 1f;
    private const float WorldDepthModifier = 100f;

    /// <summary>
    /// The name is two random lowercase letters plus a number from 1111 to 9998, such as "qb4521";
    /// getName returns it upper-cased.
    /// </summary>
    public Planetoid(int index, System.Random random, Biome biome, int sides, Rect region)
    {
        this.id = index;
        this.biome = biome;
        this.name = "" + getLetter(random) + getLetter(random) + random.Next(1111, 9999);

        GeneratePolygon(sides, random, region);

        // Derived shapes: with a maximum depth of 80, inner is extruded by -40 and deep by -20.
        belt = new Polygon(polygon);
        belt.Extrude(40);

        depth = polygon.GetMaxDepth();

        inner = new Polygon(polygon);
        inner.Extrude(-depth / 2);

        deep = new Polygon(polygon);
        deep.Extrude(-depth / 4);
    }

    private Planetoid()
    {

    }

    #region Properties

    public PlanetoidFlag Flag { get { return planetoidFlag; } set { planetoidFlag = value; } }

    #endregion

    public string getName()
    {
        return name.ToUpper();
    }

    public float getBuypower()
    {
        return buyingPower;
    }

    public int getMaxCreatures()
    {
        return maxCreatures;
    }

    public float getDepth()
    {
        return depth;
    }

    public int GetID()
    {
        return id;
    }

    void GeneratePolygon(int sides, System.Random random, Rect region)
    {
        polygon = new Polygon(sides, region, random, .5, .75, 5.0, 10.0);

        //make sure points with downward facing normal are stay at consistently low plane
        float lowest = float.MaxValue;
        // Flattens the bottom. It scans indices from sides/2 up to but not including the last
        // vertex, keeping those whose normal points down (y < 0). Those vertices are moved to the
        // smallest y found among them and given a straight-down normal. With 40 sides that covers
        // indices 20 to 38; if none points down, nothing changes.
        for (int i = sides / 2; i < sides - 1; ++i)
        {
            if (polygon.normals[i].y < 0 && polygon.verts[i].y < lowest)
            {
                lowest = polygon.verts[i].y;
            }
        }

        for (int i = sides / 2; i < sides - 1; i++)
        {
            if (polygon.normals[i].y < 0)
            {
                polygon.verts[i].y = lowest;
                polygon.normals[i] = new Vector2(0f, -1f);
            }
        }
    }

    char getLetter(System.Random random)
    {
        // Next's upper bound is exclusive, so this maps 0 to 25 onto 'a' to 'z'.
        int num = random.Next(0, 26); // Zero to 25
        return (char)('a' + num);
    }

    /// <summary>
    /// Reads the layout written by Flush: a uint flag, the name, a one-byte side count, and four
    /// floats per side (vertex x, y, normal x, y). Then come the middle x and y, and the bounds
    /// xMin, xMax, yMin, yMax. Depth and the belt, inner and deep shapes are recomputed rather than
    /// read.
    /// </summary>
    public static Planetoid Load(EdgeOverworld world, Biome biome, int ID, BinaryReader reader)
    {
        Planetoid planetoid = new Planetoid();
        planetoid.polygon = new Polygon();
        planetoid.id = ID;

        planetoid.planetoidFlag = (PlanetoidFlag)(int)reader.ReadUInt32();

        planetoid.name = reader.ReadString();
        planetoid.polygon.sides = reader.ReadByte();

        planetoid.polygon.verts = new Vector2[planetoid.polygon.sides];
        planetoid.polygon.normals = new Vector2[planetoid.polygon.sides];
        for (int i = 0; i < planetoid.polygon.sides; ++i)
        {
            planetoid.polygon.verts[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            planetoid.polygon.normals[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        }
        planetoid.polygon.middle = new Vector2(reader.ReadSingle(), reader.ReadSingle());

        planetoid.polygon.bounds = new Rect();
        planetoid.polygon.bounds.xMin = reader.ReadSingle();
        planetoid.polygon.bounds.xMax = reader.ReadSingle();
        planetoid.polygon.bounds.yMin = reader.ReadSingle();
        planetoid.polygon.bounds.yMax = reader.ReadSingle();

        planetoid.depth = planetoid.polygon.GetMaxDepth();

        planetoid.belt = new Polygon(planetoid.polygon);
        planetoid.belt.Extrude(40);

        planetoid.inner = new Polygon(planetoid.polygon);
        planetoid.inner.Extrude(-planetoid.depth / 2);

        planetoid.deep = new Polygon(planetoid.polygon);
        planetoid.deep.Extrude(-planetoid.depth / 4);

        planetoid.biome = biome;

        return planetoid;
    }

    /// <summary>
    /// Field order must match Load exactly. The side count is written as one byte, so only outlines
    /// of up to 255 sides round-trip.
    /// </summary>
    public void Flush(EdgeOverworld world, BinaryWriter writer)
    {
        writer.Write((uint)planetoidFlag);
        writer.Write(name);
        writer.Write((byte)polygon.sides);

        for (int i = 0; i < polygon.sides; ++i)
        {
            writer.Write(polygon.verts[i].x);
            writer.Write(polygon.verts[i].y);
            writer.Write(polygon.normals[i].x);
            writer.Write(polygon.normals[i].y);
        }
        writer.Write(polygon.middle.x);
        writer.Write(polygon.middle.y);
        writer.Write(polygon.bounds.xMin);
        writer.Write(polygon.bounds.xMax);
        writer.Write(polygon.bounds.yMin);
        writer.Write(polygon.bounds.yMax);
    }

    public Polygon getPolygon()
    {
        return polygon;
    }

    public Polygon getBelt()
    {
        return belt;
    }

    public Polygon getInner()
    {
        return inner;
    }

    public Polygon getDeep()
    {
        return deep;
    }

    public Rect getBounds()
    {
        return polygon.bounds;
    }

    /// <summary>
    /// A quick bounds check comes before the full polygon test.
    /// </summary>
    public bool PointInBelt(Vector2 point)
    {
        if (belt.bounds.Contains(point))
            return belt.PointInside(point);

        return false;
    }

    public bool PointInBounds(Vector2 point)
    {
        return polygon.bounds.Contains(point);
    }

    /// <summary>
    /// Rectangle-only test: the outline's bounds are grown by 40 on each side, the same margin as
    /// the belt. Bounds (0,0)-(100,50) become (-40,-40)-(140,90).
    /// </summary>
    public bool PointInRegion(Vector2 point)
    {
        Rect beltHug = polygon.bounds;
        beltHug.xMin -= 40;
        beltHug.xMax += 40;

        beltHug.yMin -= 40;
        beltHug.yMax += 40;

        return beltHug.Contains(point);
    }

    public bool PointInPolygon(Vector2 point)
    {
        return polygon.PointInside(point);
    }

    /// <summary>
    /// Depth of the point inside the outline relative to the planetoid's maximum depth: a point 30
    /// deep in a planetoid 60 deep gives 0.5.
    /// </summary>
    public float GetPointDepthRatio(Vector2 point)
    {
        return polygon.GetPointDepth(point) / depth;
    }

    public void Activate(EdgeDynamicWorld world)
    {
        
        

    }

    public void Deactivate(EdgeDynamicWorld world)
    {

    }

    public void Update(EdgeDynamicWorld world)
    {
        
    }

    public void OnGizmoDraw()
    {
        polygon.OnGizmoDraw();
    }

    public Biome getBiome()
    {
        return biome;
    }

    /// <summary>
    /// Always reports no custom sky color and sets the value to white.
    /// </summary>
    public bool getSkyColor(ref Color color)
    {
        color = Color.white;
        return false;
    }

    public void OnNight(EdgeOverworld edgeOverworld)
    {
        
    }

    public void OnDay(EdgeOverworld edgeOverworld)
    {
        
    }

    /// <summary>
    /// Samples the cell one step outside each edge of the bounds. First come the rows above and
    /// below, for each x in [xMin, xMax), then the columns at xMin - 1 and xMax + 1, for each y in
    /// [yMin, yMax). Each planetoid found is listed once and this one is skipped. Corner cells
    /// outside both ranges are not sampled.
    /// </summary>
    public List<Planetoid> GetAllNeightbours( EdgeOverworld world )
    {
        List<Planetoid> results = new List<Planetoid>();

        for (int x = (int)getBounds().xMin; x < (int)getBounds().xMax; x++)
        {
            Planetoid abovePlanetoid = world.magnetosphere.getPlanetoid(x, (int)getBounds().yMin - 1);
            Planetoid belowPlanetoid = world.magnetosphere.getPlanetoid(x, (int)getBounds().yMax + 1);

            if (!results.Contains(abovePlanetoid) && abovePlanetoid != this)
                results.Add(abovePlanetoid);

            if (!results.Contains(belowPlanetoid) && belowPlanetoid != this)
                results.Add(belowPlanetoid);
        }

        for (int y = (int)getBounds().yMin; y < (int)getBounds().yMax; y++)
        {
            // Despite the variable names, these sample the left and right columns.
            Planetoid abovePlanetoid = world.magnetosphere.getPlanetoid((int)getBounds().xMin - 1, y);
            Planetoid belowPlanetoid = world.magnetosphere.getPlanetoid((int)getBounds().xMax + 1, y);

            if (!results.Contains(abovePlanetoid) && abovePlanetoid != this)
                results.Add(abovePlanetoid);

            if (!results.Contains(belowPlanetoid) && belowPlanetoid != this)
                results.Add(belowPlanetoid);
        }

        return results;
    }

    /// <summary>
    /// Activity and the counts below are answered by the overworld for this planetoid.
    /// </summary>
    public bool IsActive(EdgeOverworld world)
    {
        return world.IsPlanetoidActive(this);
    }

    public int OccupyingPlayers(EdgeOverworld world)
    {
        return world.PlanetoidOccupyingPlayers(this);
    }

    public int PlaceableCount(EdgeOverworld world, string placeableGUID)
    {
        return world.PlanetoidPlaceableCount(this, placeableGUID);
    }

    public int CreatureCount(EdgeOverworld world, string creatureGUID)
    {
        return world.PlanetoidCreatureCount(this, creatureGUID);
    }

    public int PetCount(EdgeOverworld world, string petGUID)
    {
        return world.PlanetoidPetCount(this, petGUID);
    }
}
