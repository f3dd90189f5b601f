/*
 * Keeps an eight-slot toolbar tied to an inventory Sack, along with the UI slots showing both. The
 * toolbarInInventory setting picks the mode. When it is on, the toolbar mirrors the first eight
 * inventory slots and counts come from each item's own charges. When it is off, the toolbar holds
 * references whose counts are summed over all matching inventory stacks. OnEnter subscribes the
 * change handlers and OnExit removes them. The selected index wraps around the eight slots.
 */
using UnityEngine;
using System.Collections.Generic;

public class Toolbar : Sack {
    private int selectedSlot;
    private Sack inventory;

    public Toolbar(Sack inventory) : base(8) {
        this.inventory = inventory;
    }

    public int SelectedSlot {
        get { return selectedSlot; }
        set { selectedSlot = value; }
    }

    public override InventoryType Type {
        get { return InventoryType.Toolbar; }
    }

    /// <summary>
    /// Dims each UI view of the changed slot when its count is 0, then refreshes inventory
    /// highlighting.
    /// </summary>
    private void OnToolbarChange(Sack inventory, int slot, ItemChangeEvent evt, Item beforeCopy, Item after) {
        if (UIManager.v != null) {
            GameSlot gameSlot = SlotInfo.toolbarSlots[slot];
            List<ItemSlot> slots = ItemSlot.GetSlots(gameSlot);
            foreach (ItemSlot itemSlot in slots) {
                int count = 0;
                if (EGame.i.getSettings().toolbarInInventory) {
                    count = after.Charges;
                } else {
                    count = GetCount(after);
                }
                itemSlot.halfAlpha = count == 0;
                itemSlot.RefreshIcon();
            }
        }
        RefreshSelected(EGame.i.getSettings().toolbarInInventory);
    }

    public Item GetRealItemSelected() {
        return GetRealItemByReference(selectedSlot);
    }

    private void OnInventoryChange(Sack inventory, int slot, ItemChangeEvent change, Item beforeCopy, Item after) {
        Item item = after;
        bool toolbarInInventory = EGame.i.getSettings().toolbarInInventory;
        // In reference mode an emptied slot no longer identifies its item. The copy taken before
        // the change is used to find the toolbar entry and recompute its remaining total.
        if (!toolbarInInventory && after.isEmpty()) {
            item = beforeCopy;
        }
        int count = 0;
        if (toolbarInInventory) {
            count = item.Charges;
        } else {
            count = GetCount(item);
        }
        if (toolbarInInventory) {
            // Only the first eight inventory slots have toolbar mirrors.
            if (slot < 8) {
                items[slot].Set(item, false);
                if (UIManager.v != null) {
                    GameSlot gameSlot = SlotInfo.toolbarSlots[slot];
                    List<ItemSlot> slots = ItemSlot.GetSlots(gameSlot);
                    foreach (ItemSlot itemSlot in slots) {
                        itemSlot.halfAlpha = count == 0;
                        itemSlot.RefreshIcon();
                    }
                }
            }
        } else {
            // Because of the break, only the first matching toolbar slot is updated. Its charges
            // become the new total; for example, 0 after the last stack is used, which dims it.
            for (int i = 0; i < Count; i++) {
                if (items[i].Equals(item)) {
                    items[i].Set(item, false);
                    items[i].Charges = count;
                    if (UIManager.v != null) {
                        GameSlot gameSlot = SlotInfo.toolbarSlots[i];
                        List<ItemSlot> slots = ItemSlot.GetSlots(gameSlot);
                        foreach (ItemSlot itemSlot in slots) {
                            itemSlot.halfAlpha = count == 0;
                            itemSlot.RefreshIcon();
                        }
                    }
                    break;
                }
            }
        }
        RefreshSelected(toolbarInInventory);
    }

    /// <summary>
    /// Returns null for a null slot, a new empty Item when nothing matches, and otherwise the
    /// inventory's own instance. As a side effect, each non-null inventory item scanned up to the
    /// match is flagged as a reference item.
    /// </summary>
    public Item GetRealItemByReference(int index) {
        if (items[index] == null) {
            return null;
        }
        Item reference = items[index];
        for (int i = 0; i < inventory.Count; i++) {
            if (inventory[i] == null) {
                continue;
            }
            inventory[i].referenceItem = true;
            if (inventory[i].Equals(reference)) {
                return inventory[i];
            }
        }
        return new Item();
    }

