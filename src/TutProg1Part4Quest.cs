/*
 * Drives a tutorial step as a server-side phase machine (0 to 8) whose current phase is kept in
 * the quest's customData under "CompletedPhase". OnUpdate and OnGameEvent advance the phase from
 * several triggers: the owner's position, activating the chest, receiving the resources and
 * schematic, learning the schematic, receiving the weapon, then holding it while it sits in the
 * toolbar. Every change goes through UpdatePhase, which sends the value as one byte that
 * OnReceiveMessage applies on clients. SetDoorsForState and SetGoalsForState then redraw the chest
 * door power and goal text from the phase. PutItemsInChest and FailsafeCheck top up the schematic
 * and resources so the player cannot end up short of materials.
 */
using System;
using UnityEngine;
using Lidgren.Network;

/// <summary>
/// Coordinates the fourth Tutorial objectives:
/// 1. Make use of the Chest resources
/// 2. Use the resources to activate your Matter Transport Core
/// 3. Learn the schematics for a New Weapon and Craft it
/// 4. Equipping your new weapon
/// </summary>

[FactoryAttribute("Quests", "TutProg1Part4Quest")]
public class TutProg1Part4Quest : QuestScript
{
    /// <summary>
    /// Filled by Setup from the database; a null result fails and aborts the quest before the fake
    /// hopper slots are created.
    /// </summary>
    SchematicData schemData;
    /// <summary>
    /// Set when the schematic item is activated, or on load when the owner's schematic list already
    /// holds it; lets phase 4 move to 5 and stops FailsafeCheck from handing out another schematic.
    /// </summary>
    bool learnedSchem = false;
    /// <summary>
    /// Scratch value: each event case assigns it from the parameter before reading it, so nothing
    /// carries over between events.
    /// </summary>
    Item tempItem;
    /// <summary>
    /// Result of the last ReceivedItem check, from 0 to resources.Length + 1 (3), shown as
    /// "Gathered n/3" in phase 3.
    /// </summary>
    int itemsTakenFromChest = 0;
    /// <summary>
    /// Both this and holdingWeapon must be true on a HeldItem event to finish the quest; this one
    /// is only set by a ToolbarSet event in phases 7 to 8, and neither is stored in customData.
    /// </summary>
    bool weaponInToolbar = false;
    bool holdingWeapon = false;
    /// <summary>
    /// Refreshes still owed after OnLoaded; each timer-driven refresh in OnUpdate uses one and
    /// refills the chest while the phase is below 4.
    /// </summary>
    int reloadChecks = 0;

    /// <summary>
    /// Chest tile: activations and markers within distance 2 of this point count as the chest, and
    /// PutItemsInChest and FailsafeCheck look the chest up here.
    /// </summary>
    Point chestLocation = new Point(238, 31);
    bool handledChest = true;
    /// <summary>
    /// Once expired, OnUpdate rebroadcasts the phase and redraws doors and goals even when nothing
    /// changed.
    /// </summary>
    Timer stateTimer = new Timer(3);
    /// <summary>
    /// Throttles FailsafeCheck so its inventory top-up runs once per expiry rather than on every
    /// update.
    /// </summary>
    Timer failsafeTimer = new Timer(15);
    /// <summary>
    /// Backed by customData rather than a field, so it is the value restored on load and the one
    /// OnReceiveMessage overwrites on clients; p starts at 0 before the lookup.
    /// </summary>
    int CompletedPhase
    {
        get
        {
            int p = 0;
            customData.get("CompletedPhase", out p);
            return p;
        }
        set { customData.set("CompletedPhase", value); }
    }

    string schematicGUID = "ffff90d2-744e-48c7-8b7d-b3970383d37c";
    string weaponGUID = "ffff02a0-2472-4a6e-85ef-818d7c7f5dfb";
    /// <summary>
    /// Parallel by index with amountRequired, amountGathered and fakeHopper: resource i needs
    /// amountRequired[i] charges, 5 of the first and 15 of the second.
    /// </summary>
    string[] resources = new string[] {"ffffeff1-3eb4-421a-8e74-f7a4da14a7f4", //Fiber
                                        "ffff4265-c384-4d4c-80f1-7ff96b5fc667"//Complx Resource
    };
    int[] amountRequired = new int[] { 5, 15 };
    int[] amountGathered = new int[2];
    /// <summary>
    /// Mirrors what the crafting hopper holds, through the CraftHopperAdded and CraftHopperRemoved
    /// events, so FailsafeCheck counts those charges as still owned.
    /// </summary>
    Item[] fakeHopper = new Item[2];

