/*
 * Handles dragging an item from one inventory slot onto another, and quick-equipping an item, for
 * the local player. OnDrop first refuses moves that break the noDrop rule. It then asks
 * ValidateDropToSlot, which may call ValidateGear and CheckOutfitStation. Last, it branches on
 * slot types and either swaps or merges through OnSwapAndMerge, splits off one charge, or edits
 * toolbar entries. When the toolbarInInventory setting is on, toolbar slots are mapped onto
 * inventory slots with the same index, so the items actually move between inventory slots.
 * OnEquipItem picks a destination in a fixed order of cases and then moves the item with
 * QuickSwap.
 */
using Jurassic.Library;
using UnityEngine;

public class ItemDropRules
{
    public static void OnDrop(ItemSlot sourceSlot, ItemSlot targetSlot)
    {
        // Dropping a slot onto itself changes nothing.
        if (sourceSlot == targetSlot) return;

        // An item flagged noDrop may only go into inventory, gear, toolbar or trash slots. Any
        // other target cancels the drop, and RefreshIcon redraws the source so the dragged icon
        // returns to it.
        if (!sourceSlot.Item.isEmpty() && sourceSlot.Item.getTangibleData().noDrop &&
        targetSlot.SlotType != SlotType.Inventory && targetSlot.SlotType != SlotType.Gear && targetSlot.SlotType != SlotType.Toolbar && targetSlot.GameSlot != GameSlot.Trash)
        {
            sourceSlot.RefreshIcon();
            return;
        }

        // The same rule applies in reverse: a noDrop item already in the target may not be swapped
        // back into a source outside those slot types.
        if (!targetSlot.Item.isEmpty() && targetSlot.Item.getTangibleData().noDrop &&
        sourceSlot.SlotType != SlotType.Inventory && sourceSlot.SlotType != SlotType.Gear && sourceSlot.SlotType != SlotType.Toolbar && sourceSlot.GameSlot != GameSlot.Trash)
        {
            sourceSlot.RefreshIcon();
            return;
        }

        bool proceed = true;
        // ValidateDropToSlot can clear a toolbar reference as a side effect, so it runs before any
        // item is moved.
        proceed = ValidateDropToSlot(sourceSlot, targetSlot);
        if (proceed)
        {
            if (targetSlot.SlotType == SlotType.Toolbar)
            {
                // In mapped mode each toolbar index selects the inventory slot with the same
                // index, and the swap happens between inventory items. For example, dragging
                // toolbar slot 2 onto toolbar slot 5 swaps inventory slots 2 and 5, with merging
                // disabled.
                if (EGame.i.getSettings().toolbarInInventory)
                {
                    int invIndex = 0;
                    int tbIndex = SlotInfo.GetGameSlotIndex(targetSlot.GameSlot, SlotInfo.toolbarSlots);

                    if (sourceSlot.SlotType == SlotType.Toolbar)
                    {
                        invIndex = SlotInfo.GetGameSlotIndex(sourceSlot.GameSlot, SlotInfo.toolbarSlots);
                        var sourceSlotList = ItemSlot.GetSlots(SlotInfo.inventorySlots[invIndex]);
                        var targetSlotList = ItemSlot.GetSlots(SlotInfo.inventorySlots[tbIndex]);
                        OnSwapAndMerge(false, sourceSlotList[0], targetSlotList[0]);
                    }

                    if (sourceSlot.SlotType == SlotType.Inventory)
                    {
                        var targetSlotList = ItemSlot.GetSlots(SlotInfo.inventorySlots[tbIndex]);
                        OnSwapAndMerge(false, sourceSlot, targetSlotList[0]);
                    }
                    return;
                }
                else
                {
                    if (sourceSlot.SlotType == SlotType.Toolbar)
                    {
                        OnSwapAndMerge(false, sourceSlot, targetSlot);
                    }
                    else
                    {
                        // Without mapping, dropping an inventory item on the toolbar sets the
                        // toolbar slot from it while the source keeps its item. Only
                        // toolbar-to-toolbar drags swap.
                        targetSlot.Item.Set(sourceSlot.Item);
                        sourceSlot.RefreshIcon();
                    }
                    return;
                }
            }

            // For a drag out of the toolbar, mapped mode swaps the backing inventory slot with an
            // inventory target and ignores every other target. Otherwise the toolbar entry is
            // simply cleared.
            if (sourceSlot.SlotType == SlotType.Toolbar)
            {
                if (EGame.i.getSettings().toolbarInInventory)
                {
                    if (targetSlot.SlotType == SlotType.Inventory)
                    {
                        var sourceSlotIndex = SlotInfo.GetGameSlotIndex(sourceSlot.GameSlot, SlotInfo.toolbarSlots);
                        var sourceSlotList = ItemSlot.GetSlots(SlotInfo.inventorySlots[sourceSlotIndex]);
                        OnSwapAndMerge(false, targetSlot, sourceSlotList[0]);
                    }
                }
                else
                {
                    sourceSlot.Item.Empty(true);
                }
                return;
            }

            if (targetSlot.SlotType == SlotType.Crafting)
            {
                // Crafting slots use their own swap and merge logic.
                CraftUIAPI.OnSwapAndMerge(sourceSlot, targetSlot);
                return;
            }

            if (targetSlot.SlotType == SlotType.SingleItem)
            {
                // SingleItem slots take exactly one charge. A stack of 5 leaves 4 in the source
                // and puts 1 in the target, while a single charge moves whole and empties the
                // source.
                if (sourceSlot.Item.Charges > 1)
                {
                    targetSlot.Item.Set(sourceSlot.Item.Copy());
                    targetSlot.Item.Charges = 1;
                    sourceSlot.Item.Charges--;
                }
                else
                {
                    targetSlot.Item.Set(sourceSlot.Item.Copy());
                    sourceSlot.Item.Empty(true);
                }
                return;
            }

            // Every remaining case swaps or merges, but stacks leaving a gear slot are only
            // swapped, never merged.
            OnSwapAndMerge(sourceSlot.SlotType != SlotType.Gear, sourceSlot, targetSlot);
        }
        else
        {
            sourceSlot.RefreshIcon();
        }
    }

