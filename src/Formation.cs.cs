/*
 * Base class for growable world formations. Setup or Load attaches the data and the host. Grow
 * turns elapsed time into whole growth stages. Tile registration marks each occupied point in the
 * terrain foreground and in the world's formation manager. Subclasses hook in through the
 * protected virtual On* methods and ValidatePlant, and the public wrappers apply shared rules
 * first, such as skipping growth once fully grown. registeredPoints holds the hashes of the tiles
 * this instance claimed; Sleep and Removed both release them and clear the list. FormationChunk is
 * a separate drawable that draws its images centred on a point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

public class Formation
{
    public FormationData data;
    public int growthStage = 0;

    protected float growthSum = 0;
    public FormationHost host;
    protected System.Random random;

    private List<int>           registeredPoints = new List<int>();
    /* CONSTRUCTORS */
    public Formation()
    {
        random = new System.Random();
    }
    
    /* ACCESSORS */
    public bool         Setup(ITerrain terrain, int x, int y, FormationData data, FormationHost host, bool generated, float initialLifeTime   )
    {
        this.data = data;
        if (generated)
        {
            // When generated, initialLifeTime is a fraction of full growth: with MaxGrowth 5,
            // timePerGrow 120 and 0.5, it becomes 300 seconds, which gives stage 2 below.
            initialLifeTime *= MaxGrowth() * data.timePerGrow;
        }
        // Only whole stages count, and the clamp keeps the stage below MaxGrowth().
        growthStage = (int)(initialLifeTime / data.timePerGrow);
        growthStage = Mathf.Clamp(growthStage, 0, MaxGrowth() - 1);
        // Validation runs after the stage is set, so ValidatePlant can use it. On failure the host
        // stays unset and OnInit never runs.
        if (!ValidatePlant(x, y, terrain))
        {
            return false;
        }
        Initialize(host);
        return true;
    }

    public void         ApplyDamage             (int index, int amount, Humanoid owner = null)
    {
        OnApplyDamage(index, amount, owner);
    }


    public void         Save                    ( CustomData customData )
    {
        // Stored as a byte, which Load reads back the same way.
        customData.set("growthStage", (byte)growthStage);
        OnSave(customData);
    }
    public virtual void OnSave(CustomData customData)
    {

    }
    public void         Load                    ( FormationHost host, CustomData customData )
    {
        byte count = 0;
        customData.get("growthStage", out count);
        growthStage = count;
        // OnLoad runs before Initialize, so this.host is assigned only after OnLoad returns; until
        // then only the parameter is available.
        OnLoad(host, customData);
        Initialize(host);
    }
    public virtual void OnLoad(FormationHost host, CustomData customData)
    {

    }

    private void        Initialize              (FormationHost host)
    {
        this.host = host;
        
        OnInit();
    }


    public bool RegisterFormationTile(int x, int y, int index)
    {
        // A tile can be claimed only if its foreground is empty or already a formation tile.
        if (host.placeable.world.GetForeground(x, y) != TerrainType.Empty && 
            host.placeable.world.GetForeground(x, y) != TerrainType.Formation)
        {
            return false;
        }
        Point point = new Point(x, y);
        host.placeable.world.SetForeground(x, y, TerrainType.Formation);
        // The manager receives the point hash, the host's first area tile and the caller's index.
        // The hash is also kept so the tile can be released later.
        host.placeable.world.formationManager.RegisterFormationTile(point.GetHash(), host.placeable.area[0], index);
        registeredPoints.Add(point.GetHash());
        return true;
    }

    public void UnregisterFormationTile(int x, int y)
    {
        // The foreground is reset only if it is still a formation tile, but the manager entry is
        // dropped in every case.
        if (host.placeable.world.GetForeground(x, y) == TerrainType.Formation)
        {
            host.placeable.world.SetForeground(x, y, TerrainType.Empty);
        }
        host.placeable.world.formationManager.UnregisterFormationTile(EdgeWorld.GetPointHash((ushort)x, (ushort)y));
    }

    public void UnregisterFormationTiles()
    {
        ushort x, y = 0;
        for (int i = 0; i < registeredPoints.Count; i++)
        {
            // Decodes each stored hash back into x and y.
            EdgeWorld.GetPointHash(registeredPoints[i], out x, out y);
            UnregisterFormationTile(x, y);
        }
        // Cleared so a later call does not release the same tiles again.
        registeredPoints.Clear();
    }


    public bool         TryGrow                 ( )
    {
        // The base IsFullyGrown returns true, so the base class never grows; subclasses must
        // override it.
        if (IsFullyGrown())
        {
            return false;
        }
        return OnTryGrow();
    }

    protected virtual bool OnTryGrow()
    {
        return true;
    }

    public void         Wake                    (float sleepTime)
    {
        OnWake(sleepTime);
    }
    public void         Removed                 ( )
    {
        ushort x, y;
        y = 0;
        for (int i = 0; i < registeredPoints.Count; i++)
        {
            EdgeWorld.GetPointHash(registeredPoints[i], out x, out y);
            // Spawns 20 debris particles with range 2 for every tile this formation claimed.
            FormationHost.SpawnDebrisParticles(x, y, 20, 2f, this);
        }
        // Scans a 20 by 20 tile area centred on the placeable. The callback bumps the stat and
        // returns false for the local player, and returns true for every other entity.
        host.placeable.world.getEntitiesInAreaStep(
            host.placeable.Middle.x - 10, host.placeable.Middle.y - 10, 20, 20,
            delegate(Entity entity)
            {
                if (entity == EGame.i.getLocalPlayer())
                {
                    SteamAPI.CSteamAchievements_ProgressStat("ACH_TREECHOP_5");
                    return false;
                }
                return true;
            });

        // Tiles are released before OnRemoved, so the terrain is already cleared when the subclass
        // hook runs.
        UnregisterFormationTiles();
        OnRemoved();
    }
    public void RemovedChunk(List<int> removedPoints)
    {
    }
    public void         Sleep                   ( )
    {
        UnregisterFormationTiles();
        OnSleep();
    }

    public virtual bool IsFullyGrown()
    {
        return true;
    }
    public virtual int  MaxGrowth               ( )
    {
        return 0;
    }
    public void         Grow                    (float growTime)
    {
        if (IsFullyGrown())
        {
            return;
        }

        // Elapsed time accumulates, each full timePerGrow adds one stage, and the remainder
        // carries over. Example: a sum of 50 plus growTime 200 with timePerGrow 120 gives 250,
        // which is two stages with 10 left.
        growthSum += growTime;

        if (growthSum < data.timePerGrow)
        {
            return;
        }
        
        growthStage += (int)(growthSum / data.timePerGrow);
        growthStage = Mathf.Clamp(growthStage, 0, MaxGrowth() - 1);
        
        growthSum = growthSum % data.timePerGrow;
        // Fires whenever at least one full period passed, even if the clamp left the stage
        // unchanged.
        OnGrew(growthStage);
    }

    public virtual void Draw(float x, float y)
    {

    }

    protected virtual void OnApplyDamage(int index, int amount, Humanoid owner = null)
    {

    }
    protected virtual void OnWake(float sleepTime)
    {

    }
    protected virtual void OnSleep()
    {

    }
    protected virtual void OnInit()
    {
        
    }
    protected virtual void OnRemoved()
    {

    }
    protected virtual void OnGrew(int newStage)
    {
    }

    protected virtual bool ValidatePlant    (int x, int y, ITerrain world)
    {
        return true;
    }
}

public class FormationChunk
{
    public int health = 0;
    
    private List<Image> images = new List<Image>();

    public FormationChunk()
    {

    }

    public void AddImage(Image image)
    {
        images.Add(image);
    }
    public void ClearImages()
    {
        images.Clear();
    }

    public void Draw(float x, float y, float rotation)
    {
        for (int i = 0; i < images.Count; i++)
        {
            // Images that are not loaded yet are skipped this frame.
            if (!images[i].loaded)
                continue;
            // The offsets centre each image on (x, y), using its pixel size divided by the system
            // scale.
            float xOffset = -(images[i].width / gc.system.scale) * 0.5f;
            float yOffset = -(images[i].height / gc.system.scale) * 0.5f;
            GL.Begin(7);
            images[i].draw(x, y, xOffset, yOffset, rotation, false, false);
            GL.End();
        }
    }
}