    void Setup(Quest quest)
    {
        schemData = EGame.i.getDatabase().getTangible<SchematicData>(schematicGUID);
        if (schemData == null)
        {
            UnityEngine.Debug.LogError("Missing Schematic" + schematicGUID);

            //So as not to break the quest, abort it if it fails setup
            quest.SetState(QuestState.Failed);
            // Returning here also skips creating the fake hopper slots.
            quest.owner.Stats.quests.AbortQuest(quest, true);
            return;
        }

        // Each slot needs a real Item because the hopper events and GetFakeHopperCharges read
        // isEmpty, TangibleGUID and Charges on every slot.
        for (int i = 0; i < fakeHopper.Length; i++)
        {
            fakeHopper[i] = new Item();
        }
    }

    /// <summary>
    /// Called when the quest is newly added, and still has its default settings.
    /// </summary>
    public override void OnAdded(Quest quest)
    {
        // Runs before the client check, so the door is powered on clients as well as the server.
        quest.PowerPlaceable("PowerDoor1Dhole");
        if (gc.net.IsClient)
            return;

        Setup(quest);
    }

    /// <summary>
    /// Called after the quest is loaded after having settings from the database and save system.
    /// </summary>
    public override void OnLoaded(Quest quest)
    {
        quest.PowerPlaceable("PowerDoor1Dhole");
        if (gc.net.IsClient)
            return;

        Setup(quest);
        // Moves the owner before doors and goals are redrawn for the restored phase.
        ReloadRecovery(quest);

        SetDoorsForState(quest);
        SetGoalsForState(quest);

        // The next three refreshes in OnUpdate refill the chest while the phase is below 4, in
        // case it was not stocked when the quest loaded.
        reloadChecks = 3;

        if (quest.owner.Container.schematicList.ContainsGUID(schematicGUID))
        {
            learnedSchem = true;
        }
    }

    public override void OnUpdate(Quest quest)
    {
        base.OnUpdate(quest);
        if (gc.net.IsClient)
            return;

        // Taken before the switch, so a change made in this update forces the refresh block below.
        int oldPhase = CompletedPhase;

        switch (CompletedPhase)
        {
            // Phase 0 stocks the chest once and moves to 1.
            case 0:
                PutItemsInChest(quest);
                UpdatePhase(quest, 1);
                break;
            // Phases 1 and 2 flip on every update by x position, in a window around the chest at x
            // 238: x 238 gives 2 (goal 0 shown done), and x 250 sends it back to 1.
            case 1:
            case 2:
                if (quest.owner.pos.x > 235 && quest.owner.pos.x < 241)
                    UpdatePhase(quest, 2);
                else
                    UpdatePhase(quest, 1);
                break;
            // Phase 3 only advances through ReceivedItem; here it just runs the failsafe.
            case 3:
                FailsafeCheck(quest);
                break;
            case 4:
                if (learnedSchem)
                    UpdatePhase(quest, 5);
                FailsafeCheck(quest);
                break;
            // Same flipping for phases 5 and 6 with the window 239 to 245. Phase 6 is left only
            // when the weapon is received (phase 7), which this switch does not handle.
            case 5:
            case 6:
                if (quest.owner.pos.x > 239 && quest.owner.pos.x < 245)
                    UpdatePhase(quest, 6);
                else
                    UpdatePhase(quest, 5);
                FailsafeCheck(quest);
                break;
        }

        // UpdatePhase with the unchanged value resends it, so a client that missed a message
        // catches up within one timer period.
        if (CompletedPhase == 0 || oldPhase != CompletedPhase || stateTimer.expired())
        {
            UpdatePhase(quest, CompletedPhase);
            SetDoorsForState(quest);
            SetGoalsForState(quest);
            stateTimer.reset();

            if (reloadChecks > 0)
            {
                reloadChecks -= 1;
                if (CompletedPhase < 4)
                    PutItemsInChest(quest);
            }
        }
    }

