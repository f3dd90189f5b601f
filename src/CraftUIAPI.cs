/*
 * Connects the crafting UI to the local player's craft hopper, which is a set of slots where slot
 * i holds the material for requirement i of the selected schematic. Bind registers the handlers
 * that the UI calls. Selecting a schematic empties the hopper back into the inventory, and slots
 * are then filled by slot picks, drag-and-drop or AutoFill. CraftItem checks the station,
 * selection, materials, science XP and quest rules in that order before it uses up the hopper and
 * hands out the result. Items that do not fit in the inventory go to the container's rewards.
 */
using System;
using System.Collections.Generic;
using Coherent.UI.Binding;

public class CraftUIAPI
{
	/// <summary>
	/// Registers each handler with UIManager under its event name, so the UI can reach these
	/// private methods. Call it before the UI fires any crafting event.
	/// </summary>
	public static void Bind()
	{
		UIManager.RegisterEvent(f.S.A.jn(-1639525002), new Func<SchematicSimpleInfo[]>(GetSchematicList));
		UIManager.RegisterEvent(f.S.A.jn(-1639525020), new Func<string, SchematicDetailedInfo>(GetSchematicInfo));
		UIManager.RegisterEvent(f.S.A.jn(-1639525035), new Func<string, SchematicItemValid[]>(GetItemsByResourceType));
		UIManager.RegisterEvent(f.S.A.jn(-1639525041), new Func<int, int>(GetSchemSlotCount));
		UIManager.RegisterEvent(f.S.A.jn(-1639524954), new Action<string>(SelectSchematic));
		UIManager.RegisterEvent(f.S.A.jn(-1639524971), new Action<string, int>(CraftItem));
		UIManager.RegisterEvent(f.S.A.jn(-1639524990), new Action<int, int, int>(OnSelectSchematicItemBySlot));
		UIManager.RegisterEvent(f.S.A.jn(-1639524889), new System.Action(ClearHopper));
		UIManager.RegisterEvent(f.S.A.jn(-1639524910), new Action<string>(TrackSchemQuest));
		UIManager.RegisterEvent(f.S.A.jn(-1639524918), new Action<string, int>(AutoFill));
	}
	