    /// <summary>
    /// Returns whether the drop may go ahead. Only the first matching case is checked: toolbar
    /// target, kit-slot source, gear target, then gear source. Anything else passes.
    /// </summary>
    public static bool ValidateDropToSlot(ItemSlot sourceSlot, ItemSlot targetSlot)
    {
        if (targetSlot.SlotType == SlotType.Toolbar)
        {
            var toolbar = targetSlot.sack as Toolbar;
            // Only items from inventory or toolbar slots can go on the toolbar.
            if (sourceSlot.SlotType != SlotType.Inventory && sourceSlot.SlotType != SlotType.Toolbar) return false;

            var index = toolbar.GetToolbarReference(sourceSlot.Item);
            // An inventory item that is already on the toolbar has its existing reference cleared
            // before the drop places it again.
            if (index != -1 && sourceSlot.SlotType == SlotType.Inventory)
            {
                toolbar.ClearToolbarReference(sourceSlot.Item);
            }
        }
        else if (sourceSlot.GameSlot == GameSlot.Gear_Slot_Kit1 || sourceSlot.GameSlot == GameSlot.Gear_Slot_Kit2
        || sourceSlot.GameSlot == GameSlot.Gear_Slot_Kit3 || sourceSlot.GameSlot == GameSlot.Gear_Slot_Kit4)
        {
            // Taking a kit out of a kit slot requires the outfit station check to pass. Moving it
            // to another gear slot is allowed only if that slot is one of the four kit slots.
            if (!CheckOutfitStation(sourceSlot.Item.getTangibleData()))
            {
                return false;
            }
            if (targetSlot.SlotType == SlotType.Gear && targetSlot.GameSlot != GameSlot.Gear_Slot_Kit1 && targetSlot.GameSlot != GameSlot.Gear_Slot_Kit2 && targetSlot.GameSlot != GameSlot.Gear_Slot_Kit3 && targetSlot.GameSlot != GameSlot.Gear_Slot_Kit4)
            {
                return false;
            }
        }
        else if (targetSlot.SlotType == SlotType.Gear)
        {
            if (!ValidateGear(sourceSlot, targetSlot))
            {
                return false;
            }
        }
        else if (sourceSlot.SlotType == SlotType.Gear)
        {
            // Dragging out of gear onto an occupied slot puts the target's item into the gear
            // slot, so that item must fit there. An empty target always passes.
            if (!targetSlot.Item.isEmpty() && !ValidateGear(targetSlot, sourceSlot))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Decides from the item's tangible type whether source's item may sit in dest's gear slot.
    /// Types without a case are refused.
    /// </summary>
    private static bool ValidateGear(ItemSlot source, ItemSlot dest)
    {
        TangibleData tangible = EGame.i.getDatabase().getTangible<TangibleData>(source.Item.TangibleGUID);
        switch (tangible.type)
        {
            case "Clothing":
            case "Clothing_Disabled":
            case "armor":
                {
                    ArmorData tangibleArmor = (ArmorData)tangible;
                    GearSlot gearSlot = (tangibleArmor).gearSlot;
                    // SlotInfo.gearSlots maps the armor's gearSlot to a GameSlot. If that GameSlot
                    // has value N, dest is accepted when its value is N or N + 4.
                    GameSlot gearSlotTarget = SlotInfo.gearSlots[(int)gearSlot];
                    if (gearSlotTarget == dest.GameSlot || ((int)gearSlotTarget + 4) == (int)dest.GameSlot) return true;
                    break;
                }
            case "Pet":
            case "holopet":
                {
                    if (dest.GameSlot == GameSlot.Gear_Slot_Pet) return true;
                    break;
                }
            case "Kit":
                {
                    // The loop body returns on its first pass, so a kit is accepted only in one of
                    // the four kit slots, and only when the outfit station check passes.
                    for (int i = 0; i < 4; i++)
                    {
                        if (dest.GameSlot != GameSlot.Gear_Slot_Kit1 && dest.GameSlot != GameSlot.Gear_Slot_Kit2 && dest.GameSlot != GameSlot.Gear_Slot_Kit3 && dest.GameSlot != GameSlot.Gear_Slot_Kit4)
                        {
                            return false;
                        }

                        return CheckOutfitStation(source.Item.getTangibleData());
                    }
                    break;
                }
            default: break;
        }

        return false;
    }

    /// <summary>
    /// Both items are copied before anything changes, so the swap and the sums read the original
    /// contents. With allowMerge set and equal items, charges combine up to maxStack. For example,
    /// maxStack 20 with source 15 and target 10 leaves 20 in the target and 5 in the source.
    /// Otherwise the two slots trade contents.
    /// </summary>
    public static void OnSwapAndMerge(bool allowMerge, ItemSlot sourceSlot, ItemSlot targetSlot)
    {
        Item s = sourceSlot.Item.Copy();
        Item t = targetSlot.Item.Copy();

        if (allowMerge && s.Equals(t) && s.getTangibleData() != null)
        {
            int maxStack = s.getTangibleData().maxStack;
            if (s.Charges + t.Charges <= maxStack)
            {
                targetSlot.Item.Charges += s.Charges;
                sourceSlot.Item.Empty(true);
            }
            else
            {
                int sum = s.Charges + t.Charges;
                targetSlot.Item.Charges = maxStack;
                sourceSlot.Item.Charges = sum - maxStack;
                sourceSlot.RefreshIcon();
            }
            return;
        }

        sourceSlot.Item.Set(t);
        targetSlot.Item.Set(s);
    }

    public static void OnEquipItem(SlotType sourceSlotType, Item item)
    {
        // If the item or any part of the local player's containers is missing, the call does
        // nothing.
        if (item == null) return;
        if (item.getTangibleData() == null) return;
        if (EGame.i.getLocalPlayer() == null) return;
        if (EGame.i.getLocalPlayer().Container == null) return;

        Gear gear = EGame.i.getLocalPlayer().Container.gear;
        Toolbar tb = EGame.i.getLocalPlayer().Container.toolbar;
        Inventory inv = EGame.i.getLocalPlayer().Container.inventory;

        if (gear == null || tb == null || inv == null) return;

        if (sourceSlotType == SlotType.Chest)
        {
            // The source item is emptied only when the transfer succeeds, so a full destination
            // leaves it where it was.
            bool transferred = EGame.i.getLocalPlayer().insertItem(item, true);
            if (transferred)
            {
                ItemSlot.PlayDropSound(item);
                item.Empty(true);
            }
            return;
        }

        if (sourceSlotType == SlotType.Gear)
        {
            bool transferred = inv.Insert(item, true, true);
            if (transferred)
            {
                ItemSlot.PlayDropSound(item);
                item.Empty(true);
            }
            return;
        }

        // When a chest is open and the world allows dropping, any item not flagged noDrop goes
        // into that chest instead of being equipped.
        if (EGame.i.getLocalPlayer().Container.openChestSack != null && EGame.i.getLocalPlayer().EOSWorld.allowDropItems && !item.getTangibleData().noDrop)
        {

            bool transferred = EGame.i.getLocalPlayer().Container.openChestSack.Insert(item, true, true);
            if (transferred)
            {
                ItemSlot.PlayDropSound(item);
                item.Empty(true);
            }
            return;
        }

        // The drop sound plays before the type switch, including for kits, which are then left
        // unchanged.
        ItemSlot.PlayDropSound(item);

        switch (item.getTangibleData().type)
        {
            case "Clothing_Disabled":
                {
                    var ad = item.getTangibleData() as ArmorData;
                    // Disabled clothing is swapped into the gear entry indexed by its armor
                    // gearSlot. Clothing always uses gear index 0, and pets use index 8.
                    if (ad != null) QuickSwap(item, gear[(int)ad.gearSlot]);
                    return;
                }
            case "Clothing":
                {
                    QuickSwap(item, gear[0]);
                    return;
                }
            case "Kit":
                {
                    return;
                }
            case "Pet":
                {
                    QuickSwap(item, gear[8]);
                    return;
                }
        }

        // Other item types coming from the inventory go to the toolbar. Mapped mode swaps with the
        // inventory slot at the selected toolbar index. Otherwise the item's toolbar reference is
        // moved to the selected toolbar slot.
        if (sourceSlotType == SlotType.Inventory)
        {
            if (EGame.i.getSettings().toolbarInInventory)
            {
                var selectedSlot = tb.SelectedSlot;
                QuickSwap(item, inv[selectedSlot]);
            }
            else
            {
                var reference = tb.GetToolbarReference(item);
                if (reference != -1) tb.ClearToolbarReference(item);

                var selectedTbSlot = tb.SelectedSlot;
                tb.SetToolbarSlot(item, selectedTbSlot);
            }
        }

    }

    /// <summary>
    /// Both items are copied first, so the second Set does not read a value the first Set has
    /// already overwritten.
    /// </summary>
    public static void QuickSwap(Item a, Item b)
    {
        Item aCopy = a.Copy();
        Item bCopy = b.Copy();

        a.Set(bCopy);
        b.Set(aCopy);
    }

    /// <summary>
    /// A kit whose requirement is "none" works anywhere. Otherwise the placeable at the player's
    /// position, truncated to whole numbers, must have the required property, must not be disabled
    /// and must be powered. Each failure shows its own warning banner and returns false. The
    /// tangible data is cast to KitData without a check.
    /// </summary>
    private static bool CheckOutfitStation(TangibleData _tangibledata)
    {
        if (EGame.i.getLocalPlayer() == null) return false;

        KitData kitData = (KitData)_tangibledata;
        if (kitData.stationRequirementProperties == "none")
        {
            return true;
        }

        Placeable placeable = EGame.i.getLocalPlayer().EOSWorld.placeableLayer.GetPlaceable(new Point((int)EGame.i.getLocalPlayer().pos.x, (int)EGame.i.getLocalPlayer().pos.y));

        if (placeable == null || !placeable.data.HasProperty(kitData.stationRequirementProperties))
        {
            BannerTextUIAPI.AddWarningBannerText("You must be standing on a(n) " + kitData.stationRequirementProperties + " to use this");
            return false;
        }

        if (placeable.IsDisabled)
        {
            BannerTextUIAPI.AddWarningBannerText("You must repair the " + kitData.stationRequirementProperties + " to use this");
            return false;
        }

        if (!placeable.IsPowered())
        {
            BannerTextUIAPI.AddWarningBannerText("You must recharge the " + kitData.stationRequirementProperties + " to use this");
            return false;
        }

        return true;
    }

}
