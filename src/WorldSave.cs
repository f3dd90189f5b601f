/*
 * Reads and writes a world as a single binary .dat file under the app data "worlds/" folder. It
 * also lists, migrates and deletes saved worlds. LoadWorldSaves renames legacy .savedata files,
 * deletes files whose version is below 27 and reads only the header of each remaining file by
 * passing a null world to LoadFromStream. A full load runs LoadFromStream with a world, filling
 * terrain and then each subsystem section, gated by the stored version. SaveToStream always writes
 * currentWorldVersion and must emit the sections in the order the version-27 read path expects
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class WorldSave {
    /// <summary>
    /// Shared by every load to throttle progress-bar updates: LoadingUI.SetProgress is only called
    /// when the timer has expired, and the timer is then reset.
    /// </summary>
    static Timer loadTimer = new Timer(1.0);
    /// <summary>
    /// Stamped as the first ushort of every file written by SaveToStream; LoadWorldSaves deletes
    /// any file whose first ushort is below 27, the same value as this constant.
    /// </summary>
    public const ushort currentWorldVersion = 27;

    public string name;
    public ushort version = currentWorldVersion;
    public ushort width;
    public ushort height;
    public int seed;

	// stuff that might {need to} be saved!
	public bool loadError = false;

    /// <summary>
    /// Checks only that worlds/&lt;name&gt;.dat exists in the top-level folder, not any per-game
    /// subfolder, and does not read the file.
    /// </summary>
    public static bool IsWorldSave(string name) {
        string directory = gc.system.appDataPath + "worlds/" + name + ".dat";
        return File.Exists(directory);
    }

    //deletes world data
    public static bool DeleteWorld(WorldSave save) {
        //clean up the main file data
        string file = gc.system.appDataPath + "worlds/" + save.name + ".dat";
        // If the main .dat is missing, the method returns false and leaves any worlds/<name>
        // folder untouched.
        if (File.Exists(file) == false) {
            return false;
        }
        File.Delete(file);

        //peeps sub files
        DirectoryInfo directory = new DirectoryInfo(gc.system.appDataPath + "worlds/" + save.name);
        // The worlds/<name> folder is optional; its files are deleted one by one before the folder
        // itself is removed recursively.
        if (directory.Exists) {
        FileInfo[] subFiles = directory.GetFiles();
        foreach (FileInfo info in subFiles) {
            info.Delete();
        }
        Directory.Delete(gc.system.appDataPath + "worlds/" + save.name, true);
        }
        
        return true;
    }

    /// <summary>
    /// Works in three passes over the worlds folder: migrate extensions, purge old versions, then
    /// read headers. Every call rescans the disk, so callers that index into the result get the
    /// order Directory.GetFiles returns at that moment.
    /// </summary>
    public static WorldSave[] LoadWorldSaves() {
        string path = gc.system.appDataPath + "worlds/";
        string[] files = Directory.GetFiles(path);

        bool updatedOld = false;
        for (int i = 0; i < files.Length; i++) {
            // A legacy .savedata file is renamed to .dat only when no .dat of the same name
            // exists; otherwise it stays and is examined as is by the later passes.
            if (files[i].EndsWith(".savedata") && !File.Exists(files[i].Replace(".savedata", ".dat"))) {
                File.Move(files[i], files[i].Replace(".savedata", ".dat"));
                updatedOld = true;
            }
        }

        if (updatedOld) {
            // The directory listing is refreshed so the following passes see the renamed paths
            // instead of the old ones.
            files = Directory.GetFiles(path);
        }

        List<WorldSave> saves = new List<WorldSave>();
        
        bool deletedOld = false;
        for (int i = 0; i < files.Length; i++) {
            BinaryReader reader = new BinaryReader(File.OpenRead(files[i]));
            // Files too short to hold the ushort version are skipped without being deleted.
            if (reader.BaseStream.Length < 2) {
                reader.Close();
                continue;
            }
            ushort v = reader.ReadUInt16();
            reader.Close();
            // Any file whose leading ushort is below 27 is deleted permanently, whatever its
            // extension; for example a file starting with version 26 is removed here, before any
            // header load.
            if (v < 27) {
                File.Delete(files[i]);
                deletedOld = true;
            }
        }
        if (deletedOld) {
            files = Directory.GetFiles(path);
        }

        for (int i = 0; i < files.Length; i++) {
            WorldSave save;
            // Passing a null world makes LoadFromStream read only the header (version, name,
            // width, height, seed) and skip all terrain and subsystem data.
            if (LoadFromFile(files[i], null, out save, false)) {
                if (save.version < 10) {   // removing versiosn that old (2.0.0)
                    deletedOld = true;
                    DeleteWorld(save);
                } else {
                    saves.Add(save);
                }
            }
        }

        if (deletedOld) {
            // Shown once if either deletion step removed anything.
            PopupDialogUI.QuickConfirm("Removed old world versions (NO WAY TO RECOVER), check for the latest `> 2.12.13` .dat `files in %APPDATA%/EdgeOfSpace/worlds/` and reload.", "Removed Old World Versions", "Continue", null);
		}

        return saves.ToArray();
    }

	/// <summary>
	/// A name containing ".dat" anywhere is used as a full path unchanged; otherwise it resolves to
	/// worlds/&lt;name&gt;.dat, or to worlds/&lt;GameSaveName&gt;/&lt;name&gt;.dat when
	/// alternateWorld is set.
	/// </summary>
	public static bool IsValidWorld(string name, bool alternateWorld = false) {
		string fileName = name;

        // add save extension if no extension present
		if (name.Contains(".dat") == false) {
            if (alternateWorld) {
				fileName = gc.system.appDataPath + "worlds/" + EGame.i.GameSaveName + "/" + name + ".dat";
			} else {
				fileName = gc.system.appDataPath + "worlds/" + name + ".dat";
            }
		}

		if (File.Exists(fileName) == false) {
			return false;
        }

        return true;
	}

    /// <summary>
    /// Uses the same path resolution as IsValidWorld; save is set to null and false is returned if
    /// the file is missing.
    /// </summary>
    public static bool LoadFromFile(string name, EdgeDynamicWorld world, out WorldSave save, bool alternateWorld = false) {
        string fileName = name;

        // add save extension if no extension present
        if (name.Contains(".dat") == false) {
            if (alternateWorld) {
                fileName = gc.system.appDataPath + "worlds/" + EGame.i.GameSaveName + "/" + name + ".dat";
            } else {
                fileName = gc.system.appDataPath + "worlds/" + name + ".dat";
            }
        }

        save = null;
        if (File.Exists(fileName) == false) {
            return false;
        }

        // The reader is not closed here; LoadFromStream closes it on both success and failure.
        return LoadFromStream(new BinaryReader(File.OpenRead(fileName)), world, out save);
    }

    /// <summary>
    /// Returns true with a populated save on success. On any exception it logs the error, marks
    /// save.loadError and returns false, leaving the world partly filled. Each section is read only
    /// if the stored version is at least the version that added it, so old files are read with
    /// their own layout.
    /// </summary>
    public static bool LoadFromStream(BinaryReader reader, EdgeDynamicWorld world, out WorldSave save) {
        save = null;

        try {
            save = new WorldSave();
            LoadingUI.InfoText = "Loading world header...";

            // load header
            save.version = reader.ReadUInt16();
			// Global flag set on every load, including header-only listing loads; it is true for
			// versions 17 and below.
			if ( save.version <= 17 ) {
				CustomData.OLD_VERSION = true;
			} else {
				CustomData.OLD_VERSION = false;
			}
            save.name = reader.ReadString();
            save.width = reader.ReadUInt16();
            save.height = reader.ReadUInt16();
            // The terrain array is allocated only if the world has none, laid out as [height,
            // width], so rows are indexed by y first.
            if (world != null && world.getTerrain() == null) {
                //set up tiles to read data into, given world is not null
                world.SetTerrain(new Tile[save.height, save.width]);
            }
            // added version 3
            if (save.version >= 3) {
                save.seed = reader.ReadInt32();
            } else {
                // Files older than version 3 have no stored seed, so a fresh random seed is
                // generated on each load.
                System.Random random = new System.Random();
                save.seed = random.Next();
            }

            if (world != null) {
                //set widths here
                world.width = save.width;
                world.height = save.height;
                Tile[,] tiles = world.getTerrain();
                if (world.tileInfo == null) {
                    world.tileInfo = new TileInfo[save.height, save.width];
                }
                LoadingUI.InfoText = "Loading world terrain...";
                // Each tile is 3 bytes (background, foreground, state), plus a disabled flag from
                // version 6 and a TileInfo byte from version 26; a current 100 by 50 world
                // therefore holds 5000 tiles of 5 bytes each, 25000 bytes.
                for (int i = 0; i < save.height; i++) {
                    for (int j = 0; j < save.width; j++) {
                        tiles[i, j].background = (TerrainType)reader.ReadByte();
                        tiles[i, j].foreground = (TerrainType)reader.ReadByte();
                        tiles[i, j].state = (TileState)reader.ReadByte();
                        // version specific
                        if (save.version >= 6) {
                            tiles[i, j].disabled = reader.ReadBoolean();
                        }
                        if (save.version >= 26) {
                            world.tileInfo[i, j] = (TileInfo)reader.ReadByte();
                        }
                    }
                    if (loadTimer.expired()) {
                        // Terrain fills the first 40% of the progress bar; with height 200, row
                        // 100 reports 100/200 * 0.4 = 0.2.
                        float progress = ((float)i / (float)save.height) * 0.4f;
                        LoadingUI.SetProgress(progress);
                        loadTimer.reset();
                    }
                }
                world.SetTerrain(tiles);

                // The pios section exists from version 19 and only for an overworld; the save side
                // writes it under the same overworld condition.
                if (save.version >= 19) {
                    if (world is EdgeOverworld) {
                        (world as EdgeOverworld).piosManager.Load(reader);
                    }
                }
                
                //world objects
                LoadingUI.InfoText = "Loading world placeables...";
                int worldObjectCount = reader.ReadInt32();
                for (int i = 0; i < worldObjectCount; i++) {
                    Placeable obj = Placeable.Load(world, reader, EdgeDynamicWorld.placeableFactory, false);
                    world.placeableLayer.AddPlaceable(obj);
                    if (loadTimer.expired()) {
                        // Placeables cover the next 50% of the bar; with 500 objects, index 250
                        // reports 0.4 + 0.5 * 0.5 = 0.65.
                        float progress = 0.4f + ((float)i / (float)worldObjectCount) * 0.5f;
                        LoadingUI.SetProgress(progress);
                        loadTimer.reset();
                    }
                }

                LoadingUI.InfoText = "Loading world plants...";
                // Plant data from versions before 24 is read and discarded to keep the stream
                // aligned: from version 17 on, each record is a string, a byte and three ints;
                // before that, each record is a string and an int, followed by one trailing int.
                if (save.version < 24) {
                    if (save.version >= 17) {
                        int plantFactoryRef = reader.ReadInt32();
                        int worldPlantCount = reader.ReadInt32();
                        for (int i = 0; i < worldPlantCount; i++) {
                            reader.ReadString();
                            reader.ReadByte();
                            reader.ReadInt32();
                            reader.ReadInt32();
                            reader.ReadInt32();
                        }
                    } else {
                        int plantFactoryRef = reader.ReadInt32();

                        int worldPlantCount = reader.ReadInt32();
                        for (int i = 0; i < worldPlantCount; i++) {
                            reader.ReadString();
                            reader.ReadInt32();
                        }
                        reader.ReadInt32();
                    }
                }

                // load world biome map
                LoadingUI.InfoText = "Loading world biome mapping...";
                // The biome map has no version gate, so it is read from every file that reaches
                // this point.
                world.biomeMapping.Load(reader);

                // load magnetosphere
                if (save.version >= 4) {
                    if (world is EdgeOverworld) {
                        EdgeOverworld overworld = (EdgeOverworld)world;
                        overworld.magnetosphere = Magnetosphere.Load(overworld, reader);
                    }
                }

                if (save.version >= 25) {
                    world.predefinedEventManager.Load(world, reader);
                }
				
                // Files from versions 9 to 23 hold two legacy predefined-event lists, a pair of
                // ushorts per entry and then an int per entry; both are read and dropped.
                if (save.version < 24 && save.version >= 9) {
                    int predefinedEventCount = reader.ReadInt32();
                    for (int i = 0; i < predefinedEventCount; i++) {
                        reader.ReadUInt16();
                        reader.ReadUInt16();
                    }
   
                    predefinedEventCount = reader.ReadInt32();
                    for (int i = 0; i < predefinedEventCount; i++) {
                        reader.ReadInt32();
                    }
                }

				// custom data
				if (save.version >= 5) {
                    world.customData = new CustomData();
                    world.customData.Load(reader);
				}
				
				// extend save information
				if (world is EdgeOverworld) {
					EdgeOverworld overworld = (EdgeOverworld)world;

					// Stored only for overworlds with no version gate. After reading, the
					// countdown is clamped to the range 0 to 480.
					overworld.daytime = reader.ReadBoolean();
					overworld.dayNightCountdown = reader.ReadSingle();

					// there was a bug where day/night cycle was DOUBLE
					// this is a general fix!
					overworld.dayNightCountdown = Mathf.Clamp( overworld.dayNightCountdown, 0.0f, 480.0f );
				}

                LoadingUI.InfoText = "Loading rifts and raids...";
                // load rifts
				if (save.version >= 11) {
                    world.riftManager.Load(reader);
				}
                // load raids
				if (save.version >= 12) {
                    world.raidManager.Load(reader);
				}

                // load world event
				if (save.version >= 13) {
					if (world is EdgeOverworld) {
						(world as EdgeOverworld).worldEventManager.Load(reader);
					}
				}

                LoadingUI.InfoText = "Loading world vehicles...";
                // vehicles
				if (save.version >= 14) {
                    world.vehicleManager.Load(reader);
				}

                LoadingUI.InfoText = "Loading world structures...";
                // dungeons
                if (world is EdgeOverworld) {
                    if (save.version >= 15) {
                       (world as EdgeOverworld).dungeonManager.Load(reader);
                    }

                    if (save.version >= 20) {
                        (world as EdgeOverworld).npcManager.Load(reader);
                    }

                    if (save.version >= 21) {
                        EdgeOverworld oWorld = ((world as EdgeOverworld));
                        // Schematics are stored as a ushort count of GUID strings; a GUID the
                        // database cannot resolve is skipped, so the list can come back shorter
                        // than the stored count.
                        ushort schematicCount = reader.ReadUInt16();
                        for (int i = 0; i < schematicCount; ++i) {
                            SchematicData schematicData = EGame.i.getDatabase().getTangible<SchematicData>(reader.ReadString());
                            if (schematicData != null) {
                                oWorld.globalSchematics.Add(schematicData);
                            }
                        }
                    }
                }

				// load world-saved entities
                LoadingUI.InfoText = "Loading world entities...";

				if (save.version >= 22) {
					// Each entity record is an int type id, two floats for position and then the
					// entity's own data. An id that fails to spawn as an EoSEntity is logged and
					// skipped.
					ushort worldSavedEntityCount = reader.ReadUInt16();
					for (int i = 0; i < worldSavedEntityCount; i++) {
						int entityTypeID = reader.ReadInt32();
						Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
		
						EoSEntity instance = world.spawnEntity(entityTypeID) as EoSEntity;
						if (instance == null) {
							Debug.LogError("Unable to load EoSEntity! (Defaulting to deletion of save entry)");
							continue;
						}

                        instance.pos = pos;
						instance.Load(save.version, WorldSave.currentWorldVersion, reader);
					}
				}

				if (save.version >= 23) {
					if (world is EdgeOverworld) {
						EdgeOverworld overworld = world as EdgeOverworld;

						// Stargate links are a uint count of uint-key and string pairs added to
						// the overworld's stargateWorlds collection.
						uint count = reader.ReadUInt32();
						for (int i = 0; i < count; i++) {
							overworld.stargateWorlds.Add( reader.ReadUInt32(), reader.ReadString() );
						}
					}
				}

				LoadingUI.InfoText = "Done loading Edge of Space!";
            }

            // Closing the reader also closes the file stream opened by LoadFromFile.
            reader.Close();

            return true;
        } catch (Exception ex) {
			// save was assigned at the start of the try block, so it is non-null here; the flag
			// makes SaveToFile refuse to overwrite the file with a partly loaded world.
			save.loadError = true;
			Debug.LogError(ex);

            reader.Close();
            return false;
        }
    }

    // default alternateWorld is false
    public static bool SaveToFile(WorldSave save, EdgeDynamicWorld world, string filename = null, bool alternateWorld = false) {
        // A world whose load threw is never written back, so the existing file keeps its data.
        if (save.loadError) {
            Debug.Log("Detected load was not successful, wont save a broken world.");
            return false;
        }

        // The nosave setting turns every save into a no-op that returns false.
        if (EGame.i != null && EGame.i.getSettings() != null && EGame.i.getSettings().nosave) {
            return false;
        }

        // An explicit filename is used as given and skips folder creation; the alternateWorld flag
        // only matters when no filename is passed.
        if (filename != null) {
            return SaveToStream(new BinaryWriter(File.OpenWrite(filename)), save, world);
        } else {
            if (!Directory.Exists(gc.system.appDataPath + "worlds/")) {
                Directory.CreateDirectory(gc.system.appDataPath + "worlds/");
            }
			// The per-game subfolder is created on every default save, even when the file goes to
			// the top-level worlds folder.
			if ( !Directory.Exists( gc.system.appDataPath + "worlds/" + EGame.i.GameSaveName ) ) {
				Directory.CreateDirectory( gc.system.appDataPath + "worlds/" + EGame.i.GameSaveName );
			}

			string fileName = gc.system.appDataPath + "worlds/" + save.name + ".dat";

            if (alternateWorld) {
                fileName = gc.system.appDataPath + "worlds/" + EGame.i.GameSaveName + "/" + save.name + ".dat";
            }
            Debug.Log("Saving world `" + save.name + "` to file: " + fileName);
            return SaveToStream(new BinaryWriter(File.OpenWrite(fileName)), save, world);
        }
    }

    /// <summary>
    /// Writes the version-27 layout section by section, matching the read order in LoadFromStream.
    /// Sections that the loader reads only for overworlds are written under the same overworld
    /// checks. Returns false after logging on any exception. The writer is closed in both cases.
    /// </summary>
    public static bool SaveToStream(BinaryWriter writer, WorldSave save, EdgeDynamicWorld world) {
        try {
            //save version of the game for compatibility
            writer.Write(currentWorldVersion);
            //save header
            writer.Write(save.name);
            writer.Write(save.width);
            writer.Write(save.height);
            // The seed is always written, which is why the loader expects it for version 3 and
            // later.
            writer.Write(save.seed);
            //save terrain
            Tile[,] tiles = world.getTerrain();

            //saving terrain here in extreme uncompressed format (in terms of literal structure)
            for (int i = 0; i < save.height; i++) {
                for (int j = 0; j < save.width; j++) {
                    Tile t = tiles[i, j];
					//dont save procedural tiles
					if (TileRules.IsUnsaved(t.background)) {
						// Tile types that TileRules marks as unsaved are stored as 0, so they are
						// not restored from the file on load.
						writer.Write((byte)0);
					} else {
						writer.Write((byte)t.background);
					}
					if (TileRules.IsUnsaved(t.foreground)) {
						writer.Write((byte)0);
					} else {
						writer.Write((byte)t.foreground);
					}

                    writer.Write((byte)t.state);
                    writer.Write(t.disabled);
                    // Only the MascotIconAdjacent bit of the tile info is kept; every other bit is
                    // written as cleared.
                    TileInfo info = TileInfo.None;
                    if ((world.tileInfo[i, j] & TileInfo.MascotIconAdjacent) == TileInfo.MascotIconAdjacent) {
                        info |= TileInfo.MascotIconAdjacent;
                    }
                    writer.Write((byte)info);
                }
            }
            if (world is EdgeOverworld) {
                (world as EdgeOverworld).piosManager.Save(writer);
            }
            //now save all objects
            writer.Write(world.placeableLayer.Count);
            // The count written just above must equal the number of placeables enumerated here,
            // because the loader reads exactly that many records.
            var objs = world.placeableLayer.GetPlaceableValues();
            foreach (Placeable obj in objs) {
                obj.Save(world, writer);
            }

            //save biome mapping
            world.biomeMapping.Flush(writer);

            //save magnetosphere
            if (world is EdgeOverworld) {
                EdgeOverworld overworld = (EdgeOverworld)world;
                if (overworld.magnetosphere != null) {
                    overworld.magnetosphere.Flush(overworld, writer);
                } else {
                    // With no magnetosphere, a single int 0 is written in its place so the
                    // overworld stream stays aligned for Magnetosphere.Load.
                    writer.Write(0);
                }
            }
            // The event manager and custom data are written unconditionally, matching the loader's
            // version 25 and version 5 gates.
            world.predefinedEventManager.Writer(writer);
            world.customData.Flush(writer);
            

            //save world extended props
            if (world is EdgeOverworld) {
                EdgeOverworld overworld = (EdgeOverworld)world;
                writer.Write(overworld.daytime);
                writer.Write(overworld.dayNightCountdown);
            }

            world.riftManager.Save(writer);
            world.raidManager.Save(writer);
			if (world is EdgeOverworld) {
				(world as EdgeOverworld).worldEventManager.Save(writer);
			}

            //save vehicles
            world.vehicleManager.Flush(writer);

            if (world is EdgeOverworld) {
                EdgeOverworld overworld = (world as EdgeOverworld);
                overworld.dungeonManager.Flush(writer);
                overworld.npcManager.Flush(writer);

                // The count is cast to ushort, the width the loader reads back.
                writer.Write((ushort)overworld.globalSchematics.Count);
                for (int i = 0; i < overworld.globalSchematics.Count; ++i) {
                    if (overworld.globalSchematics[i] == null) { continue; }
                    writer.Write(overworld.globalSchematics[i].guid);
                }
            }

			// save world-saved entities
            List<EoSEntity> worldSavedEntities = new List<EoSEntity>();
			// Only non-null EoSEntity instances with SaveToWorld set are collected, so the count
			// written below matches the records that follow it.
			for (int i = 0; i < world.entities.Count; i++) {
				if (world.entities[i] == null) {
					continue;
                }
                EoSEntity instance = world.entities[i] as EoSEntity;

                if (instance == null)
                {
                    continue;
                }

                if (!instance.SaveToWorld)
                {
					continue;
				}

                worldSavedEntities.Add(instance);
            }
            // Written as ushort, the width LoadFromStream reads for the entity count.
            writer.Write((ushort)worldSavedEntities.Count);

            for (int i = 0; i < worldSavedEntities.Count; i++)
            {
                writer.Write(worldSavedEntities[i].entityTypeID);
                writer.Write(worldSavedEntities[i].pos.x);
                writer.Write(worldSavedEntities[i].pos.y);

                worldSavedEntities[i].Flush(writer);
            }

			if (world is EdgeOverworld) {
				EdgeOverworld overworld = world as EdgeOverworld;
				// Written last and only for overworlds, matching the final section LoadFromStream
				// reads from version 23.
				writer.Write( (uint)overworld.stargateWorlds.Count );
				foreach (KeyValuePair<uint, string> pair in overworld.stargateWorlds) {
					writer.Write( pair.Key );
					writer.Write( pair.Value );
				}
			}
			
			Debug.Log("Saved world `" + save.name + "`");

            writer.Close();

            return true;
        } catch (Exception ex) {
            Debug.LogError(ex);

            // Closing the writer in the catch block as well frees the file handle opened by
            // SaveToFile after a failed save.
            writer.Close();

            return false;
        }
    }
}
