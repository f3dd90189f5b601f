/*
 * Keeps the game's worlds, drives their per-frame updates and forwards GUI, gizmo and draw calls
 * to one current world. Worlds are indexed three ways: by name, by nonzero ID, and in an
 * add-ordered list that the update loops walk. Add and remove calls lock the name dictionary while
 * they change all three collections together. The first world added becomes currentWorld, and
 * removing that world clears it to null. Entities move between worlds through deferred remove and
 * add calls on the worlds involved.
 */
using System.Collections.Generic;
using UnityEngine;

public  class Game 
{
    public World currentWorld;

    /// <summary>
    /// Keyed by world name. Add and remove calls also lock on this dictionary while they change the
    /// other collections.
    /// </summary>
    protected Dictionary<string, World> worlds = new Dictionary<string, World>();
    /// <summary>
    /// Holds only worlds whose worldID is nonzero, so getWorldByID(0) always returns null.
    /// </summary>
    private Dictionary<ushort, World> worldsByID = new Dictionary<ushort, World>();
    /// <summary>
    /// Kept in add order; fixedUpdate and update walk it and skip worlds whose active flag is
    /// false.
    /// </summary>
    private List<World> activeWorlds = new List<World>();
    public Factory<int,Entity> entityFactory; 

    public Game()
	{
        entityFactory = new Factory<int, Entity>();

        // Type key 0 makes the factory build a plain Entity.
        entityFactory.RegisterClass(0, typeof(Entity));
	}
	
	public List<World> GetWorlds()
	{
		// Returns a copy, so callers can add or remove worlds while iterating the result.
		return new List<World>(worlds.Values);
	}
    public void teleportEntity(Entity entity, World targetWorld)
    {
        // Moving an entity into its own world does nothing; otherwise it would be queued for
        // removal and re-adding in the same world.
        if (entity.currentWorld == targetWorld)
            return;

        // The entity must already have a world, because the old world is dereferenced here. Both
        // changes are deferred, so the move completes when each world applies its queues.
        entity.currentWorld.deferredRemove(entity);
        entity.currentWorld = targetWorld;
        targetWorld.deferredAdd(entity);
    }

	public virtual void init()
	{}

	public virtual World addWorld(World world)
	{
        lock (worlds)
        {
            Debug.Log("Adding world '" + world.name + "' with ID '" + world.worldID + "'");
            // A second world with an existing name is ignored and the original stays registered,
            // but the method still returns the argument it was given.
            if (!worlds.ContainsKey(world.name))
            {
                worlds.Add(world.name, world);
                activeWorlds.Add(world);

                if (world.worldID != 0)
                    worldsByID.Add(world.worldID, world);
            }

            // This runs even for a duplicate, so the first world ever passed in becomes current if
            // none is set.
            if (currentWorld == null)
                currentWorld = world;
        }

        return world;
	}

    public virtual void removeWorld(string worldName)
    {
        lock (worlds)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name, before
            // onRemoved is called or any state changes.
            World w = worlds[worldName];
            Debug.Log("Removing world '" + worldName + "' with ID '" + w.worldID + "'");
            // Notifies the world before it leaves the collections.
            w.onRemoved();

            worlds.Remove(worldName);
            activeWorlds.Remove(w);

            if (w.worldID != 0)
                worldsByID.Remove(w.worldID);

            if (currentWorld == w)
                currentWorld = null;
        }
    }

    public virtual void removeWorld(ushort worldID)
    {
        // Looks the world up by ID, so worlds registered with ID 0 cannot be removed through this
        // overload.
        World world = getWorldByID(worldID);

        if (world == null)
        {
            Debug.Log("Removing world ID '" + worldID);
            return;
        }

        Debug.Log("Removing world '" + world.name);

        lock (worlds)
        {
            world.onRemoved();

            worlds.Remove(world.name);
            activeWorlds.Remove(world);

            if (world.worldID != 0)
                worldsByID.Remove(world.worldID);

            if (currentWorld == world)
                currentWorld = null;
        }
    }

    /// <summary>
    /// Removes by reference. Unlike the name overload, it does not throw when the world was never
    /// added, because Remove on a missing key or item only returns false.
    /// </summary>
    public virtual void removeWorld(World world)
    {
        Debug.Log("Removing world '" + world.name);

        lock (worlds)
        {
            world.onRemoved();

            worlds.Remove(world.name);
            activeWorlds.Remove(world);

            if (world.worldID != 0)
                worldsByID.Remove(world.worldID);

            if (currentWorld == world)
                currentWorld = null;
        }
    }

    public virtual World getWorldByName(string name)
    {
        World world = null;

        if (worlds.TryGetValue(name, out world))
            return world;

        return null;
    }

    public virtual World getWorldByID(ushort worldID)
    {
        World world = null;

        if (worldsByID.TryGetValue(worldID, out world))
            return world;

        return null;
    }

    /// <summary>
    /// Calls fixedUpdate on each active world in add order; inactive worlds stay registered but are
    /// skipped.
    /// </summary>
    public virtual void fixedUpdate()
    {
        for (int i = 0; i < activeWorlds.Count; i++)
        {
            if (activeWorlds[i].active)
                activeWorlds[i].fixedUpdate();
        }
    }

    public virtual void update()
	{
        for (int i = 0; i < activeWorlds.Count; i++)
        {
            if (activeWorlds[i].active)
                activeWorlds[i].update();
        }
	}

	public virtual void lateUpdate()
	{}

	public virtual void onQuit()
	{}

    /// <summary>
    /// GUI, gizmos and drawing reach only currentWorld, not every active world.
    /// </summary>
    public virtual void onGUI()
	{
		if(currentWorld != null)
			currentWorld.onGUI();
	}

	public virtual void drawGizmos()
	{
		if(currentWorld != null)
			currentWorld.drawGizmos();
	}

	public virtual void draw(string camera, int xstart, int ystart, int xrange, int yrange) 
	{
		if(currentWorld != null)
			currentWorld.draw(camera, xstart, ystart, xrange, yrange);
	}
}
