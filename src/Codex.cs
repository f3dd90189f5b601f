/*
 * Keeps, for each lore guid, the page numbers one player has unlocked, notifies onChange listeners
 * on each new page and saves the list in a versioned binary form. Setup must supply the player
 * before new lore is first unlocked, because that path plays a sound at player.pos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Codex
{
    private PlayerEntity player;
    /// <summary>
    /// Time of the last successful unlock. The banner and sound appear only when more than 3
    /// seconds have passed since then, so a burst of unlocks one second apart shows only the first
    /// banner.
    /// </summary>
    private double lastUnlockTime;

    private const ushort CURRENT_VERSION = 2;

    public List<LoreSave> lores = new List<LoreSave>();

    public event OnCodexChange onChange;

    #region Setup
    public void Setup(PlayerEntity player)
    {
        this.player = player;
    }
    #endregion

    #region Gameplay

    /// <summary>
    /// Returns false for a page already recorded, or for known lore, a page index past data.pages.
    /// Otherwise it records the page, raises onChange and returns true. Unknown lore gets a new
    /// entry holding just this page.
    /// </summary>
    public bool UnlockLore(LoreData data, byte page = 0)
    {
        foreach (LoreSave lore in this.lores)
        {
            if (lore.guid == data.guid)
            {
                if (lore.pages.Contains(page))
                {
                    return false;
                }
                if (page >= data.pages.Length)
                {
                    Debug.LogError("!Error tryed to unlock lore with page :" + page + " which doesn't exist (" + data.pages.Length + " pages) because your ini file is setup wrong, guid:" + data.guid);
                    return false;
                }
                lore.pages.Add(page);
                if (this.onChange != null)
                {
                    this.onChange.Invoke(data, page);
                }
                if (gc.system.Time - lastUnlockTime > 3.0)
                {
                    BannerTextUIAPI.AddBannerPopup("New Codex page unlocked :");
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("Sound/Unique/new_codex.wav"), false);
                }
                lastUnlockTime = gc.system.Time;
                return true;
            }
        }
        this.lores.Add(new LoreSave
        {
            guid = data.guid,
            pages = new List<byte>(new byte[]
            {
                page
            })
        });
        if (this.onChange != null)
        {
            this.onChange.Invoke(data, page);
        }
        if (gc.system.Time - lastUnlockTime > 3.0)
        {
            BannerTextUIAPI.AddBannerPopup("New Codex page unlocked :");
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("Sound/Unique/new_codex.wav"), player.pos);
        }

        lastUnlockTime = gc.system.Time;

        return true;
    }
    #endregion

    #region Save/Load

    /// <summary>
    /// A version-1 stream stops after the version, leaving lores unchanged. Otherwise entries are
    /// appended to lores rather than replacing it.
    /// </summary>
    public void Load(BinaryReader reader)
    {
        ushort version = reader.ReadUInt16();
        if (version == 1) return;
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            LoreSave lore = new LoreSave();
            lore.guid = reader.ReadString();
            int pageCount = reader.ReadByte();
            lore.pages = new List<byte>(pageCount);
            for (int j = 0; j < pageCount; j++)
            {
                lore.pages.Add(reader.ReadByte());
            }
            lores.Add(lore);
        }
    }

    /// <summary>
    /// Writes the layout Load reads back: ushort version, int entry count, then for each entry the
    /// guid, a one-byte page count and one byte per page.
    /// </summary>
    public void Flush(BinaryWriter writer)
    {
        writer.Write(CURRENT_VERSION);//version
        writer.Write(lores.Count);
        for (int i = 0; i < lores.Count; i++)
        {
            writer.Write(lores[i].guid);
            writer.Write((byte)lores[i].pages.Count);
            for (int j = 0; j < lores[i].pages.Count; j++)
            {
                writer.Write(lores[i].pages[j]);
            }
        }
    }
    #endregion
}
