/*
 * Creates, registers and frees the 1000 by 1000 tile worlds that players are moved into.
 * MoveToWorld first moves the player into world 1. It then either reuses a world already
 * registered under the given name, or allocates a world ID and generates it, loads it from a save
 * file or loads a bundled resource. Once PushAlternateWorld completes, it warps the player to a
 * tag or a portal. Most allocation work is queued to the main thread as thread messages. The
 * terrain arrays and IDs of freed worlds are queued for reuse. Update frees worlds that have been
 * empty for 300 seconds and saves those of the saved type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;

public class AlternateWorldManager {

	/// <summary>
	/// Every world this class allocates or generates uses these fixed dimensions, whatever it later
	/// loads.
	/// </summary>
	private const int width  = 1000;
    private const int height = 1000;
    private EGame game;
	/// <summary>
	/// One shared generator that supplies seeds when the caller passes 0.
	/// </summary>
	private static System.Random rand = new System.Random();
    
    // Memory management
    private LockFreeQueue<Tile[,]> tiles = new LockFreeQueue<Tile[,]>();
    /// <summary>
    /// IDs returned by DeallocateWorld. The callback-based AllocateWorld takes from here before
    /// minting a new ID.
    /// </summary>
    private LockFreeQueue<ushort> unusedIDs = new LockFreeQueue<ushort>();
    /// <summary>
    /// PushAlternateWorld on a client hands these same three arrays to every world it pushes.
    /// </summary>
    private ushort[,] foreground = new ushort[width, height];
    private ushort[,] states = new ushort[width, height];
    private ushort[,] background = new ushort[width, height];
    /// <summary>
    /// Minting starts here, so the first fresh ID is 4, then 5, and so on.
    /// </summary>
    private ushort lastWorldID = 4;

    // World Inventory
    private List<EdgeAlternateWorld> activeWorlds = new List<EdgeAlternateWorld>();
    /// <summary>
    /// Each registry is keyed by the world's systemName. That is the resource name for static
    /// worlds, "TempAlternateWorld" plus a counter for temp worlds, and a GUID or save name for
    /// saved worlds.
    /// </summary>
    private Dictionary<string, EdgeAlternateWorld> staticWorlds = new Dictionary<string, EdgeAlternateWorld>();
    private Dictionary<string, EdgeAlternateWorld> tempWorlds = new Dictionary<string, EdgeAlternateWorld>();
    private Dictionary<string, EdgeAlternateWorld> saveWorlds = new Dictionary<string, EdgeAlternateWorld>();
    /// <summary>
    /// Static, so temp names keep counting up across instances. It is incremented under the
    /// tempWorlds lock.
    /// </summary>
    private static uint tempWorldID = 0;

    /// <summary>
    /// ID of the most recent world passed through PushAlternateWorld.
    /// </summary>
    public ushort pushedWorldID;

	public AlternateWorldManager (EGame game) {
        this.game = game;
	}

    /// <summary>
    /// Create or grab an alternate world of the specified type matching the inputName.
    /// </summary>
    public void MoveToWorld(PlayerEntity player, AlternateWorldType type, string inputName, string targetTag = "from_overworld", int portalID = 0, OnWorldAllocated onWorldAllocated = null, bool alwaysUnique = false) {
        // We need to get us out of the world before creating the static world, or else we'll lose the player in transition
        var fromWorld = player.EOSWorld;
        // fromWorld is captured first so the generators still receive the world the player came
        // from. The player is then parked at the origin of world 1 while the target is being
        // prepared.
        EGame.i.WarpEntity(Vector2.zero, player, EGame.i.getWorldByID(1), true, true);
        
        EdgeAlternateWorld world = null;
        switch(type) {

            //
            // Temporary Random Generation System
            // (Unique ID each time)
            //
            case AlternateWorldType.Temp:
                lock(tempWorlds) {
                    // A temp world already registered under inputName is reused with a tag warp,
                    // and portalID is not used on this path.
                    world = GetTempWorld(inputName);
                    if(world != null) {
                        EGame.i.WarpEntity(targetTag, player, world);
                        // The loading screen is closed here only when there is no network
                        // connection.
                        if(!gc.net.IsConnected)
                            LoadingUI.Close();
                        return;
                    }

                    AlternateWorldGenerator generator = null;
                    // If no generator has this name, the player is sent to the middle of the
                    // master pod in the overworld instead.
                    if(!EGame.i.getWorldGenerators().Create(inputName, out generator)) {
                        Debug.LogError("Cannot find world generator named : " + inputName);
                        EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, player, EGame.i.getOverworld(), false, true);
                        if(!gc.net.IsConnected)
                            LoadingUI.Close();
                        return;                        
                    }

                    // The chain runs in this order: allocate an ID, generate, run the caller's
                    // callback, push, then warp. The warp goes to the portal when portalID is
                    // nonzero, otherwise to the tag.
                    AllocateGenerateWorld(fromWorld, targetTag, type, generator, new OnWorldAllocated((ushort wID) => {
                        if(onWorldAllocated != null)
                            onWorldAllocated(wID);
                        PushAlternateWorld(wID, () => {
                            if(portalID != 0) {
                                EGame.i.WarpEntity(portalID, player, (EdgeDynamicWorld)EGame.i.getWorldByID(wID));
                                if(!gc.net.IsConnected)
                                    LoadingUI.Close();
                            } else {
                                EGame.i.WarpEntity(targetTag, player, (EdgeDynamicWorld)EGame.i.getWorldByID(wID));
                                if(!gc.net.IsConnected)
                                    LoadingUI.Close();
                            }
                        });
                    }));
                    break;
                }

            //
            // Static Level Loading System
            // (The same file will always load the same level)
            //
            case AlternateWorldType.Static:
                lock(staticWorlds) {
                    world = GetStaticWorld(inputName);
                    // alwaysUnique skips reuse, and AllocateStaticWorld then leaves the new copy
                    // unregistered. Each such call therefore builds a fresh instance.
                    if(world != null && !alwaysUnique) {
                        if(portalID != 0) {
                            EGame.i.WarpEntity(portalID, player, world);
                            if(!gc.net.IsConnected)
                                LoadingUI.Close();
                        } else {
                            EGame.i.WarpEntity(targetTag, player, world);
                            if(!gc.net.IsConnected)
                                LoadingUI.Close();
                        }
                        return;
                    }

                    // Static worlds are loaded from a bundled resource named inputName rather than
                    // generated.
                    AllocateStaticWorld(inputName, alwaysUnique, new OnWorldAllocated((ushort wID) => {
                        if(onWorldAllocated != null)
                            onWorldAllocated(wID);
                        PushAlternateWorld(wID, () => {
                            if(portalID != 0) {
                                EGame.i.WarpEntity(portalID, player, (EdgeDynamicWorld)EGame.i.getWorldByID(wID));
                                if(!gc.net.IsConnected)
                                    LoadingUI.Close();
                            } else {
                                EGame.i.WarpEntity(targetTag, player, (EdgeDynamicWorld)EGame.i.getWorldByID(wID));
                                if(!gc.net.IsConnected)
                                    LoadingUI.Close();
                            }
                        });
                    }));
                    break;
                }

            //
            // Saved Level Loading System
            // (The same file will always load the same level, and any changes will be stored to save)
            //
            case AlternateWorldType.Saved:
                lock(saveWorlds) {
                    // Saved worlds already loaded under this name are reused with a tag warp only.
                    world = GetSavedWorld(inputName);
                    if(world != null) {
                        EGame.i.WarpEntity(targetTag, player, world);
                        if(!gc.net.IsConnected)
                            LoadingUI.Close();
                        return;
                    }

                    // If a valid save named inputName exists, it is loaded. Otherwise inputName is
                    // treated as a generator name, and a new saved world is generated under a
                    // fresh GUID.
                    if(WorldSave.IsValidWorld(inputName, true)) {
						AllocateLoadWorld(inputName, new OnWorldAllocated((ushort wID) => {
							if(onWorldAllocated != null)
                            	onWorldAllocated(wID);
                        	PushAlternateWorld(wID, () => {
                                if(portalID != 0) {
                                    EGame.i.WarpEntity(portalID, player, (EdgeDynamicWorld)EGame.i.getWorldByID(wID));
                                   	if(!gc.net.IsConnected)
                                    	LoadingUI.Close();
                                } else {
                                    EGame.i.WarpEntity(targetTag, player, (EdgeDynamicWorld)EGame.i.getWorldByID(wID));
                                    if(!gc.net.IsConnected)
                                        LoadingUI.Close();
                                }
                        	});
						}));
					} else {
                        AlternateWorldGenerator generator = null;
						if(!EGame.i.getWorldGenerators().Create(inputName, out generator)) {
	                        Debug.LogError("Cannot find world generator named : " + inputName);
	                        EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, player, EGame.i.getOverworld(), false, true);
	                        if(!gc.net.IsConnected)
	                            LoadingUI.Close();
	                        return;                        
	                    }
	                    
	                    AllocateGenerateWorld(fromWorld, targetTag, type, generator, new OnWorldAllocated((ushort wID) => {
                        	if(onWorldAllocated != null)
                            	onWorldAllocated(wID);
                        	PushAlternateWorld(wID, () => {
                                if(portalID != 0) {
                                    EGame.i.WarpEntity(portalID, player, (EdgeDynamicWorld)EGame.i.getWorldByID(wID));
                                    if(!gc.net.IsConnected)
                                        LoadingUI.Close();
                                } else {
                                    EGame.i.WarpEntity(targetTag, player, (EdgeDynamicWorld)EGame.i.getWorldByID(wID));
                                    if(!gc.net.IsConnected)
                                        LoadingUI.Close();
                                }
                        	});
                    	}));
					}
                    break;
                }
        }
    }

	/// <summary>
    /// Return the static map that mataches the name, or create a new one if it doesn't exist.
    /// </summary>
    public EdgeAlternateWorld GetStaticWorld(string worldName) {
        // Returns null when no world is registered under the name; nothing is created here.
        EdgeAlternateWorld ACW = null;
        if(staticWorlds.TryGetValue(worldName, out ACW)) 
            return ACW;
        return null;
    }

    /// <summary>
    /// Return the temp map that mataches the name, or return the peek if it doesn't exist.
    /// </summary>
    public EdgeAlternateWorld GetTempWorld(string tempName) {
        // Returns null when no temp world has this name.
        EdgeAlternateWorld ACW = null;
        if(tempWorlds.TryGetValue(tempName, out ACW))
            return ACW;
        return null;
    }

    /// <summary>
    /// Return the saved map that mataches the name, or create a new one if it doesn't exist.
    /// </summary>
    public EdgeAlternateWorld GetSavedWorld(string savedName) {
        // Returns null when no saved world has this name.
        EdgeAlternateWorld ACW = null;
        if(saveWorlds.TryGetValue(savedName, out ACW))
            return ACW;
        return null;
    }

    /// <summary>
    /// Push the alternate world for client. Server does it automatically after allocating.
    /// </summary>
    public void PushAlternateWorld(ushort worldID, onCallback onWorldReady) {
      EdgeAlternateWorld world = (EdgeAlternateWorld)game.getWorldByID(worldID);
        // An unknown ID or a missing world means nothing is pushed and the callback is never
        // called.
        if(world == null)
            return;

        // On the server, the ready step and the callback run right away on the calling thread. On
        // a client, both are queued to the main thread.
        if(gc.net.IsServer) {
            world.placeableLayer.ready();
            pushedWorldID = worldID;
            if(onWorldReady != null)
                onWorldReady();
        } else {
            // Client reads in data and finalizes the allocated world
            ThreadEvents.AddThreadMessage(Threads.Main, delegate (ThreadMessage msg) {
                world.foregroundData = foreground;
                world.backgroundData = background;
                world.stateData = states;
				pushedWorldID = worldID;
                if(onWorldReady != null)
                    onWorldReady();
            });
        }
    }

	/// <summary>
    /// Used by both temp and saved world types to allocate, generate, and load.
    /// </summary>
    public void AllocateGenerateWorld(EdgeDynamicWorld fromWorld, string targetTag, AlternateWorldType worldType, AlternateWorldGenerator worldGenerator, OnWorldAllocated onWorldAllocated, uint seed = 0) {
        // Static worlds only come from resources through AllocateStaticWorld, so they are refused
        // here and no callback runs.
        if(worldType == AlternateWorldType.Static) {
            Debug.LogError("Cannot generate a static world!");
            return;
        }

        // Random Seed
        if(seed == 0)
            seed = (uint)rand.Next();

        AllocateWorld(new OnWorldAllocated((ushort wID) => {
            EdgeAlternateWorld world = (EdgeAlternateWorld)game.getWorldByID(wID);
            // Marks the world so that DeallocateWorld writes it to disk when it is freed.
            world.savedWorld = (worldType == AlternateWorldType.Saved);
            switch(worldType) {
                
                // Temporary
                case AlternateWorldType.Temp:
                    lock(tempWorlds) {
                        // The counter gives names such as "TempAlternateWorld0",
                        // "TempAlternateWorld1" and so on.
                        world.systemName = "TempAlternateWorld" + tempWorldID++;
                        worldGenerator.Generate(EGame.i.getDatabase(), (int)seed, world.systemName,
                                                "TilesetSprites",world.getTerrain(), width, height, delegate(EdgeDynamicWorldSettings settings) {
                                                    Debug.Log("Generated temp world: " + world.systemName);
                                                    tempWorlds.Add(world.systemName, world);

                                                    // This must only be done here, or we are going to cause raceconditions
                                                    world.OnPreLoaded(settings);

                                                    if(onWorldAllocated != null)
                                                        onWorldAllocated(wID);
                                                }, new object[] { fromWorld, targetTag });
                        break;
                    }

                // Saved
                case AlternateWorldType.Saved:
                    lock(saveWorlds) {
                        // Check if its an invalid world and generate UUID
                        while(true) {
                            // GUIDs are drawn until one has no valid save file, so a new saved
                            // world never takes over an existing save's name.
                            world.systemName = Guid.NewGuid().ToString();
                            if(!WorldSave.IsValidWorld(world.systemName))
                                break;
                        }
                        
                        worldGenerator.Generate(EGame.i.getDatabase(), (int)seed, world.systemName,
                                                "TilesetSprites",world.getTerrain(), width, height, delegate(EdgeDynamicWorldSettings settings) {
                                                    Debug.Log("Generated saved world: " + world.systemName);
                                                    saveWorlds.Add(world.systemName, world);

                                                    // This must only be done here, or we are going to cause raceconditions
                                                    world.OnPreLoaded(settings);

                                                    if(onWorldAllocated != null)
                                                        onWorldAllocated(wID);
                                                }, new object[] { fromWorld, targetTag });
                        break;
                    }
            }
        }));
    }

    /// <summary>
    /// Used only by save type world for loading after the world is allocated.
    /// </summary>
    public void AllocateLoadWorld(string worldName, OnWorldAllocated onWorldAllocated) {
        // Save file not found
        if(worldName == null) {
            Debug.LogError("Provided Invalid World Name. It doesn't exist!");
            return;
        }
        
        AllocateWorld(new OnWorldAllocated((ushort worldID) => {
            EdgeAlternateWorld world = (EdgeAlternateWorld)game.getWorldByID(worldID);

            // Client will load the save on main thread since its behaviour thread
            ThreadEvents.AddThreadMessage(Threads.Main, delegate(ThreadMessage m) {
                lock(saveWorlds) {
                    // If another load has already registered this name, the newly allocated world
                    // is freed. The existing world's ID is then passed to the callback instead.
                    if(worldName != null && !saveWorlds.ContainsKey(worldName)) {
                        WorldSave save;
                        WorldSave.LoadFromFile(worldName, world, out save, true);

                        world.systemName = worldName;
                        world.savedWorld = true;
                        Debug.Log("---> AlternateWorldManager: Allocated Save World => " + world.systemName);
                        saveWorlds.Add(world.systemName, world);
                    } else {
                        DeallocateWorld(worldID);
                        Debug.Log("(!) Attempted to ALLOCATE save world: " + worldName);
                        worldID = saveWorlds[worldName].worldID;
                    }

	                // Allocated and the callback both run inside the saveWorlds lock.
	                world.Allocated();
	                if(onWorldAllocated != null) 
	                    onWorldAllocated(worldID);
                }
            });
        }));
    }

	/// <summary>
	/// Load the provided world asset. Used only by static world types.
	/// </summary>
	public void AllocateStaticWorld(string worldName, bool alwaysUnique, OnWorldAllocated onWorldAllocated) {
		AllocateWorld(new OnWorldAllocated((ushort worldID) => {
			EdgeAlternateWorld world = (EdgeAlternateWorld)game.getWorldByID(worldID);
			
			// Client will load the save on main thread since its behaviour thread
            ThreadEvents.AddThreadMessage(Threads.Main, delegate(ThreadMessage msg) {
                // Load the text asset - we do this on the Engine thread due to Unity API constraints
                TextAsset textAsset = (TextAsset)Resources.Load("Worlds/" + worldName);
                if (textAsset == null)
                {

                    Debug.Log(worldName + " NOT FOUND, USING FALLBACK");
                    textAsset = (TextAsset)Resources.Load("Worlds/QUANTUM_ALIEN_INTERNAL_WORLD");
                    
                }
                byte[] fileData = textAsset.bytes;
                
                lock(staticWorlds) {
                    BinaryReader reader = new BinaryReader(new MemoryStream(fileData));
                    WorldSave save;
                    // Width and height are overwritten with the saved world's own size after the
                    // 1000 by 1000 allocation.
                    WorldSave.LoadFromStream(reader, world, out save);
                    world.systemName = worldName;
                    world.staticWorld = true;
                    world.width = save.width;
                    world.height = save.height;
                    // Unique copies stay out of the registry, so they can only be reached by ID
                    // and are freed by Update like any other active world.
                    if(!alwaysUnique)
                        staticWorlds.Add(world.systemName, world);
    
                    world.Allocated();
                    if(onWorldAllocated != null)
                        onWorldAllocated(worldID);
                }
            });
		}
		));
	}

	/// <summary>
    /// Place holder for a predestined worldID
    /// </summary>
    public void AllocateWorld(ushort worldID, onCallback onWorldAllocated)
    {
        World w = game.getWorldByID (worldID);
		if (w != null) {
			return;
		}
		
        ThreadEvents.AddThreadMessage (Threads.Main, delegate(ThreadMessage msg) {
            EdgeAlternateWorld world = new EdgeAlternateWorld ("AlternateWorld" + worldID, 32, EGame.i.getDatabase ());
            world.worldID = worldID;
            world.width = width;
            world.height = height;
            
            // Allocate the world memory
            Tile[,] terrain = null;
            // A recycled terrain array is wiped tile by tile so nothing from the previous world
            // leaks into this one.
            if (!tiles.TryDequeue (out terrain))
                terrain = new Tile[width, height];
            // Clean up the memory
            else {
                for (int y = 0; y < height; y++) {
                    for (int x = 0; x < width; x++) {
                        terrain [x, y].foreground = TerrainType.Empty;
                        terrain [x, y].background = TerrainType.Empty;
                        terrain [x, y].state = TileState.None;
                        terrain [x, y].disabled = false;
                    }
                }
            }

            // The server loads unthreaded. When loading finishes, the server notifies the network
            // layer and a client marks the world ready. The world is then tracked and added to the
            // game before the callback runs.
            world.loadLevel(new EdgeAlternateWorldSettings() {
                name = "AlternateWorld" + worldID, width = width, height = height,
                terrain = terrain, tilesetSheet = "TilesetSprites", unthreaded = gc.net.IsServer
            },delegate(World _world, bool success) {
                if(gc.net.IsServer)
                    ENet.i.OnWorldReady(world);
                else
                    world.Ready();
                // Adding it to activeWorlds is what lets Update and Shutdown free it later.
                activeWorlds.Add(world);
                game.addWorld(_world);
                if(onWorldAllocated != null)
                    onWorldAllocated();
            });
        });
    }

    /// <summary>
    /// Note: Must be run on Unthreaded thread due to world load() asyncronous
    /// </summary>
	public void AllocateWorld(OnWorldAllocated onWorldAllocated) {
        // The lock on unusedIDs also serializes the read and increment of lastWorldID, so no two
        // callers get the same ID.
        lock(unusedIDs) {
            ushort worldID = 0;
            if (!unusedIDs.TryDequeue (out worldID))
                worldID = lastWorldID++;

            EdgeAlternateWorld world = new EdgeAlternateWorld ("AlternateWorld" + worldID, 32, EGame.i.getDatabase ());
            world.worldID = worldID;
            world.width = width;
            world.height = height;
            
            // Allocate the world memory
            Tile[,] terrain = null;
            if (!tiles.TryDequeue (out terrain))
                terrain = new Tile[width, height];
            // Clean up the memory
            else {
                for (int y = 0; y < height; y++) {
                    for (int x = 0; x < width; x++) {
                        terrain [x, y].foreground = TerrainType.Empty;
                        terrain [x, y].background = TerrainType.Empty;
                        terrain [x, y].state = TileState.None;
                        terrain [x, y].disabled = false;
                    }
                }
            }

            world.loadLevel(new EdgeAlternateWorldSettings() {
                name = "AlternateWorld" + worldID, width = width, height = height,
                terrain = terrain, tilesetSheet = "TilesetSprites", unthreaded = gc.net.IsServer
            },delegate(World _world, bool success) {
                if(gc.net.IsServer)
                    ENet.i.OnWorldReady(world);
                else
                    world.Ready();
                activeWorlds.Add(world);
                game.addWorld(_world);
                if(onWorldAllocated != null)
                    onWorldAllocated(worldID);
            });
        }
	}

    /// <summary>
    /// Used for automatic deallocation of inactive worlds
    /// </summary>
    public void Update() {
        // Worlds are gathered first because DeallocateWorld removes them from activeWorlds, and
        // removing during the foreach would throw.
        List<EdgeAlternateWorld> cleanup = new List<EdgeAlternateWorld>();
        foreach(EdgeAlternateWorld world in activeWorlds) {
            // Only occupied worlds refresh the timestamp, so the countdown starts when the last
            // occupant leaves.
            if(world.HasOccupant())
                world.lastTimestamp = NetTime.Now; // Don't update if we have no occupant in it

            // NetTime.Now is in seconds. A world left empty at t=1000 is freed on the first Update
            // after t=1300.
            if(world.lastTimestamp + 300 < NetTime.Now) { // 5 Minutes
                cleanup.Add(world);
            }
        }

        foreach(var world in cleanup) {
            DeallocateWorld(world.worldID);
        }
    }

    /// <summary>
    /// Teardown order: notify placeables, drop the name from all registries (saving saved worlds),
    /// shut down networking on the server, then untrack the world and recycle its terrain and ID.
    /// </summary>
    public void DeallocateWorld(ushort worldID) {
        EdgeAlternateWorld world = (EdgeAlternateWorld)game.getWorldByID(worldID);
        if(world == null)
            return;

        List<Placeable> placeables = world.placeableLayer.GetAllPlaceables();

        for(int i = 0; i < placeables.Count; i++) {
            // Force an alert that this place is being DELETED
            placeables[i].Deallocated();
        }

		if(world.systemName != null) {
	        Debug.Log("Deallocated world system: " + world.systemName);

            // Doesn't really matter, but use ifs just in an edge case we have two types assigned to this
	        if(staticWorlds.ContainsKey(world.systemName))
	            staticWorlds.Remove(world.systemName);
	        if(tempWorlds.ContainsKey(world.systemName))
	            tempWorlds.Remove(world.systemName);
	        if(saveWorlds.ContainsKey(world.systemName)) {
	            saveWorlds.Remove(world.systemName);
	            // The save is written with the class's 1000 by 1000 size rather than the world's
	            // own width and height.
	            WorldSave.SaveToFile(new WorldSave() { name = world.systemName, height = height, width = width }, world, null, true);
	        }
		} else {
	        Debug.Log("Deallocated World: " + worldID);
		}

        if(gc.net.IsServer)
            ENet.i.ShutdownWorld(world);

        activeWorlds.Remove(world);
        game.removeWorld(world);
        // The terrain array goes back to the pool. AllocateWorld clears it before handing it to
        // another world.
        tiles.Enqueue(world.getTerrain());
        unusedIDs.Enqueue(world.worldID);
    }

    /// <summary>
    /// For shutting down all alternate worlds
    /// </summary>
    public void Shutdown()
    {
        // Copy it to avoid iterating a collection thats modified
        List<EdgeAlternateWorld> temp = new List<EdgeAlternateWorld>(activeWorlds);
        foreach(EdgeAlternateWorld world in temp) {
            DeallocateWorld(world.worldID);
        }

        // Shutdown records of the map
        unusedIDs = new LockFreeQueue<ushort>();
        tiles = new LockFreeQueue<Tile[,]>();
    }

    /// <summary>
    /// Writes every registered saved world to disk without freeing it. It uses the same fixed size
    /// as DeallocateWorld.
    /// </summary>
    public void SaveWorlds() {
		// Before we deallocate the worlds, lets go through and make sure they are all tracked
        // This fixes shutdown while a player is actively playing in a saved world
        foreach(var saveWorld in saveWorlds.Values) {
            WorldSave.SaveToFile(new WorldSave() { name = saveWorld.systemName, height = height, width = width }, saveWorld, null, true);
        }
    }
}
