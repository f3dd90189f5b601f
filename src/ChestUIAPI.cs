/*
 * Connects the UI to chest actions and drives the chest panel. Bind registers the UI callbacks.
 * OpenChest fills the chest slots from a sack and then raises the UI open event. The take-all and
 * close handlers work on the local player's open chest, and CloseChest clears that chest before
 * the UI close event is raised. Both UI events are raised through ThreadEvents.Main, so they run
 * on the main thread whatever thread calls them.
 */
using Coherent.UI.Binding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * Exposes the chest actions to the UI and opens and closes the chest UI.
 * */
public class ChestUIAPI {
    /// <summary>
    /// Must run before the UI can send "closeChest" or "chestTakeAll"; until then those UI actions
    /// reach no handler here.
    /// </summary>
    public static void Bind() {
        UIManager.RegisterEvent("closeChest", OnCloseChest);
        UIManager.RegisterEvent("chestTakeAll", OnChestTakeAll);
    }

    /// <summary>
    /// Moves each chest item into the player's inventory one slot at a time. A slot is emptied only
    /// when its copy was inserted, so items that don't fit stay in the chest.
    /// </summary>
    private static void OnChestTakeAll() {
        if (EGame.i.getLocalPlayer() == null) return;
        if (EGame.i.getLocalPlayer().Container.openChest == null) return;
        Sack chestSack = EGame.i.getLocalPlayer().Container.openChestSack;
        // A sack with no active slots has nothing to take, so the popup is skipped too.
        if(chestSack.activeCount <= 0) return;
        bool anyTaken = false;
        bool allTaken = false;
        // The loop walks every UI chest slot, not just the sack's active count.
        for (int i = 0; i < SlotInfo.chestSlots.Length; i++)
        {
            Item copy = chestSack[i].Copy();
            // Despite its name, allTaken only records that at least one non-empty item was found.
            if(!copy.isEmpty()) allTaken = true;
            if (EGame.i.getLocalPlayer().insertItem(copy, true)) {
                anyTaken = true;
                chestSack[i].Empty(true);
            }
        }
        // The popup shows only when there were items and none of them fit. A partial take, for
        // example two of five items, shows no message.
        if(allTaken && !anyTaken) {
            PopupDialogUI.QuickConfirm("Not enough Space in Player Inventory!", "There was no space to take all the items from the chest!", "OK", null);
        }
    }

    /// <summary>
    /// On a client, plays the open chest's close sound locally before the chest reference is
    /// cleared, because the sound's data comes from that chest.
    /// </summary>
    private static void OnCloseChest() {
        if (gc.net.IsClient) {
            if (EGame.i.getLocalPlayer().Container.openChest != null &&
                EGame.i.getLocalPlayer().Container.openChest.placeable.data.deactivateSound != string.Empty) {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(EGame.i.getLocalPlayer().Container.openChest.placeable.data.deactivateSound), EGame.i.getLocalPlayer().Container.openChest.placeable.GetPosition());
            }
        }
        EGame.i.getLocalPlayer().Container.ClearActiveChest();
    }

    /**
     * Fills the chest slots with the sack's items and opens the chest UI.
     * */
    public static void OpenChest(Sack sack) {
        // With no active slots the UI open event is never raised, so the panel stays closed.
        if(sack.activeCount <= 0) return;
        // Binds at most the smaller of the UI slot count and the sack's active count. For example,
        // with 40 UI slots and 32 active slots, indices 0 to 31 are filled.
        for (int i = 0; i < SlotInfo.chestSlots.Length && i < sack.activeCount; i++)
        {
            GameSlot gameSlot = SlotInfo.chestSlots[i];
            List<ItemSlot> iSlot = ItemSlot.GetSlots(gameSlot);
            if(iSlot != null) {
                Item item = sack[i];

                // Each UI slot for this game slot gets the sack and the item, so moves made in the
                // UI act on the chest's sack.
                foreach (ItemSlot slot in iSlot) {
                    slot.sack = sack;
                    slot.SetItem(item);
                }
            }
        }
        // The UI event is queued on the main thread because OpenChest may be called from
        // elsewhere, such as network handling.
        ThreadEvents.Main(() => {
            UIManager.v.TriggerEvent("OpenChest", sack.activeCount);
        }, null);
    }

    /// <summary>
    /// Clears the local player's active chest right away; only the UI close event waits for the
    /// main thread.
    /// </summary>
    public static void CloseChest(Sack sack) {
        EGame.i.getLocalPlayer().Container.ClearActiveChest();
        ThreadEvents.Main(() => {
            UIManager.v.TriggerEvent("closeChest");
        }, null);
    }

}
