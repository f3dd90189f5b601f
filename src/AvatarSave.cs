/*
 * Holds one character's persistent state and moves it to and from a versioned binary file under
 * the app data "saves" folder. That file can sit in the local folder, a per-steamID "network"
 * subfolder or a "download" subfolder. LoadAvatars and LoadNetworkAvatars scan a folder, delete
 * any file whose leading ushort version is below CURRENT_VERSION, then parse the rest through
 * LoadFromFile and LoadFromStream. LoadFromStream reads sections in a fixed order and adapts or
 * skips those that older versions lacked. SaveToStream always writes every section in that same
 * order under CURRENT_VERSION, so the two must be changed together. Paths formed by joining a
 * folder and a save name are checked with IsInFolder before the file is touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AvatarSave {
    public const int maxKitSlots = 4;

    /// <summary>
    /// Written at the head of each save. Files with a lower value are deleted by LoadAvatars and
    /// LoadNetworkAvatars, and LoadFromStream chooses its migration branches from the stored value.
    /// </summary>
    private const ushort CURRENT_VERSION = 20;

    /// <summary>
    /// Set to the file's stored value by LoadFromStream; SaveToStream ignores it and writes
    /// CURRENT_VERSION.
    /// </summary>
    public ushort version = CURRENT_VERSION;

    public string name;
    public string head;
    public string hair;
    public string hairColor;
    public string accessory;
    public bool isMale;

    public bool showHelmet;
    public Point cryoPod = new Point();
    public SchematicList schematicList = new SchematicList();
    public Inventory inventory = new Inventory(128);
    public Toolbar toolbar;
    public Gear gear = new Gear();
    public AmmoCache ammoCache = new AmmoCache();
    public UpgradeSet upgradeSet = new UpgradeSet();
    public StatusEffectManager statusEffects = new StatusEffectManager();
    public Research research = new Research();
    public EnhanceUnlocks unlocks = new EnhanceUnlocks();
    public Quests quests = new Quests();
    public Codex codex = new Codex();
    public RewardContainer rewardContainer = new RewardContainer();
    public CustomData customData = new CustomData();
    public Billboard billboard = new Billboard();

    /// <summary>
    /// Field initializers run before this body, so the toolbar is built over the same Inventory
    /// instance held in the inventory field; LoadFromStream therefore fills that inventory in place
    /// rather than replacing it.
    /// </summary>
    public AvatarSave() {
        toolbar = new Toolbar(inventory);
    }

    /// <summary>
    /// Assigned outside this class; IsNetworkAvatar and the multiplayer paths of the UI API look
    /// avatars up in it.
    /// </summary>
    public static AvatarSave[] NetworkAvatars;

    /// <summary>
    /// Linear search by exact, case-sensitive name; returns false when no entry matches.
    /// </summary>
    public static bool IsNetworkAvatar(string name) {
        foreach (var avatar in NetworkAvatars) {
            if (avatar.name == name) {
                return true;
            }
        }

        return false;
    }

    public static bool IsAvatarSave(string name) {
        var dir = gc.system.appDataPath + "/saves/";
        var path = dir + name + ".save";
        return IsInFolder(dir, path) && File.Exists(path);
    }

    /// <summary>
    /// Resolves both to absolute paths and requires path to start with dir plus exactly one
    /// trailing separator. Example: dir ".../saves/" with name "../x" gives ".../saves/../x.save",
    /// which resolves outside the folder and fails. The added separator also stops a sibling such
    /// as ".../saves2/a.save" from matching ".../saves".
    /// </summary>
    private static bool IsInFolder(string dir, string path) {
        var root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Removes the avatar's file from this steamID's network folder; returns false without touching
    /// anything when the path falls outside that folder or no such file exists.
    /// </summary>
    public static bool DeleteAvatar(ulong steamID, AvatarSave save) {
        var dir = gc.system.appDataPath + "/saves/network/" + steamID + "/";
        var path = dir + save.name + ".save";
        if (!IsInFolder(dir, path) || !File.Exists(path)) return false;
        File.Delete(path);

        return true;
    }

    public static bool DeleteAvatar(AvatarSave save) {
        var dir = gc.system.appDataPath + "/saves/";
        var path = dir + save.name + ".save";
        if (!IsInFolder(dir, path) || !File.Exists(path)) return false;
        File.Delete(path);

        return true;
    }
    
    /// <summary>
    /// Same as DeleteAvatar but against the "download" subfolder.
    /// </summary>
    public static bool NetDeleteAvatar(AvatarSave save) {
        var dir = gc.system.appDataPath + "/saves/download/";
        var path = dir + save.name + ".save";
        if (!IsInFolder(dir, path) || !File.Exists(path)) return false;
        File.Delete(path);

        return true;
    }

    /// <summary>
    /// Returns the readable saves in this steamID's folder, creating the folder first if needed; on
    /// any exception it logs and returns null instead of a partial array.
    /// </summary>
    public static AvatarSave[] LoadNetworkAvatars(ulong steamID) {
        try {
            var dir = gc.system.appDataPath + "/saves/network/" + steamID + "/";
            if (!Directory.Exists(dir)) {
                Directory.CreateDirectory(dir);
            }

            var files = Directory.GetFiles(dir);
            var list = new List<AvatarSave>();

            var removed = false;

            // First pass reads only the leading version. A file shorter than two bytes is treated
            // as current, so it is kept; it then fails in LoadFromStream and is left out of the
            // result.
            for (var i = 0; i < files.Length; i++) {
                var stream = new BinaryReader(File.OpenRead(files[i]));
                var version = stream.BaseStream.Length < 2 ? CURRENT_VERSION : stream.ReadUInt16();
                stream.Close();

                if (version < CURRENT_VERSION) {
                    File.Delete(files[i]);
                    removed = true;
                }
            }

            // Re-list after deletions so the second pass does not try to open files that no longer
            // exist.
            if (removed) {
                files = Directory.GetFiles(dir);
            }

            // Files that fail to parse are left out; LoadFromStream logs the error.
            for (var i = 0; i < files.Length; i++) {
                AvatarSave save;
                if (LoadFromFile(files[i], out save)) {
                    list.Add(save);
                }
            }

            // The notice is shown once, after loading, however many files were deleted.
            if (removed) {
                PopupDialogUI.QuickConfirm("OldAvatarTitle", "OldAvatarBodyNetwork", "OK", null);
            }

            return list.ToArray();
        } catch (Exception e) {
            Debug.Log(e);
            return null;
        }
    }

    /// <summary>
    /// Same two-pass scan as LoadNetworkAvatars but over the local saves folder and with the local
    /// notice text.
    /// </summary>
    public static AvatarSave[] LoadAvatars() {
        try {
            var dir = gc.system.appDataPath + "/saves/";
            if (!Directory.Exists(dir)) {
                Directory.CreateDirectory(dir);
            }

            var files = Directory.GetFiles(dir);
            var list = new List<AvatarSave>();

            var removed = false;

            for (var i = 0; i < files.Length; i++) {
                var stream = new BinaryReader(File.OpenRead(files[i]));
                var version = stream.BaseStream.Length < 2 ? CURRENT_VERSION : stream.ReadUInt16();
                stream.Close();

                if (version < CURRENT_VERSION) {
                    File.Delete(files[i]);
                    removed = true;
                }
            }

            if (removed) {
                files = Directory.GetFiles(dir);
            }

            for (var i = 0; i < files.Length; i++) {
                AvatarSave save;
                if (LoadFromFile(files[i], out save)) {
                    list.Add(save);
                }
            }

            if (removed) {
                PopupDialogUI.QuickConfirm("OldAvatarTitle", "OldAvatarBody", "OK", null);
            }

            return list.ToArray();
        } catch (Exception e) {
            Debug.Log(e);
            return null;
        }
    }

    /// <summary>
    /// A name ending in ".save" is used as a complete path, as the loaders pass entries from
    /// Directory.GetFiles. Any other name is treated as an avatar name in the local saves folder
    /// and checked with IsInFolder. This path deletes no old versions, so LoadFromStream's
    /// migration branches can still run.
    /// </summary>
    public static bool LoadFromFile(string name, out AvatarSave save) {
        save = null;

        var path = name;
        if (!name.EndsWith(".save")) {
            var dir = gc.system.appDataPath + "/saves/";
            path = dir + name + ".save";
            if (!IsInFolder(dir, path)) return false;
        }

        if (!File.Exists(path)) return false;


        return AvatarSave.LoadFromStream(new BinaryReader(File.OpenRead(path)), out save, true);
    }

    public static bool LoadFromStream(BinaryReader reader, out AvatarSave save, bool autoClose = true) {
        save = null;
        try {
            save = new AvatarSave();

            // CustomData.OLD_VERSION is static and must be set before customData.Load reads the
            // stream; it reflects whichever save was parsed last.
            save.version = reader.ReadUInt16();
            if (save.version <= 15) {
                CustomData.OLD_VERSION = true;
            } else {
                CustomData.OLD_VERSION = false;
            }

            save.name = reader.ReadString();
            save.head = reader.ReadString();
            save.hair = reader.ReadString();
            save.hairColor = reader.ReadString();
            save.accessory = reader.ReadString();
            save.isMale = reader.ReadBoolean();
            save.showHelmet = reader.ReadBoolean();
            save.customData.Load(reader);
            save.schematicList.Load(reader);
            // Version 14 and below have no reward section, so the container keeps its constructed
            // state.
            if (save.version > 14) {
                save.rewardContainer.Load(reader);
            }

            // Before version 19 the inventory was stored with fewer slots: Count minus 64, or
            // minus 96 before version 14. With a Count of 128 that is a 64-slot or 32-slot block,
            // copied into the first slots while the rest stay as constructed.
            if (save.version < 19) {
                var newSlots = 64;
                if (save.version < 14) {
                    newSlots += 32;
                }

                var invSize = save.inventory.Count - newSlots;
                var oldInv = new Sack(invSize);
                oldInv.Load(reader);
                for (var i = 0; i < oldInv.Count; i++) {
                    save.inventory[i] = oldInv[i];
                }
            } else {
                save.inventory.Load(reader);
            }

            save.toolbar.Load(reader);

            // Gear likewise had fewer slots in older files: two fewer before version 13, one fewer
            // from 13 through 17. The stored items fill the leading gear slots.
            if (save.version < 13 || save.version < 18) {
                if (save.version < 13) {
                    var oldGear = new Sack(save.gear.Count - 2);
                    oldGear.Load(reader);
                    for (var i = 0; i < oldGear.Count; i++) {
                        save.gear[i] = oldGear[i];
                    }
                } else {
                    var oldGear = new Sack(save.gear.Count - 1);
                    oldGear.Load(reader);
                    for (var i = 0; i < oldGear.Count; i++) {
                        save.gear[i] = oldGear[i];
                    }
                }
            } else {
                save.gear.Load(reader);
            }

            // Files before version 2 stored no ammo, so they get 100 Bullet and 100 Phase. Later
            // files hold six ushort counts, one per AmmoType value 0 to 5, matching the loop in
            // SaveToStream.
            if (save.version < 2) {
                save.ammoCache.AddAmmo(AmmoType.Bullet, 100);
                save.ammoCache.AddAmmo(AmmoType.Phase, 100);
            } else {
                for (var i = 0; i < 6; i++) {
                    save.ammoCache.AddAmmo((AmmoType)(byte)i, reader.ReadUInt16());
                }
            }

            if (save.version >= 3) {
                save.upgradeSet.Load(reader, save.schematicList);
            }

            // The cryo pod position is read unconditionally, after the version-gated upgrade set,
            // as two ushorts, x then y.
            save.cryoPod = new Point(reader.ReadUInt16(), reader.ReadUInt16());
            if (save.version >= 4) {
                // Replaces the StatusEffectManager instance rather than filling the existing one.
                save.statusEffects = StatusEffectManager.Load(reader);
            }

            if (save.version >= 8) {
                save.research.Load(reader, save.schematicList);
            }

            if (save.version >= 9) {
                save.unlocks.Load(reader);
            }

            if (save.version >= 10) {
                save.quests.Load(reader, save.schematicList);
            }

            if (save.version >= 11) {
                save.codex.Load(reader);
            }

            // Each remaining section is present only from the version shown, so in an older file
            // that field keeps its constructed value.
            if (save.version >= 17) {
                save.billboard.Load(reader);
            }

            // Pass autoClose false to keep reading the same stream after the avatar data; on an
            // exception the reader is closed regardless and false is returned.
            if (autoClose) {
                reader.Close();
            }

            return true;
        } catch (Exception e) {
            reader.Close();
            Debug.LogError(e);
            return false;
        }
    }

    /// <summary>
    /// Returns false without writing when the nosave setting is on or the name resolves outside the
    /// steamID folder; otherwise returns SaveToStream's result.
    /// </summary>
    public static bool SaveNetworkAvatar(ulong steamID, AvatarSave save) {
        if (EGame.i.getSettings().nosave) {
            return false;
        }

        string dir = gc.system.appDataPath + "/saves/network/" + steamID + "/";
        if (!Directory.Exists(dir)) {
            Directory.CreateDirectory(dir);
        }

        Debug.Log("Saving Network Avatar: " + save.name);

        string      path   = dir + save.name + ".save";
        if (!IsInFolder(dir, path)) {
            return false;
        }
        FileStream  stream = File.OpenWrite(path);
        BinaryWriter writer = new BinaryWriter(stream);
        return SaveToStream(writer, save, true);
    }

    /// <summary>
    /// Clients never write local saves; only a non-client game writes into the local saves folder.
    /// </summary>
    public static bool SaveToFile(AvatarSave save) {
        if (ENet.i.IsClient) {
            return false;
        }

        if (EGame.i.getSettings().nosave) {
            return false;
        }

        if (!Directory.Exists(gc.system.appDataPath + "/saves/")) {
            Directory.CreateDirectory(gc.system.appDataPath + "/saves/");
        }

        Debug.Log("Saving Avatar: " + save.name);

        string      location = gc.system.appDataPath + "/saves/" + save.name + ".save";
        if (!IsInFolder(gc.system.appDataPath + "/saves/", location)) {
            return false;
        }
        FileStream  stream   = File.OpenWrite(location);
        BinaryWriter writer   = new BinaryWriter(stream);
        return AvatarSave.SaveToStream(writer, save, true);
    }

    /// <summary>
    /// Always tags the data with CURRENT_VERSION and writes every section, so the order here must
    /// match the latest-version path through LoadFromStream exactly.
    /// </summary>
    public static bool SaveToStream(BinaryWriter writer, AvatarSave save, bool autoClose = true) {
        try {
            writer.Write((ushort) CURRENT_VERSION);
            writer.Write(save.name);
            writer.Write(save.head);
            writer.Write(save.hair);
            writer.Write(save.hairColor);
            writer.Write(save.accessory);
            writer.Write(save.isMale);
            writer.Write(save.showHelmet);
            save.customData.Flush(writer);
            save.schematicList.Flush(writer);
            save.rewardContainer.Flush(writer);
            save.inventory.Flush(writer);
            save.toolbar.Flush(writer);
            save.gear.Flush(writer);
            // Ammo counts are cast to ushort, so each is stored modulo 65536; the six slots mirror
            // the read loop.
            for (var i = 0; i < 6; i++) {
                writer.Write((ushort) save.ammoCache.GetAmmoCurrent((AmmoType)(byte) i));
            }

            save.upgradeSet.Flush(writer);
            // Cryo pod coordinates are likewise stored as ushort, limiting them to 0 through
            // 65535.
            writer.Write((ushort) save.cryoPod.x);
            writer.Write((ushort) save.cryoPod.y);
            save.statusEffects.Flush(writer);
            save.research.Flush(writer);
            save.unlocks.Flush(writer);
            save.quests.Flush(writer);
            save.codex.Flush(writer);
            save.billboard.Flush(writer);

            if (autoClose) {
                writer.Close();
            }

            return true;
        } catch (Exception e) {
            writer.Close();
            Debug.LogError(e + Environment.StackTrace);
            return false;
        }
    }
}
