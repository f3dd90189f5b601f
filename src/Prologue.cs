/*
 * Runs a one-time starter quest on the server. The first update hands out knowledge XP, codex
 * lore, a deployable, crafted armor and a crafted tool, and the second update marks the quest
 * complete. Clients return at once, so status counts only server updates. GiveStarterItems works
 * on quest.owner's stats and container. It ends by binding the first two inventory slots to the
 * toolbar unless the settings place the toolbar in the inventory.
 */
using UnityEngine;

[Factory("Quests" , "prologue")]
public class Prologue : QuestScript
{
    int status = 0;

    public Prologue()
    {
    }

    
    public override void OnUpdate(Quest quest)
    {
        if (gc.net.IsClient)
            return;

        // status is 1 on the first server update, which gives the items, and 2 on the next, which
        // completes the quest. Any later call sets Complete again.
        status++;

        if (status == 1)
        {
            GiveStarterItems(quest);
        }

        if (status > 1)
        {
            quest.SetState(QuestState.Complete);
        }
    }

    void GiveStarterItems(Quest quest)
    {
        //Lore items, knowledge gain
        quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial, 11);

        // Each name in this list is inserted below as an Item with one charge.
        string[] itemsToGive = new string[]{
                                              "Bomb Deployable"
                                          };

        // Lore is unlocked page by page: Mount Solitude pages 0–6, Jurassic Brute 0–5 and Creep
        // 0–3. Mind Control and Dissemination get only page 0.
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Mount Solitude"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Mount Solitude"), 1);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Mount Solitude"), 2);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Mount Solitude"), 3);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Mount Solitude"), 4);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Mount Solitude"), 5);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Mount Solitude"), 6);

        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Mind Control"), 0);

        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Dissemination"), 0);

        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Jurassic Brute"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Jurassic Brute"), 1);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Jurassic Brute"), 2);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Jurassic Brute"), 3);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Jurassic Brute"), 4);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Jurassic Brute"), 5);

        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Creep"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Creep"), 1);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Creep"), 2);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore Creep"), 3);

        
        for (int i = 0; i < itemsToGive.Length; i++)
        {
            quest.owner.Container.inventory.Insert(new Item() { TangibleGUID = itemsToGive[i], Charges = 1 }, true, true);
        }

        //gear
        SchematicData data = EGame.i.getDatabase().getTangible<SchematicData>("PlayerArmorSchematic");
        // The armor schematic's result name selects the tangible to craft. If that lookup returns
        // null, the failure is logged and gear slot 0 is left untouched.
        TangibleData craftable = EGame.i.getDatabase().getTangible<TangibleData>(data.result);

        if (craftable != null)
        {
            // The crafted armor goes straight into gear slot 0 rather than into the inventory.
            Item json = craftable.craftItem(1, data , quest.owner.Container.inventory);
            quest.owner.Container.gear[0].Set(json, false);
        }
        else
        {
            Debug.Log("Couldn't find tangible named " + data.result);
        }

        //tools
        SchematicData data2 = EGame.i.getDatabase().getTangible<SchematicData>("SmartDeployerSchematic");
        // The tool is looked up the same way, but the crafted result is inserted into the
        // inventory. A null result is logged as an error instead.
        TangibleData craftable2 = EGame.i.getDatabase().getTangible<TangibleData>(data2.result);

        if (craftable2 != null)
        {
            Item json2 = craftable2.craftItem(1, data2 , quest.owner.Container.inventory);
            quest.owner.Container.inventory.Insert(json2, true, true);
        }
        else
        {
            Debug.LogError("couldn't find craftable " + data2.result);
        }

        if (!EGame.i.getSettings().toolbarInInventory)
        {
            // Inventory slots 0 and 1 are bound to toolbar slots 0 and 1, in that order.
            quest.owner.Container.toolbar.SetToolbarSlot(quest.owner.Container.inventory[0], 0);
            quest.owner.Container.toolbar.SetToolbarSlot(quest.owner.Container.inventory[1], 1);
        }
    }

}