	/// <summary>
	/// Queues the result display on the main thread through ThreadEvents.Main. If UIManager.v is
	/// gone by then, it returns without playing the sound or firing the event.
	/// </summary>
	private static void OpenCraftResult(Item result, int count)
	{
		ThreadEvents.Main(new onCallback(() => {
			if (UIManager.v == null){
				return;
			}
			gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(f.S.A.jn(-1639525059)), false);
			var slotInfo = TangibleData.GetItemSlotInfo(result, true);
			UIManager.v.TriggerEvent<ElementLayoutInfo, int>(f.S.A.jn(-1639525093), slotInfo.tooltip, count);
		}), null);
	}
	
	/// <summary>
	/// Joins every resource type of the tangible, each followed by the same separator. The result
	/// is a single string that a prefix test can match.
	/// </summary>
	private static string GetResourceTypeKey(TangibleData tangible)
	{
		string key = string.Empty;
		foreach (var type in tangible.resourceTypes){
			key = key + type + f.S.A.jn(-1639521387);
		}
		return key;
	}
	
	/// <summary>
	/// An item fits when its joined resource-type key starts with the requirement type. In practice
	/// this is a match on the first listed type. For types [A, B] the key is A+sep+B+sep, so
	/// requirement "A" fits and "B" does not. Items with no resource types never fit.
	/// </summary>
	private static bool FitsRequirement(Item item, CraftRequirement requirement)
	{
		var tangible = item.getTangibleData();
		if (tangible.resourceTypes == null){
			return false;
		}
		return GetResourceTypeKey(tangible).StartsWith(requirement.type);
	}
	
	/// <summary>
	/// Copies each filled slot before emptying it, so the item handed to insertItem is independent
	/// of the cleared slot. A failed insert shows a banner and moves the copy to rewards.
	/// </summary>
	private static void ClearHopper()
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return;
		}
		var hopper = player.Container.craftHopper;
		for (int i = 0; i < hopper.Count; i++){
			var item = hopper[i];
			if (item.isEmpty()){
				continue;
			}
			item = item.Copy();
			hopper[i].Empty(true);
			if (!player.insertItem(item, true)){
				BannerTextUIAPI.AddCenterBannerText(f.S.A.jn(-1639523801), f.S.A.jn(-1639523715));
				player.Container.AddReward(item);
			}
		}
	}
	
	/// <summary>
	/// amount is the craft count multiplier, targetSlot is a hopper index and sourceSlot is an
	/// inventory index. A sourceSlot of -1 means take the hopper slot back into the inventory.
	/// </summary>
	private static void OnSelectSchematicItemBySlot(int amount, int targetSlot, int sourceSlot)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return;
		}
		var hopperItem = player.Container.craftHopper[targetSlot];
		if (sourceSlot == -1){
			if (!hopperItem.isEmpty()){
				if (!player.insertItem(hopperItem.Copy(), true)){
					BannerTextUIAPI.AddCenterBannerText(f.S.A.jn(-1639523730), f.S.A.jn(-1639523715));
					player.Container.AddReward(hopperItem.Copy());
				}
				hopperItem.Empty(true);
			}
			return;
		}
		
		var sourceItem = player.Container.inventory[sourceSlot];
		// The requirement is read by the hopper index, so targetSlot must be within the selected
		// schematic's requirements.
		var requirement = player.Container.craftHopper.selectedSchematic.requirements[targetSlot];
		if (!sourceItem.isEmpty() && !FitsRequirement(sourceItem, requirement)){
			return;
		}
		
		// Same item: the hopper is topped up only to the needed amount. With requirement 3 and
		// amount 2, needed is 6. A hopper holding 4 plus a source of 5 gives 9, so the hopper gets
		// 6 and the source keeps 3.
		int needed = requirement.amount * amount;
		if (hopperItem.Equals(sourceItem)){
			int total = hopperItem.Charges + sourceItem.Charges;
			if (total <= needed){
				hopperItem.Charges += sourceItem.Charges;
				sourceItem.Empty(true);
			}else{
				hopperItem.Charges = needed;
				sourceItem.Charges = total - needed;
			}
			return;
		}
		
		// A different item already in the slot goes back to the inventory first, falling back to
		// rewards, so the slot is free for the new item.
		if (!hopperItem.isEmpty()){
			if (!player.insertItem(hopperItem.Copy(), true)){
				player.Container.AddReward(hopperItem.Copy());
			}
			hopperItem.Empty(true);
		}
		
		// A source larger than needed is split. With 10 charges and needed 6, the hopper receives
		// 6 and the inventory slot keeps a copy with 4.
		if (sourceItem.Charges > needed){
			var rest = sourceItem.Copy();
			rest.Charges = sourceItem.Charges - needed;
			sourceItem.Charges = needed;
			hopperItem.Set(sourceItem, false);
			sourceItem.Set(rest, false);
		}else{
			var moved = sourceItem.Copy();
			sourceItem.Empty(true);
			hopperItem.Set(moved, false);
		}
	}
	
	/// <summary>
	/// Returns the charge count of hopper slot index, or 0 when the slot is empty or there is no
	/// player.
	/// </summary>
	private static int GetSchemSlotCount(int index)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return 0;
		}
		var hopper = player.Container.craftHopper;
		if (hopper[index].isEmpty()){
			return 0;
		}
		return hopper[index].Charges;
	}
	
	private static void SelectSchematic(string schemGUID)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return;
		}
		var hopper = player.Container.craftHopper;
		var schematic = EGame.i.getDatabase().getTangible<SchematicData>(schemGUID);
		// The hopper is cleared before the new schematic is assigned, so materials placed for the
		// old requirements return to the inventory.
		ClearHopper();
		hopper.selectedSchematic = schematic;
	}
	
	private static void CraftItem(string schemGUID, int count)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return;
		}
		var schematic = EGame.i.getDatabase().getTangible<SchematicData>(schemGUID);
		var hopper = player.Container.craftHopper;
		
		// An empty requiredStationGUID means no station is needed.
		if (schematic.requiredStationGUID != string.Empty && !player.checkStationValid(schematic.requiredStationGUID)){
			PopupDialogUI.QuickConfirm(f.S.A.jn(-1639523674), f.S.A.jn(-1639523691), f.S.A.jn(-1639523604), null);
			return;
		}
		
		// Crafting only works on the schematic currently selected in the hopper, because the
		// hopper slots line up with that schematic's requirements.
		if (hopper.selectedSchematic != schematic){
			UnityEngine.Debug.LogError(f.S.A.jn(-1639523632));
			PopupDialogUI.QuickConfirm(f.S.A.jn(-1639523674), f.S.A.jn(-1639523541), f.S.A.jn(-1639523604), null);
			return;
		}
		
		// Slot i must hold at least amount×count for requirement i. Nothing is taken out until
		// every slot passes.
		for (int i = 0; i < schematic.requirements.Length; i++){
			if (schematic.requirements[i].amount * count > hopper[i].Charges){
				UnityEngine.Debug.Log(f.S.A.jn(-1639523463));
				PopupDialogUI.QuickConfirm(f.S.A.jn(-1639523674), f.S.A.jn(-1639523492), f.S.A.jn(-1639523604), null);
				return;
			}
		}
		
		if (!player.Stats.ConsumeScienceXP(count * schematic.scienceXPCost)){
			PopupDialogUI.QuickConfirm(f.S.A.jn(-1639523674), f.S.A.jn(-1639523409), f.S.A.jn(-1639523604), null);
			return;
		}
		
		if (!player.Stats.quests.ValidateCraft(schematic, count)){
			// A quest that rejects the craft gets the XP back: the negated cost is passed to
			// ConsumeScienceXP, reversing the deduction made above.
			player.Stats.ConsumeScienceXP(-count * schematic.scienceXPCost);
			return;
		}
		
		// Materials come out only after every check has passed. A slot that reaches zero or below
		// is emptied.
		for (int i = 0; i < schematic.requirements.Length; i++){
			hopper[i].Charges -= schematic.requirements[i].amount * count;
			if (hopper[i].Charges <= 0){
				hopper[i].Empty(true);
			}
		}
		
		var crafted = hopper.CraftItem(count, schematic);
		OpenCraftResult(crafted, count * schematic.count);
		
		SteamAPI.CSteamAchievements_ProgressStat(f.S.A.jn(-1639523334));
		if (crafted.getTangibleData().type == f.S.A.jn(-1639523370)){
			SteamAPI.CSteamAchievements_ProgressStat(f.S.A.jn(-1639523377));
		}
		
		// Stackable results are split into full stacks. With maxStack 20 and 45 charges, two
		// stacks of 20 are inserted and crafted keeps 5.
		int maxStack = crafted.getTangibleData().maxStack;
		if (maxStack > 1){
			int fullStacks = crafted.Charges / maxStack;
			for (int i = 0; i < fullStacks; i++){
				var stack = new Item{TangibleGUID = crafted.TangibleGUID, Charges = maxStack};
				if (!player.insertItem(stack, true)){
					player.Container.AddReward(stack);
				}
			}
			crafted.Charges -= fullStacks * maxStack;
		}
		
		// The remainder is inserted when any charges are left. Non-stackable results are inserted
		// whole, since they skip the split.
		if (crafted.Charges > 0 || maxStack <= 1){
			if (!player.insertItem(crafted, true)){
				player.Container.AddReward(crafted);
			}
		}
		
		player.Stats.AddScienceXP(schematic.scienceXPCraft * count);
		CheckForCodex(schemGUID);
	}
	
	/// <summary>
	/// The drag-and-drop check for a hopper slot. The target's game slot is mapped to a requirement
	/// index, and the move is refused when a non-empty source does not fit that requirement.
	/// </summary>
	public static bool ValidateSlot(ItemSlot sourceSlot, ItemSlot targetSlot)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return false;
		}
		var hopper = player.Container.craftHopper;
		int index = SlotInfo.GetGameSlotIndex(targetSlot.GameSlot, SlotInfo.craftSlots);
		var requirement = hopper.selectedSchematic.requirements[index];
		var item = sourceSlot.Item;
		if (!item.isEmpty() && !FitsRequirement(item, requirement)){
			UnityEngine.Debug.Log(f.S.A.jn(-1639524295));
			sourceSlot.RefreshIcon();
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Runs the move after the same fit check. Equal items are merged first; otherwise the source
	/// and target swap only when the target is empty.
	/// </summary>
	public static void OnSwapAndMerge(ItemSlot sourceSlot, ItemSlot targetSlot)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return;
		}
		var hopper = player.Container.craftHopper;
		int index = SlotInfo.GetGameSlotIndex(targetSlot.GameSlot, SlotInfo.craftSlots);
		var requirement = hopper.selectedSchematic.requirements[index];
		var item = sourceSlot.Item;
		if (!item.isEmpty() && !FitsRequirement(item, requirement)){
			UnityEngine.Debug.Log(f.S.A.jn(-1639524295));
			sourceSlot.RefreshIcon();
			return;
		}
		
		// The first merge covers only sums below maxStack; equal or larger sums fall through to
		// the clamped merge.
		if (item.Equals(targetSlot.Item) && item.getTangibleData() != null){
			int maxStack = item.getTangibleData().maxStack;
			if (item.Charges + targetSlot.Item.Charges < maxStack){
				targetSlot.Item.Charges += item.Charges;
				sourceSlot.Item.Empty(true);
				return;
			}
		}
		
		// Clamped merge with maxStack at least 1. With maxStack 10, a target of 7 and a source of
		// 6, the target gets 10 and the source keeps 3.
		if (targetSlot.Item.Equals(item)){
			int maxStack = UnityEngine.Mathf.Max(item.getTangibleData().maxStack, 1);
			int total = targetSlot.Item.Charges + item.Charges;
			if (total > maxStack){
				item.Charges = total - maxStack;
				targetSlot.Item.Charges = maxStack;
			}else{
				targetSlot.Item.Charges += item.Charges;
				item.Empty(true);
			}
		}
		
		// A target that is still occupied blocks the swap, so the source only has its icon
		// refreshed.
		if (!targetSlot.Item.isEmpty()){
			sourceSlot.RefreshIcon();
			return;
		}
		
		var moved = item.Copy();
		var previous = targetSlot.Item.Copy();
		sourceSlot.Item.Set(previous, false);
		targetSlot.Item.Set(moved, false);
	}
	
	/// <summary>
	/// Returns null without a player. The icon comes from the result item when it resolves to
	/// tangible data, and from the schematic's own GUID otherwise.
	/// </summary>
	private static SchematicSimpleInfo[] GetSchematicList()
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return null;
		}
		var schematics = player.Container.schematicList.get();
		var list = new SchematicSimpleInfo[schematics.Count];
		for (int i = 0; i < schematics.Count; i++){
			var schemData = schematics[i].data;
			var resultItem = new Item{TangibleGUID = schemData.result};
			ItemIconInfo icon;
			if (schemData.result != string.Empty && resultItem.getTangibleData() != null){
				icon = TangibleData.GetItemIconInfo(resultItem);
			}else{
				icon = TangibleData.GetItemIconInfo(new Item{TangibleGUID = schemData.guid});
			}
			// Slashes in the tab name are replaced with underscores before the tab is sent to the
			// UI.
			list[i] = new SchematicSimpleInfo{guid = schemData.guid, tab = schemData.tab.Replace('/', '_'), category = schemData.category, name = resultItem.Name, icon = icon, tier = schemData.tier};
		}
		return list;
	}
	
	/// <summary>
	/// Lists the inventory slots whose resource-type key starts with resourceType, using the same
	/// prefix rule as FitsRequirement. Each entry gives the name and charge count, plus the slot
	/// index for later lookups.
	/// </summary>
	private static SchematicItemValid[] GetItemsByResourceType(string resourceType)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return null;
		}
		var valid = new List<SchematicItemValid>();
		var inventory = player.Container.inventory;
		for (int i = 0; i < inventory.Count; i++){
			var tangible = inventory[i].getTangibleData();
			if (tangible == null || tangible.resourceTypes == null){
				continue;
			}
			if (GetResourceTypeKey(tangible).StartsWith(resourceType)){
				valid.Add(new SchematicItemValid{info = inventory[i].Name + f.S.A.jn(-1639524326) + inventory[i].Charges, slot = i});
			}
		}
		return valid.ToArray();
	}
	
	private static SchematicDetailedInfo GetSchematicInfo(string schemGUID)
	{
		var schematic = EGame.i.getDatabase().getTangible<SchematicData>(schemGUID);
		return getSchematicInfo(schematic);
	}
	
	/// <summary>
	/// Station info is built only when the schematic names a station. maxCount is the result's
	/// maxStack, raised to at least 1, or 1 when the result has no tangible data.
	/// </summary>
	private static SchematicDetailedInfo getSchematicInfo(SchematicData data)
	{
		ElementLayout stationLayout = null;
		if (data.requiredStationGUID != string.Empty){
			stationLayout = new ElementLayout();
			TangibleData.AddItemTitle(stationLayout, new Item{TangibleGUID = data.requiredStationGUID}, true);
		}
		
		var resultItem = new Item{TangibleGUID = data.result, Charges = data.count};
		var slotInfo = TangibleData.GetItemSlotInfo(resultItem, true);
		int maxCount = 1;
		if (resultItem.getTangibleData() != null){
			maxCount = UnityEngine.Mathf.Max(resultItem.getTangibleData().maxStack, 1);
		}
		
		var info = new SchematicDetailedInfo{
			name = data.name,
			requirements = data.requirements,
			resultItemInfo = slotInfo.tooltip,
			maxCount = maxCount,
			scienceXPCost = data.scienceXPCost
		};
		if (stationLayout != null){
			info.requiredStationInfo = stationLayout.GetInfoObject();
		}
		return info;
	}
	
	/// <summary>
	/// An empty GUID aborts the active crafting-tracking quest. Otherwise the quest is added if
	/// missing and then pointed at the schematic.
	/// </summary>
	private static void TrackSchemQuest(string schemGUID)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return;
		}
		var quests = player.Stats.quests;
		if (schemGUID == string.Empty){
			var active = quests.GetActiveQuest(f.S.A.jn(-1639524349));
			if (active != null){
				active.RequestAbortQuest();
			}
			return;
		}
		
		if (quests.GetActiveQuest(f.S.A.jn(-1639524349)) == null){
			quests.AddQuest(f.S.A.jn(-1639524349), 0);
		}
		var quest = quests.GetActiveQuest(f.S.A.jn(-1639524349));
		if (quest != null){
			((CraftQuest)quest.script).SchemSetup(quest, schemGUID);
		}
	}
	
	private static void AutoFill(string schemGUID, int count)
	{
		var player = EGame.i.getLocalPlayer();
		if (player == null){
			return;
		}
		var schematic = EGame.i.getDatabase().getTangible<SchematicData>(schemGUID);
		var hopper = player.Container.craftHopper;
		var inventory = player.Container.inventory;
		
		// Fills each hopper slot to amount×count from the inventory, working on one requirement at
		// a time.
		for (int i = 0; i < schematic.requirements.Length; i++){
			int needed = schematic.requirements[i].amount * count;
			if (hopper[i].isEmpty()){
				var candidates = GetItemsByResourceType(schematic.requirements[i].type);
				if (candidates.Length == 0){
					continue;
				}
				// Chooses the candidate with the most charges; on a tie the earliest slot is kept.
				// It moves the smaller of those charges and the amount needed.
				int best = 0;
				for (int j = 0; j < candidates.Length; j++){
					if (inventory[candidates[j].slot].Charges > inventory[candidates[best].slot].Charges){
						best = j;
					}
				}
				var source = inventory[candidates[best].slot];
				int amount = UnityEngine.Mathf.Min(source.Charges, needed);
				var filled = source.Copy();
				filled.Charges = amount;
				inventory.RemoveCharge(filled.TangibleGUID, amount);
				hopper[i].Set(filled, false);
			}else{
				string guid = hopper[i].TangibleGUID;
				// An occupied slot is topped up from the inventory total of the same item. When it
				// already holds more than needed, missing is zero or negative, so the slot is
				// reduced and the surplus goes back. For example, needed 6 and held 9 returns 3.
				int missing = needed - hopper[i].Charges;
				if (missing > 0){
					int added = UnityEngine.Mathf.Min(missing, inventory.getTotal(hopper[i]));
					hopper[i].Charges += added;
					inventory.RemoveCharge(guid, added);
				}else{
					hopper[i].Charges += missing;
					inventory.Insert(new Item{TangibleGUID = guid, Charges = -missing}, true, true);
				}
			}
		}
	}
	
	/// <summary>
	/// Unlocks pages 0 to pageCount-1 of one lore entry. The page index is passed as a byte.
	/// </summary>
	private static void UnlockLorePages(string loreGUID, int pageCount)
	{
		var codex = EGame.i.getLocalPlayer().Stats.codex;
		for (int page = 0; page < pageCount; page++){
			codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>(loreGUID), (byte)page);
		}
	}
	
	/// <summary>
	/// Crafting certain schematics unlocks a fixed number of lore pages. Each GUID is compared
	/// separately.
	/// </summary>
	private static void CheckForCodex(string schemGUID)
	{
		if (schemGUID == f.S.A.jn(-1639524239)){
			UnlockLorePages(f.S.A.jn(-1639524271), 2);
		}
		if (schemGUID == f.S.A.jn(-1639524279)){
			UnlockLorePages(f.S.A.jn(-1639524182), 4);
		}
		if (schemGUID == f.S.A.jn(-1639524217)){
			UnlockLorePages(f.S.A.jn(-1639524104), 3);
		}
	}
}
