/*
 * Holds the UI state of the one item processor window that is currently open: five input items,
 * one output item and the accepted resource types for each input. All of it is static and tied to
 * the placeable id last passed to SetItems. SetItems binds the static Item objects to the factory
 * game slots and installs transfer validators; SetValidResources then supplies the accepted types,
 * and UpdateItems refreshes the contents. Calls with any other uid are ignored, so a late update
 * from a previously opened processor cannot overwrite the current view.
 */
using System;
using System.Collections.Generic;
using Coherent.UI.Binding;

public class ItemProcessorUIAPI {
	/// <summary>
	/// Identifies which processor the static state belongs to. SetValidResources and UpdateItems
	/// return early unless their uid matches it.
	/// </summary>
	private static int lastPlaceableId;
	/// <summary>
	/// These instances persist and are changed through Set, so slots bound to them by SetItems keep
	/// referring to the same objects.
	/// </summary>
	static Item inputItem1 = new Item();
	static Item inputItem2 = new Item();
	static Item inputItem3 = new Item();
	static Item inputItem4 = new Item();
	static Item inputItem5 = new Item();
	static Item outputItem = new Item();
	/// <summary>
	/// Null means no accepted types are known yet, and the matching validator then rejects every
	/// transfer.
	/// </summary>
	static List<string> resources1 = new List<string>();
	static List<string> resources2 = new List<string>();
	static List<string> resources3 = new List<string>();
	static List<string> resources4 = new List<string>();
	static List<string> resources5 = new List<string>();

