/*
 * Holds a player's unclaimed reward items, lets them be claimed into that player's inventory,
 * mirrors the list to the UI, and saves or loads it in a binary form. Setup must be called with
 * the owning player before any claim, because claiming inserts into that player and reads its ammo
 * cache. On a client, a claim inserts items locally and reports each removal to the server by
 * index; on the server, a claim only drops entries. AddItem, AddItems and successful client claims
 * push a fresh snapshot to the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zlib;
using Lidgren.Network;
using Coherent.UI.Binding;

using UnityEngine;
using System.IO;
using Factories;

/// <summary>
/// For containing unclaimed rewards
/// </summary>
public class RewardContainer
{
	private const ushort VERSION = 0;

	private PlayerEntity player;
	List<Item> rewards = new List<Item>();

	public RewardContainer()
	{

	}

	public void Setup(PlayerEntity player)
	{
		this.player = player;
	}

	/// <summary>
	/// Ammo rewards are always removed from the list, with any amount beyond free ammo space
	/// re-added as a new reward. Other rewards stay listed when the client cannot insert them.
	/// Example: ammo max 100, current 80, reward 30 gives canHoldCount 20, a rejected item of 10
	/// charges, and SendAddAmmo of 20.
	/// </summary>
	public void ClaimAllItems()
	{
		List<Item> removedItems = new List<Item>();
		List<Item> rejectedAmmoRewards = new List<Item>();
		for (int i = 0; i < rewards.Count; ++i)
		{
			if (rewards[i].getTangibleData().type == "ammo")
			{
				if (!gc.net.IsServer && rewards[i].Charges > 0)
				{
					AmmoData ammoData = (AmmoData)rewards[i].getTangibleData();
					int canHoldCount = player.Container.ammoCache.GetAmmoMax(ammoData.ammoType) - player.Container.ammoCache.GetAmmoCurrent(ammoData.ammoType);
					if(rewards[i].Charges > canHoldCount)
					{
						rejectedAmmoRewards.Add(new Item { TangibleGUID = rewards[i].TangibleGUID, Charges = rewards[i].Charges - canHoldCount });
					}
					canHoldCount = Math.Min(rewards[i].Charges, canHoldCount);
					player.insertItem(rewards[i], true);	//ammo container items dont work like this server side so force them
					if (gc.net.IsClient)
					{
						player.playerLink.SendAddAmmo(ammoData.ammoType, canHoldCount);
					}
				}
				removedItems.Add(rewards[i]);
			}
			else
			{
				if (!gc.net.IsServer)
				{
					if (rewards[i].Charges > 0 && !player.insertItem(rewards[i], true))
					{
						continue;	//no room
					}
				}
				removedItems.Add(rewards[i]);
			}
		}

		// Each index is taken from the list after the earlier removals, so it matches a receiver
		// that removes one index at a time in the same order.
		foreach (Item item in removedItems)
		{
			if (gc.net.IsClient)
			{
				player.playerLink.ClaimRewardItem(rewards.IndexOf(item));
			}
			rewards.Remove(item);
		}

		if (removedItems.Count != 0)
		{
			UpdateUI();
		}
		else
		{
			// Shown only when nothing at all could be claimed.
			PopupDialogUI.QuickConfirm("REWARDS_FULL", "You can't carry any more!", "OKAY_BUTTON", null);
		}

		// Leftover ammo goes back in as new rewards after the UI update above.
		player.Container.AddRewards(rejectedAmmoRewards);
	}

	public void ClaimItem(int index)
	{
		if (index >= rewards.Count || index < 0)
		{
			return;
		}
		if(!gc.net.IsServer)
		{
			// The client removes the entry only when insertion succeeds; the server removes it
			// unconditionally.
			if (player.insertItem(rewards[index], true))
			{
				rewards.RemoveAt(index);
				UpdateUI();
			}
		}
		else if (index < rewards.Count)
		{
			rewards.RemoveAt(index);
		}

	}

	public void AddItem(Item item)
	{
		rewards.Add(item);
		UpdateUI();
	}

	public void AddItems(List<Item> items)
	{
		rewards.AddRange(items);
		UpdateUI();
	}

	public void UpdateUI()
	{
		// Layout snapshots are built on the calling thread; only the UI event is dispatched to the
		// main thread, and it is dropped if no UIManager exists yet.
		ElementLayoutInfo[] itemsInfo = new ElementLayoutInfo[rewards.Count];
		for (int i = 0; i < itemsInfo.Length; ++i)
		{
			ElementLayout layout = new ElementLayout();
			layout.AddItemTitle(rewards[i], true, true);
			itemsInfo[i] = layout.GetInfoObject();
		}

		ThreadEvents.Main(() =>
		{
			if(UIManager.v != null)
			{
				UIManager.v.TriggerEvent("claimRewards_Update", itemsInfo);
			}
		});
	}

	/// <summary>
	/// Format is a ushort version, an int32 count, then each item. The version is read and ignored.
	/// Items are indexed from 0, so the list is expected to be empty when this is called.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		reader.ReadUInt16(); // version
		int count = reader.ReadInt32();
		for (int i = 0; i < count; ++i)
		{
			rewards.Add(new Item());
			rewards[i].Load(reader);
		}
	}

	public void Flush(BinaryWriter writer)
	{
		writer.Write(VERSION);
		writer.Write(rewards.Count);
		for (int i = 0; i < rewards.Count; ++i)
		{
			rewards[i].Flush(writer);
		}
	}
}
