using System;
using System.Collections.Generic;
using UnityEngine;
using Factories;

/// <summary>
/// Contains all things related to a player that need to be serialized via save/joined lobby/exit lobby.
/// </summary>
public class PlayerContainer
{
	public AmmoCache ammoCache;
	public ActionSet actionSet;
	public Toolbar toolbar;
	public Gear gear;
	public Inventory inventory;
	public CraftHopper craftHopper;
	public SchematicList schematicList;
	public Chest openChest;
	public Sack openChestSack;
	public RewardContainer rewards;
	public Billboard billboard;
	public Conversation currentConversation;

	private Tool activeTool;
	private PlayerEntity player;
	private Holopet holopet;
	private List<Item> statModfiyingItems = new List<Item>();

	private PlayerAttributes outfitAttributes = new PlayerAttributes();

	private Item heldItem = Item.ItemEmpty;

	public PlayerContainer(PlayerEntity player)
	{
		this.player = player;
	}

	public void LoadAvatar(AvatarSave save)
	{
		if (save == null) return;

		// Handlers are detached from the current sacks before the saved sacks replace them, so old
		// sacks stop calling into this container.
		if (EGame.i.getLocalPlayer() == player)
		{
			// remove everything BEFORE we assign it 
			if (inventory != null)
				inventory.changeEvent -= OnInventoryChange;
			if (gear != null)
				gear.changeEvent -= OnGearChange;
			if (toolbar != null)
				toolbar.changeEvent -= OnToolbarChange;
			if (craftHopper != null)
				craftHopper.changeEvent -= OnCraftHopperChange;
		}

		// new settings when another player joins us
		inventory = save.inventory;
		gear = save.gear;
		ammoCache = save.ammoCache;
		toolbar = save.toolbar;
		// The craft hopper and action set are always fresh. They are never taken from the save.
		craftHopper = new CraftHopper();
		schematicList = save.schematicList;
		actionSet = new ActionSet();
		rewards = save.rewardContainer;
		billboard = save.billboard;

		// Assumes the save carries a reward container, inventory, gear, toolbar and schematic
		// list. Each one is dereferenced here without a check.
		rewards.Setup(player);

		schematicList.onLearned += onLearned;

		inventory.changeEvent += OnInventoryChange;
		gear.changeEvent += OnGearChange;
		toolbar.changeEvent += OnToolbarChange;
		craftHopper.changeEvent += OnCraftHopperChange;

		// Slots 4 to 8 hold body parts and the holopet, which feed no outfit counts. Armor and
		// pack (0 to 3) and kits (9 and up) do.
		toolbar.OnEnter();

		// The list is rebuilt on every load. Without the clear, a second load would list each
		// piece twice and double its outfit count.
		statModfiyingItems.Clear();

		for(int i=0; i<gear.Count; ++i)
		{
			if (i >= 4 && i <= 8) continue;

			statModfiyingItems.Add(gear[i]);
		}

		// we keep this inside the modifying list for multiplayer (held items need to send stats to other players)
		statModfiyingItems.Add(heldItem);
	}

	/// <summary>
	/// Adds a reward to the RewardContainer.
	/// Also, relays this to the server/client if this is MP.
	/// </summary>
	/// <param name="item"></param>
	public void AddReward(Item item)
	{
		// Both server and client relay the reward, then apply it locally.
		if (gc.net.IsServer || gc.net.IsClient)
		{
			player.playerLink.AddRewardItem(item);
		}

		rewards.AddItem(item);
	}

	public void AddRewards(List<Item> items)
	{
		if (gc.net.IsServer || gc.net.IsClient)
		{
			player.playerLink.AddRewardItems(items);
		}

		rewards.AddItems(items);
	}

	public void ClaimReward(int index)
	{
		// Only a client relays a claim. The server or an offline game applies it directly.
		if(gc.net.IsClient)
		{
			player.playerLink.ClaimRewardItem(index);
		}

		rewards.ClaimItem(index);
	}

	public void ClaimAllRewards()
	{
		rewards.ClaimAllItems();
	}