    /// <summary>
    /// Markers count only in phases 1 to 2 (within distance 2 of the chest) and phase 5 (the
    /// PowerNode1Dhole placeable); everything else returns false.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker)
    {
        switch (CompletedPhase)
        {
            case 1:
            case 2:
                if (Vector2.Distance(marker.GetPosition(), new Vector2(chestLocation.x, chestLocation.y)) < 2)
                    return true;
                break;
            case 5:
                if (quest.CheckPlaceable(marker, "PowerNode1Dhole"))
                    return true;
                break;
        }

        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, System.Object parameter)
    {
        switch (evt)
        {
            case QuestGameEvent.ActivatedPlaceable:
                { 
                    // Activating any placeable during the reload window also refills the chest.
                    if (reloadChecks > 0 && CompletedPhase < 4)
                    {
                        PutItemsInChest(quest);
                    }

                    // Before phase 3, activating a placeable within 2 of the chest jumps straight
                    // to 3, even from phase 1: with the chest at (238, 31), an activation at (239,
                    // 31) has distance 1 and counts.
                    if (CompletedPhase < 3)
                    {
                        Placeable placeable = parameter as Placeable;
                        if (Vector2.Distance(new Vector2(chestLocation.x, chestLocation.y), placeable.GetPosition()) < 2)
                        {
                            UpdatePhase(quest, 3);
                            SetDoorsForState(quest);
                            SetGoalsForState(quest);
                        }
                    }
                }
                break;
            case QuestGameEvent.HeldItem:
                {
                    // holdingWeapon follows only the latest held item, so switching to anything
                    // else clears it.
                    tempItem = parameter as Item;

                    if (!tempItem.isEmpty() && tempItem.getTangibleData().guid == weaponGUID)
                    {
                        holdingWeapon = true;
                    }
                    else
                    {
                        holdingWeapon = false;
                    }

                    // Because weaponInToolbar is only set in phases 7 to 8, this completion cannot
                    // happen earlier; it sets phase 8, completes the quest and marks it for
                    // removal.
                    if (weaponInToolbar && holdingWeapon)
                    {
                        UpdatePhase(quest, 8);
                        quest.SetState(QuestState.Complete);
                        quest.markToRemove = true;
                    }
                    if (CompletedPhase > 7)
                    {
                        SetDoorsForState(quest);
                        SetGoalsForState(quest);
                    }
                }
                break;
            case QuestGameEvent.ToolbarSet:
                {
                    // Toolbar changes outside phases 7 to 8 are ignored, and weaponInToolbar is
                    // never cleared here once set.
                    if (CompletedPhase >= 7 && CompletedPhase <= 8)
                    {
                        tempItem = parameter as Item;

                        if (!tempItem.isEmpty() && tempItem.getTangibleData().guid == weaponGUID)
                        {
                            weaponInToolbar = true;
                        }
                        SetDoorsForState(quest);
                        SetGoalsForState(quest);
                    }
                }
                break;
            case QuestGameEvent.ReceivedItem:
                {
                    tempItem = parameter as Item;
                    if (tempItem.isEmpty()) break;

                    // Each resource counts if the item just received is that resource or the
                    // inventory already holds the required amount; the schematic counts if
                    // received, held or learned. Example: receiving the first resource while
                    // holding 15 of the second and with the schematic learned gives 1 + 1 + 1 = 3,
                    // which reaches resources.Length + 1 and sets phase 4.
                    if (CompletedPhase < 4)
                    {
                        int tmp = 0;
                        for (int i = 0; i < resources.Length; i++)
                        {
                            if (tempItem.TangibleGUID == resources[i] || quest.owner.Container.inventory.getTotal(resources[i]) >= amountRequired[i])
                            {
                                tmp += 1;
                            }

                        }
                        if (tempItem.TangibleGUID == schematicGUID || quest.owner.Container.inventory.getTotal(schematicGUID) > 0 || quest.owner.Container.schematicList.ContainsGUID(schematicGUID))
                        {
                            tmp += 1;
                        }

                        itemsTakenFromChest = tmp;
                        if (itemsTakenFromChest >= resources.Length + 1)
                        {
                            UpdatePhase(quest, 4);
                        }
                        SetDoorsForState(quest);
                        SetGoalsForState(quest);
                    }
                    // Runs after the block above in the same event, so a phase just raised to 4 is
                    // checked here too; receiving the weapon in phases 4 to 6 moves to phase 7.
                    if (CompletedPhase >= 4 && CompletedPhase < 7)
                    {
                        tempItem = parameter as Item;
                        if (!tempItem.isEmpty() && tempItem.getTangibleData().guid == weaponGUID)
                        {
                            UpdatePhase(quest, 7);
                        }
                        SetDoorsForState(quest);
                        SetGoalsForState(quest);
                    }
                }
                break;
            case QuestGameEvent.ActivatedItem:
                {
                    tempItem = parameter as Item;
                    // A null item returns from the whole method rather than breaking out of the
                    // switch.
                    if (tempItem == null) return;

                    if (tempItem.TangibleGUID == schematicGUID)
                    {
                        learnedSchem = true;
                    }
                } 
                break;
            // Records the added item in the first empty slot; with both slots filled, a further
            // add is not recorded. The loop bound resources.Length equals fakeHopper.Length (2).
            case QuestGameEvent.CraftHopperAdded:
                tempItem = parameter as Item;
                for (int i = 0; i < resources.Length; i++)
                {
                    if (fakeHopper[i].isEmpty())
                    {
                        fakeHopper[i].Set(tempItem, false);
                        break;
                    }
                }
                break;
            // Clears only the first slot whose GUID and Charges both match the removed item
            // exactly.
            case QuestGameEvent.CraftHopperRemoved:
                tempItem = parameter as Item;
                for (int i = 0; i < resources.Length; i++)
                {
                    if (fakeHopper[i].TangibleGUID == tempItem.TangibleGUID && fakeHopper[i].Charges == tempItem.Charges)
                    {
                        fakeHopper[i].Empty(true);
                        break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The chest door is powered only in phases 1 to 2 and unpowered in every other phase.
    /// </summary>
    void SetDoorsForState(Quest quest)
    {
        if (CompletedPhase >= 1 && CompletedPhase < 3)
            quest.PowerPlaceable("PowerDoor1Dchest");
        else
            quest.UnPowerPlaceable("PowerDoor1Dchest");
    }

    /// <summary>
    /// Each phase writes all three goal slots, with "" for unused ones, so text from an earlier
    /// phase does not linger; phase 0 leaves the goals unchanged.
    /// </summary>
    void SetGoalsForState(Quest quest)
    {
        switch (CompletedPhase)
        {
            case 1:
                quest.SetGoalInfo(0, "Make use of the Schematics and Resources in the chest", false);
                quest.SetGoalInfo(1, "Take Schematics and Resources", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 2:
                quest.SetGoalInfo(0, "Make use of the Schematics and Resources in the chest", true);
                quest.SetGoalInfo(1, "Take Schematics and Resources", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 3:
                quest.SetGoalInfo(0, "Make use of the Schematics and Resources in the chest", true);
                quest.SetGoalInfo(1, "Take Schematics and Resources", true);
                quest.SetGoalInfo(2, "Gathered " + itemsTakenFromChest + "/" + (resources.Length + 1), false);
                break;
            case 4:
                quest.SetGoalInfo(0, "Gathered " + (resources.Length + 1) + "/" + (resources.Length + 1), true);
                quest.SetGoalInfo(1, "Activate the MTC to the North of the Landing Platform", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 5:
                quest.SetGoalInfo(0, "Return to the Landing Platform", false);
                quest.SetGoalInfo(1, "Activate the nearby Node", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 6:
                quest.SetGoalInfo(0, "Node is online", false);
                quest.SetGoalInfo(1, "Media Story available", false);
                quest.SetGoalInfo(2, "If you have any schematics, make sure you pull one out of the craft window", false);
                break;
            case 7:
                quest.SetGoalInfo(0, "Equip the Fabricate in toolbar", weaponInToolbar);
                quest.SetGoalInfo(1, "Pull out the Fabricate and point it towards your target", false);
                quest.SetGoalInfo(2, "Hold down fire to shoot", false);
                break;
            case 8:
                quest.SetGoalInfo(0, "Equip the Fabricate in toolbar", weaponInToolbar);
                quest.SetGoalInfo(1, "Pull out the Fabricate and point it towards your target", true);
                quest.SetGoalInfo(2, "Head to Landing Platform and check MTC", false);
                break;
        }
    }

    /// <summary>
    /// Stocks only the shortfall, counting what the player already carries: the first resource
    /// needs 5, so with 1 in the chest and 2 in the inventory it inserts 2. The schematic is added
    /// only when neither chest nor inventory has one and it is not learned. Does nothing from phase
    /// 4 on.
    /// </summary>
    void PutItemsInChest(Quest quest)
    {
        if (CompletedPhase >= 4)
            return;

        Placeable placeable = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
        if (placeable == null)
        {
            UnityEngine.Debug.LogError("Failed to find Chest at " + chestLocation);
            return;
        }

        Chest chest;
        Item item;
        int tmp = 0;
        // A placeable with no script skips stocking without logging.
        if (placeable != null && placeable.script != null)
        {
            chest = (Chest)placeable.script;

            tmp = chest.sack.getTotal(schematicGUID) + quest.owner.Container.inventory.getTotal(schematicGUID);

            if (tmp == 0 && !quest.owner.Container.schematicList.ContainsGUID(schematicGUID))
            {
                item = new Item();
                item.TangibleGUID = schematicGUID;
                item.Charges = 1;
                chest.sack.Insert(item, true, true);
            }

            for (int i = 0; i < resources.Length; i++)
            {
                tmp = amountRequired[i] - (chest.sack.getTotal(resources[i]) + quest.owner.Container.inventory.getTotal(resources[i]));
                if (tmp > 0)
                {
                    item = new Item();
                    item.TangibleGUID = resources[i];
                    item.Charges = tmp;
                    chest.sack.Insert(item, true, true);
                }
            }
        }
    }

    /// Remembers data, and shares it with the other players
    void UpdatePhase(Quest quest, int newState)
    {
        // customData is written on every side; only the server also sends the byte, which holds
        // every phase from 0 to 8.
        CompletedPhase = newState;

        //Tell everyone of the new state
        if (gc.net.IsServer)
        {
            NetOutgoingMessage msg = gc.net.CreateMessage((byte)0);
            msg.Write((byte)newState);
            quest.SendMessage(msg, true);
        }
    }

    /// <summary>
    /// Called on the client if the server has a quest message.
    /// </summary>
    public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
    {
        // Reads exactly the single byte UpdatePhase writes after the message type.
        byte state = msg.ReadByte();
        CompletedPhase = state;
    }

    /// <summary>
    /// Validate a schematic that is being crafted. Return true to accept crafting.
    /// </summary>
    public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
    {
        // Only the quest's schematic may be crafted; any other is refused with a warning banner,
        // whatever the count.
        if (data.guid == schematicGUID)
        {
            return true;
        }

        BannerTextUIAPI.AddWarningBannerText("You aren't going to learn anything more from this workbench.");
        return false;
    }

    /// <summary>
    /// On load the owner is always returned to LandingPlat, whatever the phase.
    /// </summary>
    void ReloadRecovery(Quest quest)
    {
        string locationName = "LandingPlat";
        quest.MoveOwnerTo("Tutorial1_Dungeon", locationName);
    }

    /// <summary>
    /// Unlike PutItemsInChest, puts the shortfall straight into the owner's inventory and counts
    /// inventory, chest and fake hopper together. Example: the second resource needs 15; with 4 in
    /// the inventory, 0 in the chest and 6 in the hopper, amountGathered is 10 and 5 are inserted.
    /// Called in phases 3 to 6.
    /// </summary>
    void FailsafeCheck(Quest quest)
    {
        if (!failsafeTimer.expired())
            return;

        failsafeTimer.reset();
        Placeable placeable = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
        if (placeable == null || placeable.script == null)
        {
            UnityEngine.Debug.LogError("Failed to find Chest at " + chestLocation);
            return;
        }

        Chest chest = (Chest)placeable.script;
        // A fresh schematic is given only if it is not learned and none is left in chest or
        // inventory.
        if (!learnedSchem && chest.sack.getTotal(schematicGUID) == 0 && quest.owner.Container.inventory.getTotal(schematicGUID) == 0)
        {
            quest.owner.Container.inventory.Insert(new Item(){TangibleGUID = schematicGUID, Charges = 1}, true, true);
        }

        for (int i = 0; i < resources.Length; i++)
        {
            amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) + chest.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);
            if (amountGathered[i] < amountRequired[i])
            {
                quest.owner.Container.inventory.Insert(new Item() { TangibleGUID = resources[i], Charges = amountRequired[i] - amountGathered[i] }, true, true);
            }
        }
    }

    /// <summary>
    /// Returns the charges of the first slot with a matching GUID, or 0 when none matches.
    /// </summary>
    int GetFakeHopperCharges(string guid)
    {
        for (int i = 0; i < fakeHopper.Length; i++)
        {
            if (fakeHopper[i].TangibleGUID == guid)
                return fakeHopper[i].Charges;
        }
        return 0;
    }
}
