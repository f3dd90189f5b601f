/*
 * Connects the slot widgets in the inventory UI to game items. Each ItemSlot is registered under a
 * string id and also grouped by its GameSlot, so code can reach one widget by id or every widget
 * of a game slot at once. Construction binds the slot to the local player's container item when a
 * player exists. SetItem subscribes to that item's change event so each change is pushed to the
 * UI. UI events wired in Bind arrive as string ids, and drops and stack splits run the target's
 * validTransfer delegate before any items move. Outgoing UI updates are queued through
 * ThreadEvents.Main.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public enum ITEM_SLOT_STATE : byte {
	NONE = 0,
	HOVER,
	SELECTED
}

public delegate bool ValidTransfer( ItemSlot source, ItemSlot dest );

public class ItemSlot {
	/// <summary>
	/// Primary registry. An id can appear once, and a second registration with the same id is
	/// refused.
	/// </summary>
	static Dictionary<string, ItemSlot> itemSlotMap = new Dictionary<string, ItemSlot>();
	/// <summary>
	/// Indexed by (int)GameSlot. A list is created the first time a slot of that kind is
	/// constructed, so entries stay null for game slots that were never registered.
	/// </summary>
	static List<ItemSlot>[] itemSlotsByGameSlot = new List<ItemSlot>[262];
	public static Item heldItem = new Item();

	string id;
	GameSlot gameSlot;
	SlotType slotType;
	public Sack sack;
	Item item;
	public bool halfAlpha;
	/// <summary>
	/// Optional check run before a drop or split into this slot. Null lets every transfer through
	/// to the drop rules.
	/// </summary>
	public ValidTransfer validTransfer;

	public string ID { get {
		return id;
	} }

	public GameSlot GameSlot { get {
		return gameSlot;
	} }

	public SlotType SlotType { get {
		return slotType;
	} }

	public Item Item { get {
		return item;
	} }

	public void SetSelected(bool selected) {
		ThreadEvents.Main(() => {
			UIManager.v.TriggerEvent("itemSlotSelect", this.id, selected);
		});
	}

	public ItemSlot( string id, GameSlot slot ) {
		this.id = id;
		gameSlot = slot;
		slotType = SlotInfo.GetSlotType(slot);
		// The list is created even when the id turns out to be a duplicate below.
		if(itemSlotsByGameSlot[(int)slot] == null) {
			itemSlotsByGameSlot[(int)slot] = new List<ItemSlot>();
		}
		// A duplicate id is logged and returns before the object is added anywhere, so the new
		// instance cannot be reached through GetSlot or GetSlots.
		if(itemSlotMap.ContainsKey(id)) {
			Debug.LogError("Slot registering already exists: " + id);
			return;
		}
		// Special slots stay out of the per-game-slot lists, so SetSlotsItem and
		// SetSlotsValidateTransfer never reach them.
		if(slot != GameSlot.Special) {
			itemSlotsByGameSlot[(int)slot].Add(this);
		}
		// Without a local player, no item is bound and the item field stays null until SetItem is
		// called.
		if(EGame.i.getLocalPlayer() != null) {
			int index = 0;
			Item item = null;
			switch(slotType) {
				case SlotType.Inventory: {
					index = SlotInfo.GetGameSlotIndex(slot, SlotInfo.inventorySlots);
					item = EGame.i.getLocalPlayer().Container.inventory[index];
					SetItem(item);
					// When the toolbar is merged into the inventory, the first inventory slot is
					// shown as selected.
					if(EGame.i.getSettings().toolbarInInventory && index == 0) {
						SetSelected(true);
					}
					break;
				}
				case SlotType.Gear: {
					index = SlotInfo.GetGameSlotIndex(slot, SlotInfo.gearSlots);
					item = EGame.i.getLocalPlayer().Container.gear[index];
					SetItem(item);
					break;
				}
				case SlotType.Crafting: {
					index = SlotInfo.GetGameSlotIndex(slot, SlotInfo.craftSlots);
					item = EGame.i.getLocalPlayer().Container.craftHopper[index];
					SetItem(item);
					validTransfer = CraftUIAPI.ValidateSlot;
					break;
				}
				case SlotType.Toolbar: {
					index = SlotInfo.GetGameSlotIndex(slot, SlotInfo.toolbarSlots);
					item = EGame.i.getLocalPlayer().Container.toolbar[index];
					SetItem(item);
					// A toolbar entry with zero charges is drawn at half alpha; SetDisplay passes
					// this flag on to the icon.
					halfAlpha = item.Charges == 0;
					break;
				}
				case SlotType.Special: {
					switch(slot) {
						case GameSlot.Trash: {
							SetItem(EGame.i.getLocalPlayer().trashItem);
							break;
						}
					}
					break;
				}
			}
		}
		itemSlotMap.Add(id, this);
	}

	/// <summary>
	/// Returns the new object even when its id was already taken, in which case the object is not
	/// registered.
	/// </summary>
	public static ItemSlot RegisterSlot(string id, GameSlot slot) {
		return new ItemSlot(id, slot);
	}

	public static void UnregisterSlot(string id) {
		ItemSlot itemSlot = null;
		if(itemSlotMap.ContainsKey(id)) {
			itemSlot = itemSlotMap[id];
			if(itemSlot.gameSlot != GameSlot.Special && itemSlotsByGameSlot[(int)itemSlot.gameSlot] != null) {
				itemSlotsByGameSlot[(int)itemSlot.gameSlot].Remove(itemSlot);
			}
			itemSlotMap.Remove(id);
		}
	}

	public static void UnregisterAllSlots() {
		// The values are copied first because UnregisterSlot removes entries from itemSlotMap, and
		// changing a Dictionary while enumerating it throws.
		List<ItemSlot> list = new List<ItemSlot>(itemSlotMap.Values);
		foreach(ItemSlot slot in list) {
			UnregisterSlot(slot.ID);
		}
	}

	public static ItemSlot GetSlot(string id) {
		if(!itemSlotMap.ContainsKey(id)) {
			return null;
		}
		return itemSlotMap[id];
	}

	/// <summary>
	/// Returns null when no slot of this kind has ever been constructed; the callers below check
	/// for that.
	/// </summary>
	public static List<ItemSlot> GetSlots(GameSlot slot) {
		return itemSlotsByGameSlot[(int)slot];
	}

	/// <summary>
	/// Binds the same Item object to every registered widget of the game slot, so all of them
	/// display it and subscribe to its changes.
	/// </summary>
	public static void SetSlotsItem(GameSlot slot, Item item) {
		List<ItemSlot> itemSlots = GetSlots(slot);
		if(itemSlots == null) {
			return;
		}
		for(int i = 0; i < itemSlots.Count; i++) {
			itemSlots[i].SetItem(item);
		}
	}

	public static void SetSlotsValidateTransfer(GameSlot slot, ValidTransfer validTransfer) {
		List<ItemSlot> itemSlots = GetSlots(slot);
		if(itemSlots == null) {
			return;
		}
		for(int i = 0; i < itemSlots.Count; i++) {
			itemSlots[i].validTransfer = validTransfer;
		}
	}

	/// <summary>
	/// Must be called for the UI events to reach the handlers below.
	/// </summary>
	public static void Bind() {
		UIManager.RegisterEvent("itemsOnDrop", OnDrop);
		UIManager.RegisterEvent("itemsOnPickup", OnPickup);
		UIManager.RegisterEvent("itemsOnRegisterItemSlot", OnRegisterSlot);
		UIManager.RegisterEvent("itemsOnUnregisterSlot", OnUnregisterSlot);
		UIManager.RegisterEvent("itemsOnActivateSlot", OnActivateSlot);
		UIManager.RegisterEvent("itemsOnSplitStack", OnSplitStack);
		UIManager.RegisterEvent("itemsOnEquipSlot", OnEquipSlot);
	}

	/// <summary>
	/// Handles an equip request from the UI. A toolbar slot is emptied instead when the toolbar is
	/// kept separate from the inventory. Only inventory, chest and gear slots are passed on to
	/// ItemDropRules.
	/// </summary>
	static void OnEquipSlot(string id) {
		if(EGame.i.getLocalPlayer() == null) {
			return;
		}
		ItemSlot slot = GetSlot(id);
		if(slot == null || slot.Item.isEmpty()) {
			return;
		}
		if(slot.SlotType == SlotType.Toolbar && !EGame.i.getSettings().toolbarInInventory) {
			slot.Item.Empty();
			return;
		}
		if(slot.SlotType != SlotType.Inventory && slot.SlotType != SlotType.Chest && slot.SlotType != SlotType.Gear) {
			return;
		}
		ItemDropRules.OnEquipItem(slot.SlotType, slot.Item);
	}

	/// <summary>
	/// Moves split charges from the source into an empty target. Example: a stack of 10 with split
	/// 3 leaves 7 in the source and puts a copy with 3 charges in the target. A split of 10 or more
	/// is refused, so the source never reaches zero.
	/// </summary>
	static void OnSplitStack(string sourceID, string targetID, int split) {
		if(EGame.i.getLocalPlayer() == null) {
			return;
		}
		ItemSlot srcSlot = GetSlot(sourceID);
		if(srcSlot.Item.isEmpty()) {
			return;
		}
		if(srcSlot.Item.Charges <= split) {
			return;
		}
		if(srcSlot.Item.Charges == 1) {
			return;
		}
		ItemSlot targetSlot = GetSlot(targetID);
		if(!targetSlot.Item.isEmpty()) {
			return;
		}
		// A refused transfer redraws the source icon from its unchanged item.
		if(targetSlot.validTransfer != null && !targetSlot.validTransfer(srcSlot, targetSlot)) {
			srcSlot.RefreshIcon();
			return;
		}
		Item copy = srcSlot.Item.Copy();
		srcSlot.Item.Charges -= split;
		copy.Charges = split;
		targetSlot.Item.Set(copy);
	}

	static void OnUnregisterSlot(string id, string slot) {
		UnregisterSlot(id);
	}

	/// <summary>
	/// Converts the UI's slot name to a GameSlot by enum name. An unknown name makes Enum.Parse
	/// throw, which is logged and ends the registration.
	/// </summary>
	static void OnRegisterSlot(string id, string slot) {
		GameSlot gameSlot = GameSlot.Count;
		try {
			gameSlot = (GameSlot)(int)Enum.Parse(typeof(GameSlot), slot);
		}
		catch {
			Debug.LogError("Attepted to register a game slot: " + id + " with an unknown slot type: " + slot);
			return;
		}
		RegisterSlot(id, gameSlot);
		// The acknowledgement is sent even when RegisterSlot refused a duplicate id.
		ThreadEvents.Main(() => {
			UIManager.v.TriggerEvent("itemsOnRegisterItemSlot", id);
		});
	}

	/// <summary>
	/// Moves the change subscription from the old item to the new one. A null argument is replaced
	/// by a fresh empty Item, so item is never null afterwards.
	/// </summary>
	public void SetItem(Item newItem) {
		if(this.item != null) {
			this.item.changeEvent -= this.OnItemChange;
		}
		if(newItem == null) {
			this.item = new Item();
		}
		else {
			this.item = newItem;
		}
		// Removing before adding keeps a single subscription when the same item is set again.
		this.item.changeEvent -= this.OnItemChange;
		this.item.changeEvent += this.OnItemChange;
		SetDisplay(id, this.item);
	}

	/// <summary>
	/// Redraws the slot on every change to its item. When the toolbar lives in the inventory,
	/// inventory indices 0 to 7 are also mirrored into the matching toolbar position; other
	/// indices, including -1, are skipped.
	/// </summary>
	void OnItemChange(ItemChangeEvent evt, Item beforeCopy, Item after) {
		SetDisplay(this.id, after);
		if(SlotType == SlotType.Inventory && EGame.i.getSettings().toolbarInInventory) {
			int i = SlotInfo.GetGameSlotIndex(GameSlot, SlotInfo.inventorySlots);
			if(i > -1 && i < 8) {
				Toolbar toolbar = EGame.i.getLocalPlayer().Container.toolbar;
				if(toolbar != null) {
					toolbar.SetToolbarSlot(after, i);
				}
			}
		}
	}

	public void RefreshIcon() {
		if(this.item == null) {
			return;
		}
		SetDisplay(this.id, this.item);
	}

	/// <summary>
	/// An empty item clears the widget. Otherwise the icon takes halfAlpha from the registered
	/// slot, and keeps the info's own value when the id is not registered.
	/// </summary>
	static void SetDisplay(string itemSlotID, Item item) {
		if(item.isEmpty()) {
			ClearItemSlot(itemSlotID);
		}
		else {
			ItemSlotInfo info = TangibleData.GetItemSlotInfo(item, false);
			ItemSlot slot = ItemSlot.GetSlot(itemSlotID);
			if(slot != null) {
				info.icon.halfAlpha = slot.halfAlpha;
			}
			SetItemSlot(itemSlotID, info);
		}
	}

	/// <summary>
	/// Both ids are looked up with the indexer, so an unknown id throws KeyNotFoundException. The
	/// drop sound plays before any check, so a same-slot or refused drop is still heard. A drop
	/// onto its own slot only redraws the icon.
	/// </summary>
	public static void OnDrop(string sourceName, string targetName) {
		ItemSlot source = itemSlotMap[sourceName];
		ItemSlot target = itemSlotMap[targetName];
		PlayDropSound(source.Item);
		if(sourceName == targetName) {
			source.RefreshIcon();
			return;
		}
		if(target.validTransfer != null) {
			if(!target.validTransfer(source, target)) {
				source.RefreshIcon();
				return;
			}
		}
		ItemDropRules.OnDrop(source, target);
	}

	public static void OnPickup(string itemName) {
		ItemSlot source = itemSlotMap[itemName];
		PlayPickupSound(source.Item);
	}

	/// <summary>
	/// Only inventory and toolbar slots activate their item, and unknown ids are ignored.
	/// </summary>
	static void OnActivateSlot(string itemSlotID) {
		if(!itemSlotMap.ContainsKey(itemSlotID)) {
			return;
		}
		ItemSlot itemSlot = itemSlotMap[itemSlotID];
		if(itemSlot.slotType == SlotType.Inventory || itemSlot.SlotType == SlotType.Toolbar) {
			DoItemActivation(itemSlot.Item, EGame.i.getLocalPlayer());
		}
	}

	public static void DoItemActivation(Item item, PlayerEntity player) {
		TangibleData.OnActivateItem(item, player);
	}

	public static bool CheckConsumableTimer() {
		return true;
	}

	public static void SetConsumableTimer(float time) {
	}

	/// <summary>
	/// Queues the UI call through ThreadEvents.Main. ClearItemSlot and SetItemSlotEnabled use the
	/// same event name but send a string payload instead of slot info.
	/// </summary>
	public static void SetItemSlot(string itemSlotID, ItemSlotInfo info) {
		ThreadEvents.Main(() => {
			UIManager.v.TriggerEvent("itemsOnSetItemSlot", itemSlotID, info);
		});
	}

	public static void ClearItemSlot(string itemSlotID) {
		ThreadEvents.Main(() => {
			UIManager.v.TriggerEvent("itemsOnSetItemSlot", itemSlotID, "empty");
		});
	}

	public static void SetItemSlotEnabled(string itemSlotID, bool enabled) {
		ThreadEvents.Main(() => {
			UIManager.v.TriggerEvent("itemsOnSetItemSlot", itemSlotID, enabled ? "enable" : "disable");
		});
	}

	/// <summary>
	/// Picks a pickup sound from the tangible's type string, with a default for types not listed.
	/// Consumables use the sound key stored in their own data.
	/// </summary>
	public static void PlayPickupSound(Item item) {
		if(item.isEmpty()) {
			return;
		}
		if(EGame.i.getLocalPlayer() == null) {
			return;
		}
		Vector2 pos = EGame.i.getLocalPlayer().pos;
		TangibleData data = item.getTangibleData();
		if(data == null) {
			return;
		}
		switch(data.type) {
			case "item": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_item_pickup"), pos);
				break;
			}
			case "resource": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_resource_pickup"), pos);
				break;
			}
			case "structure": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_structure_pickup"), pos);
				break;
			}
			case "flora": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_flora_pickup"), pos);
				break;
			}
			case "fauna": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_fauna_pickup"), pos);
				break;
			}
			case "consumable": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((ConsumableData)data).pickupSound), pos);
				break;
			}
			case "tool": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_tool_pickup"), pos);
				break;
			}
			default: {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_default_pickup"), pos);
				break;
			}
		}
	}

	/// <summary>
	/// Uses the same scheme as PlayPickupSound for drops, except that structures choose their sound
	/// by GUID.
	/// </summary>
	public static void PlayDropSound(Item item) {
		if(item.isEmpty()) {
			return;
		}
		if(EGame.i.getLocalPlayer() == null) {
			return;
		}
		Vector2 pos = EGame.i.getLocalPlayer().pos;
		TangibleData data = item.getTangibleData();
		if(data == null) {
			return;
		}
		switch(data.type) {
			case "item": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_item_drop"), pos);
				break;
			}
			case "resource": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_resource_drop"), pos);
				break;
			}
			case "structure": {
				// Several GUIDs map to ui_misc_drop, as does the default case. Only the three
				// listed under ui_structure_drop play a different sound.
				switch(data.guid) {
					case "T_WoodenBlock":
					case "T_CobbleBlock":
					case "T_StabilizedDirt": {
						gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_misc_drop"), pos);
						break;
					}
					case "T_MetalBlock": {
						gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_misc_drop"), pos);
						break;
					}
					case "T_ConcreteBlock":
					case "Structure001Data":
					case "Structure002Data": {
						gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_structure_drop"), pos);
						break;
					}
					default: {
						gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_misc_drop"), pos);
						break;
					}
				}
				break;
			}
			case "flora": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_flora_drop"), pos);
				break;
			}
			case "fauna": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_fauna_drop"), pos);
				break;
			}
			case "consumable": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((ConsumableData)data).dropSound), pos);
				break;
			}
			case "tool": {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_tool_drop"), pos);
				break;
			}
			default: {
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("ui_default_drop"), pos);
				break;
			}
		}
	}

}