	/// <summary>
	/// Counts the stat modifying items that belong to the given outfit.
	/// </summary>
	/// <param name="outfitGUID"></param>
	/// <returns></returns>
	public int GetOutfitCount(string outfitGUID)
	{
		int count = 0;

		for (int i = 0; i < statModfiyingItems.Count; i++)
		{
			Item item = statModfiyingItems[i];

			if (item.isEmpty()) continue;
			if (item.getTangibleData() == null) continue;

			if(item.getTangibleData().outfit == outfitGUID)
			{
				++count;
			}
		}

		return count;
	}

	public bool HasMetaStat(string metaStatGUID)
	{
		for (int i = 0; i < statModfiyingItems.Count; i++)
		{
			Item item = statModfiyingItems[i];

			if (item.isEmpty()) continue;
			if (item.getTangibleData() == null) continue;

			for(int j = 0; j < item.getTangibleData().metaStats.Length; j++)
			{
				if(item.getTangibleData().metaStats[j] == metaStatGUID)
				{
					return true;
				}
			}
		}

		return false;
	}

	public void OnChangeWorld(World currentWorld, World newWorld)
	{
		HolopetData oldPet = null;

		if (holopet != null)
		{
			oldPet = (HolopetData)holopet.data;
			holopet.currentWorld.removeEntity(holopet);
		}

		// The pet is removed from the old world and recreated at the player's position in the new
		// one. With a null newWorld it is only removed.
		if (oldPet != null)
		{
			if (newWorld != null)
			{
				holopet = EGame.i.getHolopetFactory().Create(oldPet, player, newWorld, player.pos.x, player.pos.y);
			}
		}
	}