	/// <summary>
	/// Must run before SetValidResources for the same uid, because it records the uid and resets
	/// every resource list to null. Calling it afterwards would discard the lists and leave all
	/// inputs rejecting drops.
	/// </summary>
	public static void SetItems(int uid, Item input1, Item input2, Item input3, Item input4, Item input5, Item output) {
		ItemProcessorUIAPI.lastPlaceableId = uid;
		ItemProcessorUIAPI.inputItem1.Set(input1);
		ItemProcessorUIAPI.inputItem2.Set(input2);
		ItemProcessorUIAPI.inputItem3.Set(input3);
		ItemProcessorUIAPI.inputItem4.Set(input4);
		ItemProcessorUIAPI.inputItem5.Set(input5);
		ItemProcessorUIAPI.outputItem.Set(output);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_1, ItemProcessorUIAPI.inputItem1);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_2, ItemProcessorUIAPI.inputItem2);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_3, ItemProcessorUIAPI.inputItem3);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_4, ItemProcessorUIAPI.inputItem4);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_5, ItemProcessorUIAPI.inputItem5);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Output, ItemProcessorUIAPI.outputItem);
		ItemProcessorUIAPI.resources1 = null;
		ItemProcessorUIAPI.resources2 = null;
		ItemProcessorUIAPI.resources3 = null;
		ItemProcessorUIAPI.resources4 = null;
		ItemProcessorUIAPI.resources5 = null;
		// Replaces any validator these game slots already had, so every slot registered under a
		// factory game slot uses this window's checks.
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_1, new ValidTransfer(ItemProcessorUIAPI.ValidateInput1));
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_2, new ValidTransfer(ItemProcessorUIAPI.ValidateInput2));
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_3, new ValidTransfer(ItemProcessorUIAPI.ValidateInput3));
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_4, new ValidTransfer(ItemProcessorUIAPI.ValidateInput4));
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_5, new ValidTransfer(ItemProcessorUIAPI.ValidateInput5));
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Output, new ValidTransfer(ItemProcessorUIAPI.ValidateOutput));
	}

	/// <summary>
	/// Slots other than the five inputs are ignored. The list reference is stored directly, so
	/// later changes to the caller's list are seen by the validators.
	/// </summary>
	public static void SetValidResources(int uid, GameSlot slot, List<string> resources) {
		if(uid != ItemProcessorUIAPI.lastPlaceableId) {
			return;
		}
		switch(slot) {
		case GameSlot.Factory_Input_1: {
			ItemProcessorUIAPI.resources1 = resources;
			break;
		}
		case GameSlot.Factory_Input_2: {
			ItemProcessorUIAPI.resources2 = resources;
			break;
		}
		case GameSlot.Factory_Input_3: {
			ItemProcessorUIAPI.resources3 = resources;
			break;
		}
		case GameSlot.Factory_Input_4: {
			ItemProcessorUIAPI.resources4 = resources;
			break;
		}
		case GameSlot.Factory_Input_5: {
			ItemProcessorUIAPI.resources5 = resources;
			break;
		}
		}
	}

	/// <summary>
	/// Calls Set only on items that differ according to Equals and leaves matching entries
	/// untouched.
	/// </summary>
	public static void UpdateItems(int uid, Item input1, Item input2, Item input3, Item input4, Item input5, Item output) {
		if(ItemProcessorUIAPI.lastPlaceableId != uid) {
			return;
		}
		if(!ItemProcessorUIAPI.inputItem1.Equals(input1)) {
			ItemProcessorUIAPI.inputItem1.Set(input1);
		}
		if(!ItemProcessorUIAPI.inputItem2.Equals(input2)) {
			ItemProcessorUIAPI.inputItem2.Set(input2);
		}
		if(!ItemProcessorUIAPI.inputItem3.Equals(input3)) {
			ItemProcessorUIAPI.inputItem3.Set(input3);
		}
		if(!ItemProcessorUIAPI.inputItem4.Equals(input4)) {
			ItemProcessorUIAPI.inputItem4.Set(input4);
		}
		if(!ItemProcessorUIAPI.inputItem5.Equals(input5)) {
			ItemProcessorUIAPI.inputItem5.Set(input5);
		}
		if(!ItemProcessorUIAPI.outputItem.Equals(output)) {
			ItemProcessorUIAPI.outputItem.Set(output);
		}
	}

	/// <summary>
	/// Returns the shared static instance itself. Any slot outside the factory group yields
	/// Item.ItemEmpty.
	/// </summary>
	public static Item GetItemBySlot(GameSlot slot) {
		switch(slot) {
		case GameSlot.Factory_Input_1: {
			return ItemProcessorUIAPI.inputItem1;
		}
		case GameSlot.Factory_Input_2: {
			return ItemProcessorUIAPI.inputItem2;
		}
		case GameSlot.Factory_Input_3: {
			return ItemProcessorUIAPI.inputItem3;
		}
		case GameSlot.Factory_Input_4: {
			return ItemProcessorUIAPI.inputItem4;
		}
		case GameSlot.Factory_Input_5: {
			return ItemProcessorUIAPI.inputItem5;
		}
		case GameSlot.Factory_Output: {
			return ItemProcessorUIAPI.outputItem;
		}
		}
		return Item.ItemEmpty;
	}

	/// <summary>
	/// Returns the uid recorded by the most recent SetItems call, or zero if SetItems has not run
	/// yet.
	/// </summary>
	public static int GetCurrentOpenFactory() {
		return ItemProcessorUIAPI.lastPlaceableId;
	}

	/// <summary>
	/// Accepts the drag when one accepted type is a prefix of the item's resource types joined with
	/// "|". The dest argument is not consulted. The five input validators differ only in which list
	/// they read.
	/// </summary>
	static bool ValidateInput1(ItemSlot source, ItemSlot dest) {
		if(ItemProcessorUIAPI.resources1 == null) {
			return false;
		}
		// An item whose tangible data has no resourceTypes array is rejected.
		string[] resourceTypes = source.Item.getTangibleData().resourceTypes;
		if(resourceTypes == null) {
			return false;
		}
		// Example: types {"Ore", "Iron"} give "Ore|Iron|". An accepted entry "Ore" or "Ore|Iron"
		// matches, but "Iron" does not, because only the start of the string is compared.
		string type = string.Empty;
		for(int i = 0; i < resourceTypes.Length; i++) {
			type = type + resourceTypes[i] + "|";
		}
		for(int j = 0; j < ItemProcessorUIAPI.resources1.Count; j++) {
			if(type.StartsWith(ItemProcessorUIAPI.resources1[j])) {
				return true;
			}
		}
		return false;
	}

	static bool ValidateInput2(ItemSlot source, ItemSlot dest) {
		if(ItemProcessorUIAPI.resources2 == null) {
			return false;
		}
		string[] resourceTypes = source.Item.getTangibleData().resourceTypes;
		if(resourceTypes == null) {
			return false;
		}
		string type = string.Empty;
		for(int i = 0; i < resourceTypes.Length; i++) {
			type = type + resourceTypes[i] + "|";
		}
		for(int j = 0; j < ItemProcessorUIAPI.resources2.Count; j++) {
			if(type.StartsWith(ItemProcessorUIAPI.resources2[j])) {
				return true;
			}
		}
		return false;
	}

	static bool ValidateInput3(ItemSlot source, ItemSlot dest) {
		if(ItemProcessorUIAPI.resources3 == null) {
			return false;
		}
		string[] resourceTypes = source.Item.getTangibleData().resourceTypes;
		if(resourceTypes == null) {
			return false;
		}
		string type = string.Empty;
		for(int i = 0; i < resourceTypes.Length; i++) {
			type = type + resourceTypes[i] + "|";
		}
		for(int j = 0; j < ItemProcessorUIAPI.resources3.Count; j++) {
			if(type.StartsWith(ItemProcessorUIAPI.resources3[j])) {
				return true;
			}
		}
		return false;
	}

	static bool ValidateInput4(ItemSlot source, ItemSlot dest) {
		if(ItemProcessorUIAPI.resources4 == null) {
			return false;
		}
		string[] resourceTypes = source.Item.getTangibleData().resourceTypes;
		if(resourceTypes == null) {
			return false;
		}
		string type = string.Empty;
		for(int i = 0; i < resourceTypes.Length; i++) {
			type = type + resourceTypes[i] + "|";
		}
		for(int j = 0; j < ItemProcessorUIAPI.resources4.Count; j++) {
			if(type.StartsWith(ItemProcessorUIAPI.resources4[j])) {
				return true;
			}
		}
		return false;
	}

	static bool ValidateInput5(ItemSlot source, ItemSlot dest) {
		if(ItemProcessorUIAPI.resources5 == null) {
			return false;
		}
		string[] resourceTypes = source.Item.getTangibleData().resourceTypes;
		if(resourceTypes == null) {
			return false;
		}
		string type = string.Empty;
		for(int i = 0; i < resourceTypes.Length; i++) {
			type = type + resourceTypes[i] + "|";
		}
		for(int j = 0; j < ItemProcessorUIAPI.resources5.Count; j++) {
			if(type.StartsWith(ItemProcessorUIAPI.resources5[j])) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Always refuses, so nothing can be dropped into the output slot; its contents come from
	/// SetItems and UpdateItems.
	/// </summary>
	static bool ValidateOutput(ItemSlot source, ItemSlot dest) {
		return false;
	}
}