    /// <summary>
    /// Returns the first non-empty toolbar slot equal to the item, or -1 if none.
    /// </summary>
    public int GetToolbarReference(Item item) {
        for (int i = 0; i < items.Length; i++) {
            if (items[i].isEmpty()) {
                continue;
            }
            if (items[i].Equals(item)) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Totals Charges over every equal, non-empty inventory stack; for example, stacks of 10 and 5
    /// give 15. An empty target counts 0.
    /// </summary>
    public int GetCount(Item targetItem) {
        if (targetItem.isEmpty()) {
            return 0;
        }
        int total = 0;
        for (int i = 0; i < inventory.Count; i++) {
            Item item = inventory[i];
            if (item.isEmpty()) {
                continue;
            }
            if (item.Equals(targetItem)) {
                total += item.Charges;
            }
        }
        return total;
    }

    /// <summary>
    /// A null item clears the slot. Unique items are stored as given. Other items are stored as a
    /// new Item carrying only the GUID, the serial id and the count for the current mode.
    /// </summary>
    public void SetToolbarSlot(Item item, int index) {
        if (item == null) {
            items[index].Empty(true);
            return;
        }
        if (item.Unique) {
            items[index].Set(item, false);
        } else {
            int count = 0;
            if (EGame.i.getSettings().toolbarInInventory) {
                count = item.Charges;
            } else {
                count = GetCount(item);
            }
            items[index].Set(new Item() { TangibleGUID = item.TangibleGUID, Charges = count, serialID = item.serialID }, false);
        }
    }

    /// <summary>
    /// Lowers only the toolbar's own charges and always reports success.
    /// </summary>
    public override bool ReduceCharges(int index) {
        items[index].Charges--;
        return true;
    }

    public void ShiftLeft() {
        // From slot 7, +1 gives 8, which wraps to 0.
        SetSelectedSlot((int)Mathf.Repeat(selectedSlot + 1, 8f));
    }

    /// <summary>
    /// Clears the highlight on the old slot's toolbar views, and in mirror mode its inventory
    /// views, before the index changes.
    /// </summary>
    public void SetSelectedSlot(int slot) {
        bool toolbarInInventory = EGame.i.getSettings().toolbarInInventory;
        GameSlot gameSlot = SlotInfo.toolbarSlots[selectedSlot];
        List<ItemSlot> slots = ItemSlot.GetSlots(gameSlot);
        foreach (ItemSlot itemSlot in slots) {
            itemSlot.SetSelected(false);
        }
        if (toolbarInInventory) {
            gameSlot = SlotInfo.inventorySlots[selectedSlot];
            slots = ItemSlot.GetSlots(gameSlot);
            if (slots != null) {
                foreach (ItemSlot itemSlot in slots) {
                    itemSlot.SetSelected(false);
                }
            }
        }
        // Any int is accepted; Repeat maps 10 to 2 and -3 to 5.
        selectedSlot = (int)Mathf.Repeat(slot, 8f);
        this[selectedSlot].Set(items[selectedSlot], false);
        gameSlot = SlotInfo.toolbarSlots[selectedSlot];
        slots = ItemSlot.GetSlots(gameSlot);
        foreach (ItemSlot itemSlot in slots) {
            itemSlot.SetSelected(true);
        }
        if (toolbarInInventory) {
            gameSlot = SlotInfo.inventorySlots[selectedSlot];
            slots = ItemSlot.GetSlots(gameSlot);
            if (slots != null) {
                foreach (ItemSlot itemSlot in slots) {
                    itemSlot.SetSelected(true);
                }
            }
        }
    }

    public void ShiftRight() {
        // From slot 0, -1 wraps to 7.
        SetSelectedSlot((int)Mathf.Repeat(selectedSlot - 1, 8f));
    }

    /// <summary>
    /// Clears every toolbar slot equal to the item, not just the first.
    /// </summary>
    public void ClearToolbarReference(Item item) {
        for (int i = 0; i < items.Length; i++) {
            if (items[i].Equals(item)) {
                items[i].Empty(true);
            }
        }
    }

    /// <summary>
    /// Switching into mirror mode copies the first eight inventory slots over the toolbar.
    /// Switching out keeps the current entries as references.
    /// </summary>
    public void ToolbarSettingsChanged(bool newSetting) {
        if (newSetting) {
            for (int i = 0; i < 8; i++) {
                items[i].Set(inventory[i], false);
            }
        }
        RefreshSelected(newSetting);
    }

    /// <summary>
    /// Does nothing without a UI. In mirror mode only the inventory slot at the selected index is
    /// highlighted. In reference mode, every inventory slot whose item is on the toolbar is
    /// highlighted.
    /// </summary>
    public void RefreshSelected(bool newSetting) {
        GameSlot gameSlot = SlotInfo.inventorySlots[0];
        List<ItemSlot> slots = new List<ItemSlot>();
        if (UIManager.v == null) {
            return;
        }
        for (int i = 0; i < inventory.Count; i++) {
            if (newSetting) {
                gameSlot = SlotInfo.inventorySlots[i];
                slots = ItemSlot.GetSlots(gameSlot);
                if (slots != null) {
                    foreach (ItemSlot itemSlot in slots) {
                        itemSlot.SetSelected(i == selectedSlot);
                    }
                }
            } else {
                gameSlot = SlotInfo.inventorySlots[i];
                slots = ItemSlot.GetSlots(gameSlot);
                if (slots != null) {
                    foreach (ItemSlot itemSlot in slots) {
                        itemSlot.SetSelected(GetToolbarReference(inventory[i]) != -1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each call adds the handlers again, so each call pairs with one OnExit.
    /// </summary>
    public void OnEnter() {
        changeEvent += OnToolbarChange;
        inventory.changeEvent += OnInventoryChange;
    }

    public void OnExit() {
        changeEvent -= OnToolbarChange;
        inventory.changeEvent -= OnInventoryChange;
    }
}