	void onLearned(string guid)
	{
		if (gc.net.IsServer) // tell our clients (if any) we learned a schematic
		{
			player.playerLink.AddSchematic(guid);
		}

		// XP, lore and the UI event are handled only by the server or offline, so a client does
		// not award them a second time.
		if (gc.net.IsServer || !gc.net.IsConnected)
		{
			SchematicData schematicData = EGame.i.getDatabase().getTangible<SchematicData>(guid);

			if (schematicData != null)
			{
				int xpGain = schematicData.scienceXPLearn;

				var p_overworld = player.currentWorld as EdgeOverworld;

				// Schematics the overworld already lists as global grant no science XP there.
				if (!(player.currentWorld is EdgeOverworld) || !p_overworld.globalSchematics.Contains(schematicData))
					player.Stats.AddScienceXP(xpGain);

				string loreGUID = string.Empty;

				schematicData.customData.getString("loreEntry", out loreGUID);

				if (loreGUID != string.Empty)
				{
					LoreData lore = EGame.i.getDatabase().getTangible<LoreData>(loreGUID);

					player.Stats.codex.UnlockLore(lore);
				}
			}

			if (!gc.net.IsConnected)
				UIManager.v.TriggerEvent("OnSchematicLearnedUI");
		}

		if (guid == "Crafting")
		{
			player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("lore_building_structures"));

			player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("lore_building_structures"), 1);
			player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("lore_building_structures"), 2);
		}
		else if (guid == "Block_Sandstone")
		{
			player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("lore_building_stairs"));

			player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("lore_building_stairs"), 1);
			player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("lore_building_stairs"), 2);
		}
		else if (guid == "Mixer_EnsNetherMixer")
		{
			player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("lore_building_consumable"));

		}
	}

	public void SetActiveChest(Chest chest)
	{
		// Only one sack is listened to at a time. The previous handler is detached before
		// switching.
		if(openChestSack != null)
		{
			openChestSack.changeEvent -= OnChestChange;
		}

		openChest = chest;
		openChestSack = chest.sack;

		if (openChestSack != null)
		{
			openChestSack.changeEvent += OnChestChange;
		}
	}

	public void SetActiveVehicleChest(Vehicle vehicle)
	{
		if (openChestSack != null)
		{
			openChestSack.changeEvent -= OnChestChange;
		}

		openChestSack = vehicle.vehicleSack;

		if (openChestSack != null)
		{
			openChestSack.changeEvent += OnChestChange;
		}
	}

	public void ClearActiveChest()
	{
		if (openChest != null)
		{
			openChest.SendClose();
		}

		if (openChestSack != null)
		{
			openChestSack.changeEvent -= OnChestChange;
		}

		openChestSack = null;
		openChest = null;
	}

	public CraftHopper getCraftHopper()
	{
		return craftHopper;
	}

	public Inventory getInventory()
	{
		return inventory;
	}

	public Gear getGear()
	{
		return gear;
	}

	public SchematicList getSchematics()
	{
		return schematicList;
	}

	public Item GetHeldItem()
	{
		return heldItem;
	}

	public bool HasAdmin()
	{
		if (heldItem != null && !heldItem.isEmpty() && heldItem.getTangibleData().guid == "Tool_Grabber")
			return true;

		return false;
	}

	public Tool getActiveTool()
	{
		return activeTool;
	}

	public void ReloadTool()
	{
		if(activeTool != null)
		{
			activeTool.OnReload();

			// relay the reload function to server
			if (gc.net.IsClient && EGame.i.getLocalPlayer() == player)
			{
				player.Network.ReloadTool();
			}
		}
	}

	public ActionSet getActionSet()
	{
		return actionSet;
	}

	public Toolbar getToolbar()
	{
		return toolbar;
	}

	internal void ToolbarShiftLeft()
	{
		toolbar.ShiftLeft();
		player.SFX.DoWeaponEffect();
	}

	internal void ToolbarShiftRight()
	{
		toolbar.ShiftRight();
		player.SFX.DoWeaponEffect();
	}

	public void Update()
	{
		if (player == null) return;

		// The tool is updated and aim kept only while the player is not downed.
		if((player.Death == null || player.Death.Downed == false) && activeTool != null)
		{
			player.setAim(player.GetAimingPosition());
			activeTool.OnUpdate();
		}
		else player.clearAim();

		for (int i = 0; i < actionSet.Length; i++)
		{
			actionSet.Update(i);
		}

		if(billboard != null)
		{
			billboard.UpdateListing(player);
		}

		// Conversations are UI state, so this check is skipped on the server. Moving more than 25
		// units away closes the conversation.
		if(!gc.net.IsServer && currentConversation != null)
		{
			if(Vector2.Distance(currentConversation.GetPosition(), player.pos) > 25f)
			{
				UIManager.v.TriggerEvent("OnConversationRemove");
				currentConversation = null;
			}
		}
	}

	public void Draw()
	{
		if (activeTool == null) return;

		if (!player.Death.Downed)
		{
			activeTool.OnDraw();
			player.getToolRenderer().visible = true;
		}
		else player.getToolRenderer().visible = false;
	}

    void OnInventoryChange(Sack inventory, int slot, ItemChangeEvent change, Item beforeCopy, Item after)
	{
		// check the inventory and see if we have no more free slots - if so send event, otherwise remove it
		bool emptyFound = true;

		for(int i = 0; i < inventory.activeCount; i++)
		{
			if(inventory[i].isEmpty())
			{
				emptyFound = false;
				break;
			}
		}

		UIManager.UpdateInventoryFull(emptyFound);

		if (!gc.net.IsClient) // holding item quest receive checked on item pickup
		{
			player.Stats.quests.SendGameEvent(QuestGameEvent.ReceivedItem, after);
		}

		if (player.playerLink != null)
		{
			player.playerLink.sackNet.UpdateSack(SackType.InventoryItem, slot, after);
		}
	}

	void OnToolbarChange(Sack inventory, int slot, ItemChangeEvent change, Item beforeCopy, Item after)
	{
		player.Stats.quests.SendGameEvent(QuestGameEvent.ToolbarSet, after);

		// Only a change to the selected slot swaps the held tool. It runs on clients and offline,
		// never on a dedicated server.
		if (slot == toolbar.SelectedSlot)
		{
			if(gc.net.IsClient || !gc.net.IsServer)
			{
				UpdateActiveTool();

				if(gc.net.IsClient) // our active tool is kept track of purely client side
				{
					// we need to send the tool pick so server knows when to do tool animation/effect
					player.Network.SendTool(toolbar.SelectedSlot, heldItem);
				}
			}		
		}

		if (player.playerLink != null)
		{
			player.playerLink.sackNet.UpdateSack(SackType.ToolbarItem, slot, after);
		}
	}

	void OnChestChange(Sack inventory, int slot, ItemChangeEvent change, Item beforeCopy, Item after)
	{
		// since we need to sync this across all clients - update the server which updates all other clients
		if (player.playerLink != null)
		{
			player.playerLink.sackNet.UpdateSack(SackType.ChestItem, slot, after);
		}
	}

	void OnCraftHopperChange(Sack inventory, int slot, ItemChangeEvent change, Item beforeCopy, Item after)
	{
		// this is only used to track when the craft hopper gets an item added or removed so we can see if it is now empty
		if (!after.isEmpty())
		{
			player.Stats.quests.SendGameEvent(QuestGameEvent.CraftHopperAdded, after);
		}
		else if(!beforeCopy.isEmpty())
		{
			// item was removed, we don't know if it's empty or not, so send removed event
			player.Stats.quests.SendGameEvent(QuestGameEvent.CraftHopperRemoved, beforeCopy);
		}
	}

	public void SetHeldItem(Item newHeldItem)
	{
		// Re-selecting the same item keeps the tool, but the torch light is still turned off if
		// the item is empty or has no charges.
		if (newHeldItem.Equals(heldItem))
		{
			if(newHeldItem.isEmpty() || newHeldItem.Charges == 0)
				player.SetTorchLight(0, 0);
			return;
		}

		player.SFX.DoWeaponEffect();

		// The old tool must be unequipped before the new one is created, so two tools never hold
		// the player at once.
		if(activeTool != null)
		{
			activeTool.OnUnequip();
			activeTool = null;
		}

		if (!newHeldItem.isEmpty())
		{
			// held items are an OR operation (i.e. any quest using Items can get completed)
			if (!gc.net.IsClient) 
			{
				player.Stats.quests.SendGameEvent(QuestGameEvent.HeldItem, newHeldItem);
			}

			ToolData data = EGame.i.getDatabase().getTangible<ToolData>(newHeldItem.TangibleGUID);

			if (data != null)
			{
				player.SetTorchLight(data.emitLight, data.radiusLight);
				Tool newTool = null;

				if(!EGame.i.getToolFactory().Create(data.behaviour, out newTool))
				{
					return;
				}

				activeTool = newTool;
				activeTool.Equip(player, newHeldItem, data);
			}
			else
			{
				player.SetTorchLight(0, 0);
			}
		}
		else // empty
		{
			player.SetTorchLight(0, 0);
		}

		heldItem.Set(newHeldItem);

		UpdateOutfits();
	}

	/// <summary>
	/// Updates the tool that is equipped with the new tool we've selected on our toolbar.
	/// Network - Toolbar editing triggers this - also called by Toolbar
	/// </summary>
	public void UpdateActiveTool()
	{
		// the toolbar and inventory are non copy lists which allows them most flexibility.
		// however...this does create a horrible bug in which the toolbar would contain
		// pointers of the ITEMITEM which means when they mess with the inventory items - it will effect
		// the toolbars items as well, which is....annoying
		// hence-> copy the item and pass it along,
		Item selectedItem = toolbar.GetRealItemSelected().Copy();

		// An item whose upgrade requirements are not met is held as empty, so no tool is created
		// for it.
		if(!selectedItem.isEmpty()
			&& !player.Stats.upgradeSet.CheckRequirements(selectedItem.getTangibleData().upgradeRequirements)) // doesn't work (yet), so empty it
		{
			// how did we get here? WELL we equipped something that we can't use.
			selectedItem.Empty(true);
		}

		this.SetHeldItem(selectedItem);
	}

    void OnGearChange(Sack inventory, int slot, ItemChangeEvent change, Item beforeCopy, Item after)
	{
		UpdateOutfits();

		player.Stats.quests.SendGameEvent(QuestGameEvent.EquipItem, after);

		// CORE - we need to know what kind of item has been changed (to update pets, kits, pack or armor)
		if (slot >= 8) // PETS & KITs
		{
			if (slot == 8)
			{
				SetHolopet(after);
			}
			else
			{
				// The old kit is removed first so its attributes and action are cleared before the
				// new kit adds its own.
				UnequippedKit(beforeCopy, slot - 9);
				EquipedKit(after, slot - 9);
			}
		}
		else // PACK & ARMOR
		{
			bool isNaked = (slot >= 4);

			GearSlot newSlot = GearSlot.Count;

			/* 
			 * player body parts are just tangibility data (lots of crap thats visual, but should actually not really be there)
			 * so when we don't have anything equipped for the slot, just use the naked skin (which is the default)
			*/
			if (isNaked)
			{
				// body parts

				string naked = "Naked" + ((GearSlot)(slot - 4)).ToString().ToLower();

				// The pack/body pair (slots 0 and 4) falls back to "NakedNormal" instead of a
				// per-slot naked name.
				if (slot == 4 || slot == 0)
				{
					naked = "NakedNormal";
				}

				// for the body we want to do this, although the client doesn't know what the body data is
				// so check both the server (if chest is exposed) and client chest (when chest gets unequipped)

				Item neck = gear[(slot - 4)];

				if (after.isEmpty() && neck.isEmpty())
				{
					PlayerEquip(naked);
				}
				else if (!after.isEmpty())
				{
					PlayerEquip(after.TangibleGUID);
				}
				else if (!neck.isEmpty())
				{
					PlayerEquip(neck.TangibleGUID);
				}

				if (slot - 4 == 0 && player.Stats.activePack != null)
				{
					if (!after.isEmpty())
					{
						PackData packData = after.getTangibleData() as PackData;
						player.Stats.activePack.SetVisualPackEffect(packData.packAnimation);
					}
					else
					{
						player.Stats.activePack.ResetVisualPackEffect();
					}
				}

				newSlot = (GearSlot)(slot - 4);
			}
			else
			{
				// armor parts
				string naked = "Naked" + ((GearSlot)slot).ToString().ToLower();
				if(slot == 4 || slot == 0)
				{
					naked = "NakedNormal";
				}

				// gear[slot + 4] is the body part under this armor. When both are filled, no equip
				// happens here and the body part's visual stays.
				Item armor = gear[(slot + 4)]; //getting body

				if(after.isEmpty() && armor.isEmpty())
				{
					// if both the head piece and the body are naked, set the body.
					PlayerEquip(naked);
				}
				else if(after.isEmpty() && !armor.isEmpty())
				{
					// body parts naked
					string armorBody = armor.TangibleGUID;

					PlayerEquip(armorBody);
				}
				else if(armor.isEmpty() && !after.isEmpty())
				{
					// head/pack naked
					string armorHelm = after.TangibleGUID;

					PlayerEquip(armorHelm);
				}

				// The pack slot always rebuilds activePack. When the pack is removed, the naked
				// PackData takes its place, so activePack is normally not left empty.
				if(slot == 0) // we didn't have anything EQUIPPED, but we have an active pack (pack with two slots)
				{
					PackData packData = null;

					if(!after.isEmpty())
					{
						// use the new armor
						packData = after.getTangibleData() as PackData;
					}
					else
					{
						// get the naked suit
						packData = EGame.i.getDatabase().getTangible<PackData>(naked);

						if (player.Stats.activePack != null)
							player.Stats.activePack.OnDeactivate();
					}

					if (player.Stats.activePack != null)
					{
						player.Stats.activePack.OnUnequip();
					}

					if (packData != null && EGame.i.getPackFactory().Create(packData.behaviour, out player.Stats.activePack))
					{
						player.Stats.activePack.init(player, packData);
						player.Stats.activePack.OnEquip();

						// if the pack doesn't get removed, but a default vest replaces - make sure we're using the right base animator
						if(!gear[4].isEmpty())
						{
							PackData gearPack = gear[4].getTangibleData() as PackData;
							player.Stats.activePack.SetVisualPackEffect(gearPack.packAnimation);
						}
					}
				}

				// Unequip runs before equip so the old piece's attributes and gear status effect
				// come off before the new ones go on.
				UnequippedArmor(beforeCopy);
				EquipedArmor(after);

				newSlot = (GearSlot) slot;
			}

			if (slot == 5 || slot == 1)
			{
				if (player.showHelmet)
				{
					player.SFX.DoArmorEffect(newSlot);
				}
			}
		}


		if (player.playerLink != null)
		{
			player.playerLink.sackNet.UpdateSack(SackType.GearItem, slot, after);
		}
	}

	/// <summary>
	/// The previous bonus is copied before clearing, so applyChanges can take the old bonus off and
	/// put the new one on in a single step.
	/// </summary>
	public void UpdateOutfits()
	{
		HashSet<string> outfitHash = new HashSet<string>();

		PlayerAttributes oldOutfitAttributes = new PlayerAttributes();

		oldOutfitAttributes.Add(outfitAttributes);

		outfitAttributes.clear();

		PlayerAttributes newOutfitAttributes = new PlayerAttributes();

		for(int i = 0; i < statModfiyingItems.Count; i++)
		{
			if (statModfiyingItems[i].isEmpty()) continue;
			if (statModfiyingItems[i].getTangibleData() == null) continue;

			if (statModfiyingItems[i].getTangibleData().outfit == string.Empty) continue;

			string outfit = statModfiyingItems[i].getTangibleData().outfit;

			// Several pieces can share one outfit. The set makes each outfit's bonus get computed
			// once, since GetOutfitCount already counts every piece.
			if(!outfitHash.Contains(outfit))
			{
				CalculateOutfitBonus(outfit, newOutfitAttributes);

				outfitHash.Add(outfit);
			}
		}

		outfitAttributes = newOutfitAttributes;

		player.Stats.attributes.applyChanges(oldOutfitAttributes, newOutfitAttributes);
	}

	/// <summary>
	/// Calculates the outfit bonus for the whole armor and applies it:
	/// </summary>
	void CalculateOutfitBonus(string outfitGUID, PlayerAttributes attributes)
	{
		OutfitData outfitData = EGame.i.getDatabase().getTangible<OutfitData>(outfitGUID);

		if (outfitData == null) return;

		int count = GetOutfitCount(outfitGUID);

		// The bonus tiers stack. With three pieces of one outfit, GetAttributes(1), (2) and (3)
		// are all added.
		for (int i = 0; i < count; i++)
		{
			attributes.Add(outfitData.GetAttributes(i + 1));
		}
	}

	public Item GetHolopet()
	{
		return gear[8];
	}

	public Holopet GetPet()
	{
		return holopet;
	}

	public void SetHolopet(Item holopetItem)
	{
		if (holopet != null)
		{
			// The old pet's attributes come off before the pet is killed, so they never stack with
			// the new pet's.
			HolopetData petData = (HolopetData)holopet.data;

			player.Stats.attributes.Subtract(petData.attributes);

			actionSet.SetAction(actionSet.Length, null);

			holopet.kill();
		}

		if (holopetItem.isEmpty())
		{
			holopet = null;

			// send a message/event that the holopet got removed
			if(gc.net.IsServer)
				player.playerLink.UpdateKit(ActionEvent.ActionChange, actionSet.Length, 0, null);

			if (!gc.net.IsConnected)
				KitUIAPI.onKitUpdated(ActionEvent.ActionChange, actionSet.Length, 0f, null);
		}
		else
		{
			holopet = EGame.i.getHolopetFactory().Create((HolopetData)holopetItem.getTangibleData(), player, player.currentWorld, player.pos.x, player.pos.y);

			HolopetData petData = (HolopetData)holopet.data;

			// Cooldown stays 0 when the pet has no action or its action has no cooldown.
			float cooldown = 0;

			if (petData.actionGUID != string.Empty)
			{
				ActionData actionData = EGame.i.getDatabase().getTangible<ActionData>(petData.actionGUID);

				Action action = null;

				if (EGame.i.getActionFactory().Create(actionData.behaviour, out action))
				{
					action.Setup(actionSet.Length, player, actionData);
					action.Equip();

					actionSet.SetAction(actionSet.Length, action);

					if (actionData.cooldown > 0)
					{
						cooldown = actionData.cooldown;
					}
				}
			}

			player.Stats.attributes.Add(petData.attributes);

			// holopets cooldowns are synced due to how important they are to the player (kit passives HAVE cooldowns)
			if (gc.net.IsServer)
				player.playerLink.UpdateKit(ActionEvent.ActionChange, actionSet.Length, cooldown, holopetItem);

			if (!gc.net.IsConnected)
				KitUIAPI.onKitUpdated(ActionEvent.ActionChange, actionSet.Length, cooldown, holopetItem);
		}

		// Tell the server we switched/equiped a holopet.
		// server then will update our stats/actions/statuseffects
		if (gc.net.IsClient && this.player == EGame.i.getLocalPlayer())
		{
			player.Network.SendHolopet(holopetItem);
		}
	}

	public void SetupArmor()
	{
		// after a load event, we need to reapply attributes etc from each armor piece:
		// HOLOPET 
		if (!gear[8].isEmpty())
		{
			// After a load, holopet, kits and armor are applied again because attributes and
			// actions are not restored directly.
			Item holopet = gear[8];

			SetHolopet(holopet);
		}

		// KITS
		for (int i = 0; i < 4; i++)
		{
			Item kit = gear[9 + i];

			EquipedKit(kit, i);
		}

		// PACK & ARMOR
		for (int i = 0; i < 4; i++)
		{
			Item armor = gear[i];
			Item body = gear[i + 4];

			if (!armor.isEmpty())
			{
				EquipedArmor(armor);
			}

			// weird edge case.
			if(i == 0)
			{
				PackData packData = null;

				if (!armor.isEmpty())
				{
					packData = armor.getTangibleData() as PackData;
				}
				else
				{
					packData = EGame.i.getDatabase().getTangible<PackData>("NakedNormal");
				}

				if (packData != null && EGame.i.getPackFactory().Create(packData.behaviour, out player.Stats.activePack))
				{
					player.Stats.activePack.init(player, packData);
					player.Stats.activePack.OnEquip();
				}
			}

			// As in OnGearChange, a body part's visual wins over the armor over it.
			if (body.isEmpty())
			{
				// naked
				if (!armor.isEmpty())
				{
					string armorHelm = armor.TangibleGUID;

					PlayerEquip(armorHelm);
				}
			}
			else
			{
				// normal exposed
				string armorBody = body.TangibleGUID;

				PlayerEquip(armorBody);
			}
		}

		UpdateOutfits();
	}

	/// <summary>
	/// Equip visual clothing to the player - SERVER ONLY (clients get clothing assigned via strings)
	/// </summary>
	/// <param name="uniqueID"></param>
	public void PlayerEquip(uint uniqueID)
	{
		player.Network.SendEquip(uniqueID);
		player.Equip(uniqueID);
	}

	/// <summary>
	/// Clientside gear equipper (even used for missing pieces)
	/// </summary>
	/// <param name="tangibleGUID"></param>
	public void PlayerEquip(string tangibleGUID)
	{
		TangibleData tangibleData = EGame.i.getDatabase().getTangible<TangibleData>(tangibleGUID);

		// Only clients send the unique ID. The server path uses the uint overload.
		if(tangibleData != null && gc.net.IsClient)
		{
			player.Network.SendEquip(tangibleData.uniqueID);
		}

		player.Equip(tangibleGUID);
	}

	public void EquipedKit(Item kit, int slot)
	{
		// A client reports even an empty kit, so the server also clears the slot.
		if (gc.net.IsClient)
		{
			player.Network.EquipKit(kit, slot);
		}

		if (kit == null || kit.isEmpty())
		{
			// send a message/event that the kit got removed
			if (gc.net.IsServer)
				player.playerLink.UpdateKit(ActionEvent.ActionChange, slot, 0, null);

			if (!gc.net.IsConnected)
				KitUIAPI.onKitUpdated(ActionEvent.ActionChange, slot, 0f, null);

			return;
		}

		KitData kitData = kit.getTangibleData() as KitData;

		if (kitData == null)
		{
			Debug.Log("Gear item is not a kit at " + player.name + " + at slot" + slot);
			return;
		}

		float cooldown = 0;

		if (kitData.actionGUID != string.Empty)
		{
			ActionData actionData = EGame.i.getDatabase().getTangible<ActionData>(kitData.actionGUID);

			Action action = null;

			if (actionData != null)
			{
				if (EGame.i.getActionFactory().Create(actionData.behaviour, out action))
				{
					action.Setup(slot + 1, player, actionData);
					action.Equip();

					actionSet.SetAction(slot, action);
				}
			}

			if (actionData != null && actionData.cooldown > 0)
			{
				cooldown = actionData.cooldown;
			}
		}

		// Attributes are added even when the action could not be created.
		player.Stats.attributes.Add(kitData.attributes);

		// sync cooldowns for kits since they are passive (still annoying)
		if (gc.net.IsServer)
			player.playerLink.UpdateKit(ActionEvent.ActionChange, slot, cooldown, kit);

		if (!gc.net.IsConnected)
			KitUIAPI.onKitUpdated(ActionEvent.ActionChange, slot, cooldown, kit);
	}

	void UnequippedKit(Item kit, int slot)
	{
		if (kit.isEmpty()) return;

		actionSet.SetAction(slot, null);

		KitData kitData = (KitData)kit.getTangibleData();

		player.Stats.attributes.Subtract(kitData.attributes);
	}

	// GEAR
	void EquipedArmor(Item armor)
	{
		if (armor.isEmpty())
			return;

		if (armor.getTangibleData() == null)
			return;

		player.statusEffects.ApplyEffect(null, player, armor);

		ArmorData armorData = (ArmorData)armor.getTangibleData();

		player.Stats.attributes.Add(armorData.attributes);
	}

	void UnequippedArmor(Item armor)
	{
		if (armor.isEmpty()) return;

		ArmorData armorData = (ArmorData)armor.getTangibleData();

		// remove kit buffs etc from the armor

		StatusEffect statusEffect = player.statusEffects.GetGearEffect((int)armorData.gearSlot);
		
		if (statusEffect != null)
		{
			player.statusEffects.RemoveEffect(statusEffect, true);
		}

		player.Stats.attributes.Subtract(armorData.attributes);
	}

	/// <summary>
	/// Used in MP when players join each other, can be used for saves but not atm
	/// </summary>
	/// <param name="slot"></param>
	/// <returns></returns>
	public uint GetVisualGear(GearSlot slot)
	{
		// body part
		BodyPartData naked = (BodyPartData) gear[4 + (int)slot].getTangibleData();

		if (naked != null)
			return naked.uniqueID;

		// gear part
		naked = (BodyPartData)gear[(int)slot].getTangibleData();

		if (naked != null)
			return naked.uniqueID;

		return 0;
	}

	public uint GetVisualTool()
	{
		if (heldItem == null || heldItem.getTangibleData() == null || player.getToolRenderer().visible == false)
			return 0;

		return heldItem.getTangibleData().uniqueID;
	}

	public void DropEverything(Vector2 position, World world)
	{
		for (int i = 0; i < inventory.Count; i++)
		{
			if (inventory[i].isEmpty()) continue;
			if (inventory[i].getTangibleData().deathProof) continue;

			// A copy is dropped before the slot is emptied so the world item does not share the
			// inventory entry. Death-proof items stay.
			WorldItem.CreateWorldItem(position.x, position.y, world, inventory[i].Copy());
			inventory[i].Empty(true);
		}
	}

	public bool IsPackActive()
	{
		return player.Stats.activePack != null && player.Stats.activePack.active;
	}

	public bool CanReceive(Item item)
	{
		if (item.getTangibleData() == null) return false;

		// if the item we are receiving is ammo, refill our ammo containers...
		if (item.getTangibleData() is AmmoData)
		{
			AmmoData ammoData = item.getTangibleData() as AmmoData;
			AmmoType type = ammoData.ammoType;

			return ammoCache.CanConsume(type);
		}
		else // then put it in our inventory
		{
			if (inventory.CanReceive(item)) return true;
		}

		return false;
	}

	public bool HasAmmoForCurrentTool()
	{
		if (heldItem.isEmpty()) return false;

		ComponentBasedTool newTool = activeTool as ComponentBasedTool;

		if (newTool != null)
		{
			// Only component-based tools track loaded ammo. Other tools report none.
			return newTool.getLoadedAmmo() != 0;
		}

		return false;
	}

	public int CurrentToolAmmo()
	{
		if (!heldItem.isEmpty() && activeTool != null)
		{
			return ammoCache.GetAmmoCurrent(activeTool.data.ammoType);
		}

		return 0;
	}

	public void OnExit()
	{
		if (activeTool != null)
			activeTool.OnExit();

		player.Stats.activePack.StopJetPackSounds();

		toolbar.OnExit();
	}


	public void RemoveHolopetFromWorld()
	{
		if (holopet != null)
		{
			holopet.currentWorld.removeEntity(holopet);
		}
	}
	
	public Item GetKit(int slot)
	{
		return gear[9 + slot];
	}
}
