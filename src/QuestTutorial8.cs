/*
 * Runs a crafting tutorial step whose goal, kept in customData, rises from 0 to 6 as game events
 * arrive. On the server, GoalSwitch runs on add and on each update. It stocks the chest at
 * chestLocation once and powers placeables by goal. FailsafeCheck then periodically tops up the
 * two materials when inventory, chest and a local two-slot mirror of the craft hopper together
 * fall short. OnGameEvent fills that mirror and raises the goal through SetLastGoal, which stores
 * each change and sends it as a byte that OnReceiveMessage copies. Goal 6 completes the quest and
 * grants tutorial XP.
 */
using UnityEngine;

[FactoryAttribute("Quests", "TutorialQuest_8")]
public class QuestTutorial8 : QuestScript {
    private enum Goal {
        StartTutorial = 0,
        FindChest = 1,
        OpenedChest = 2,
        GatheredMaterials = 3,
        OpenedCraft = 4,
        CraftedItem = 5,
        HeldCraftedItem = 6
    }

    private bool forceGoalUpdate = false;
    /// <summary>
    /// Set only when PutItemsInChest finds the chest. It is kept as a field, not in customData.
    /// </summary>
    private bool handledChest = false;
    /// <summary>
    /// The only schematic that OnValidateCraft allows. Its data.result is the item that the
    /// HeldItem event waits for.
    /// </summary>
    private string schematicGUID = "c64f53ed-3233-4bb7-8fa0-d1d098c93180";
    private Point chestLocation = new Point(238,31);
    /// <summary>
    /// Index i of resources, fakeHopper, amountRequired and amountGathered all refer to the same
    /// material. For example, index 1 needs 15.
    /// </summary>
    private string[] resources = new string[]{
        "52b80b37-5c6c-4af3-b4b0-a59a8c6d8418",
        "52b80b37-5c6c-4af3-b4b0-a59a8c6d841c"
    };

    /// <summary>
    /// Records items the player put in the craft hopper, filled and emptied by the CraftHopper
    /// events. FailsafeCheck uses it to count materials held in neither the inventory nor the
    /// chest.
    /// </summary>
    private Item[] fakeHopper = new Item[]{
        null,
        null,
    };

    private int[] amountRequired = new int[]{
        5,
        15
    };

    private int[] amountGathered = new int[]{
        0,
        0
    };

    /// <summary>
    /// FailsafeCheck proceeds only after this timer reports expired. It is set to 100000 once the
    /// materials are found sufficient. failsafeCount counts checks that found a shortfall.
    /// </summary>
    private Timer failsafeTimer = new Timer(5);
    private int failsafeCount = 0;

    public int lastGoalCompleted {
        get {
            int rtn = 0;
            customData.get<int>("lastGoalCompleted",out rtn);
            return rtn;
        }
        set { customData.set("lastGoalCompleted",value); }
    }

    public override void OnAdded(Quest quest) {
        if(gc.net.IsClient)
            return;

        GoalSwitch(quest);
    }

    public override void OnLoaded(Quest quest) {
        if(gc.net.IsClient)
            return;

        ReloadRecovery(quest);
        forceGoalUpdate = true;
    }

    /// <summary>
    /// Goals 0 to 2 mark anything within 2 units of the chest, and goals 3 and 4 mark one specific
    /// placeable. In both cases the marker must also be more than 4 units from the owner.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker) {
        switch(lastGoalCompleted){
        case 0:
        case 1:
        case 2:
            if(Vector2.Distance(marker.GetPosition(),new Vector2(chestLocation.x,chestLocation.y)) < 2 && Vector2.Distance(marker.GetPosition(),quest.owner.pos) > 4)
                return true;
            else return false;
        case 3:
        case 4:
            if(quest.CheckPlaceable(marker,"c64f53ed-3233-4bb7-8fa0-d1d098c93227") && Vector2.Distance(marker.GetPosition(),quest.owner.pos) > 4)
                return true;
            else return false;
        }

        return false;
    }

    public override void OnUpdate(Quest quest) {
        if(quest.owner.currentWorld == null || quest.owner.currentWorld.worldID <= 3)
            return;

        if(gc.net.IsClient)
            return;

        GoalSwitch(quest);
        // Runs after GoalSwitch so that it sees handledChest and the goal as just updated.
        FailsafeCheck(quest);
        if(quest.owner.health < quest.owner.maxHealth * 0.75f) {
            quest.owner.ApplyEffect("2de6e1c4-2b79-49d2-b8cd-f888c4cb45da",quest.owner);
        }
    }

    public override bool OnValidateCraft(Quest quest, SchematicData data, int count) {
        // Only the tutorial's own schematic passes; any other is refused with a banner.
        if(data.guid == schematicGUID)
            return true; 

        BannerTextUIAPI.AddWarningBannerText("This Item Is Locked Until A Future Tutorial");
        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter) {
        Item item;
        int currCount = 0;
        SchematicData data;
        switch(evt) {
        case QuestGameEvent.ActivatedPlaceable:
            // Below goal 2, activating anything within 2 units of the chest counts as opening it.
            if(lastGoalCompleted < 2) {
                Placeable placed = parameter as Placeable;
                if(Vector2.Distance(new Vector2(chestLocation.x,chestLocation.y),placed.GetPosition()) < 2) {
                    Debug.Log("Opened Chest");
                    SetLastGoal(quest,2);
                    forceGoalUpdate = true;
                }
            }
            break;
        case QuestGameEvent.ReceivedItem:
            item = parameter as Item;
            if(item == null || item.isEmpty())
                break;
            // A material counts if the received item alone carries enough charges, or if the
            // inventory total reaches the requirement. For example, receiving 15 of the second
            // material while holding 5 of the first gives a count of 2. That sets goal 3 and the
            // failsafe timer to 100000.
            if(lastGoalCompleted < 3) {
                for(int i = 0;i < resources.Length; i++) {
                    if((item.TangibleGUID == resources[i] && item.Charges >= amountRequired[i]) || quest.owner.Container.inventory.getTotal(resources[i]) >= amountRequired[i]) {
                        currCount++;
                    }
                }

                if(currCount >= resources.Length) {
                    SetLastGoal(quest,3);
                    forceGoalUpdate = true;
                    failsafeTimer.set(100000);
                }
            }
            // This runs in the same call even right after goal 3 is set. It reads only the
            // schematic record looked up by schematicGUID; the received item is not compared here.
            if(lastGoalCompleted < 5) {
                data = EGame.i.getDatabase().getTangible<SchematicData>(schematicGUID);
                if(data != null && data.result == schematicGUID) {
                    SetLastGoal(quest,5);
                    forceGoalUpdate = true;
                }
            }
            break;
        case QuestGameEvent.HeldItem:
            item = parameter as Item;
            if(item == null || item.isEmpty())
                break;

            data = EGame.i.getDatabase().getTangible<SchematicData>(schematicGUID);
            // Holding the schematic's result below goal 6 sets goal 6, and the next GoalSwitch
            // completes the quest.
            if(data != null && item.TangibleGUID == data.result && lastGoalCompleted < 6) {
                SetLastGoal(quest,6);
                forceGoalUpdate = true;
            }
            break;
        case QuestGameEvent.CraftHopperAdded:
            item = parameter as Item;
            // A null slot gets a new Item copying the GUID and charges, and the loop continues. An
            // existing empty slot is refilled with Set, and the loop stops. Occupied slots are
            // skipped.
            for(int i = 0;i < resources.Length;++i) {
                if(fakeHopper[i] == null) {
                    fakeHopper[i] = new Item {
                        TangibleGUID = item.TangibleGUID,
                        Charges = item.Charges
                    };
                } else if(fakeHopper[i].isEmpty()) {
                    fakeHopper[i].Set(item);
                    break;
                }
            }
            break;
        case QuestGameEvent.CraftHopperRemoved:
            item = parameter as Item;
            // Empties the first slot whose GUID and charge count both equal the removed item's. A
            // removed item with a different charge count matches no slot.
            for(int i = 0;i < resources.Length;++i) {
                if(fakeHopper[i] == null)
                    continue;

                if(fakeHopper[i].TangibleGUID == item.TangibleGUID && fakeHopper[i].Charges == item.Charges) {
                    fakeHopper[i].Empty();
                    break;
                }
            }
            break;
        }
    }

    private void GoalSwitch(Quest quest) {
        // As in the other steps, a forced update sets lastState to -1 so that the goal list is
        // redrawn. Before the switch, the chest is stocked while handledChest is false and the
        // goal is below 3. Because handledChest is set only when the chest is found, a missing
        // chest is retried on every update.
        int lastState = lastGoalCompleted;
        if(forceGoalUpdate) {
            if(quest.owner.currentWorld != null && quest.owner.currentWorld.name != "character_creation") {
                forceGoalUpdate = false;
                lastState = -1;
            }
        }
        // Make Sure Chest Has Correct Amounts
        if(!handledChest && quest.owner.currentWorld != null && quest.owner.currentWorld.name != "character_creation" && lastGoalCompleted < 3)
            PutItemsInChest(quest);

        // Goals 0 and 1 normalise to 1 and switch off the ...80 and ...81 placeables that
        // QuestTutorial7 powers. The ...82 placeable stays powered only while the owner is left of
        // x 224.
        switch((Goal)lastGoalCompleted) {
        case Goal.StartTutorial:
        case Goal.FindChest:
            SetLastGoal(quest,1);
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93280");
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93281");
            if(quest.owner.pos.x < 224) {
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93282");
            } else {
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93282");
            }
            break;
        }

        // Goals 0 and 1 power the ...43 placeable, and goal 2 unpowers it on its redraw. A row is
        // ticked once the goal reaches the one named there.
        if(lastState != lastGoalCompleted) {
            quest.SetGoalInfo(0,"Find The Tutorial Chest And Open It",lastGoalCompleted >= (int)Goal.OpenedChest);
            quest.SetGoalInfo(1,"Click On The Correct Items To Move To Your Crafting Table",lastGoalCompleted >= (int)Goal.GatheredMaterials);
            quest.SetGoalInfo(2,"Open Your Character Menu And Click On Craft",lastGoalCompleted >= (int)Goal.OpenedCraft);
            quest.SetGoalInfo(3,"Make Sure You Have Required Amount Of Materials In The Table",lastGoalCompleted >= (int)Goal.CraftedItem);
            quest.SetGoalInfo(4,"Click On The New Item In The Craft Window Until It's Done",lastGoalCompleted >= (int)Goal.HeldCraftedItem);
            switch((Goal)lastGoalCompleted) {
            case Goal.StartTutorial:
            case Goal.FindChest:
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93243");
                break;
            case Goal.OpenedChest:
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93243");
                break;
            case Goal.HeldCraftedItem:
                // End Of Quest, Notify Server
                quest.SetState(QuestState.Complete);
                quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial,1);
                break;
            }
        }
    }

    /// <summary>
    /// Stores the goal, then on the server sends it as one byte. Goals 0 to 6 fit.
    /// </summary>
    private void SetLastGoal(Quest quest,int newState) {
        lastGoalCompleted = newState;
        if(gc.net.IsServer) {
            var msg = gc.net.CreateMessage();
            msg.Write((byte)(newState));
            quest.SendMessage(msg);
        }
    }

    /// <summary>
    /// Stores the received byte as the goal, with no range or order check.
    /// </summary>
    public override void OnReceiveMessage(Quest quest, Lidgren.Network.NetIncomingMessage msg) {
        byte state = msg.ReadByte();
        lastGoalCompleted = state;
    }

    private void ReloadRecovery(Quest quest) {
        // Move The Player To The Start Of The Goal
        string spawnSpot = "Sally_8";
        
        // Every goal returns the owner to Sally_8 in Starting_Area.
        quest.MoveOwnerTo("Starting_Area",spawnSpot);
    }

    /// <summary>
    /// Returns without setting handledChest if the owner has no EOSWorld or no chest stands at
    /// chestLocation. Below goal 2 the full required amount is inserted whatever the chest already
    /// holds. From goal 2 on, only the shortfall across chest and inventory is inserted. For
    /// example, a requirement of 15 with 4 in the chest and 6 in the inventory inserts 5; a result
    /// of zero or less inserts nothing. The script is cast to Chest.
    /// </summary>
    private void PutItemsInChest(Quest quest) {
        if(quest.owner.EOSWorld == null)
            return;

        var chest = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
        if(chest == null) {
            Debug.LogError("Missing Chest At Loc " + this.chestLocation);
            return;
        }
        handledChest = true;
        if(chest != null && chest.script != null) {
            Chest t = (Chest)chest.script;
            for(int i = 0;i < resources.Length;i++) {
                // Check All Containers For Total Count
                int amt = 0;
                if(lastGoalCompleted >= 2)
                    amt = amountRequired[i] - (t.sack.getTotal(resources[i]) + quest.owner.Container.inventory.getTotal(resources[i]));
                else
                    amt = amountRequired[i];
                Debug.Log("Need " + resources[i] + " Amount " + amt + " Inventory " + quest.owner.Container.inventory.getTotal(resources[i]) + " Chest " + t.sack.getTotal(resources[i]));

                if(amt > 0) {
                    Item item = new Item {
                        TangibleGUID = resources[i],
                        Charges = amt
                    };
                    t.sack.Insert(item,true);
                }
            }
        }
    }

    /// <summary>
    /// Continues only once the chest was stocked or goal 3 is reached, and only when the timer has
    /// expired, after which the timer is reset. If every material meets its requirement across
    /// inventory, chest and fakeHopper, the timer is set to 100000 and failsafeCount is left
    /// unchanged.
    /// </summary>
    private void FailsafeCheck(Quest quest) {
        if(quest.owner.EOSWorld == null)
            return;

        if(!handledChest && lastGoalCompleted < 3)
            return;

        if(!failsafeTimer.expired())
            return;
        failsafeTimer.reset();

        var chest = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
        if(chest == null || chest.script == null) {
            Debug.LogError("Missing Chest At Loc " + this.chestLocation);
            return;
        }
        var c = (Chest)chest.script;
        int cnt = 0;
        for(int i = 0;i < resources.Length;i++) {
            amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) + c.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);
            if(amountGathered[i] >= amountRequired[i])
                cnt++;
        }
        if(cnt >= resources.Length) {
            failsafeTimer.set(100000);
            return;
        }
        // Tops up on every fourth check that finds a shortfall, and these checks need not be
        // consecutive. Goal 5 and above skip the top-up.
        failsafeCount++;
        if(failsafeCount < 4)
            return;
        failsafeCount = 0;
        if(lastGoalCompleted >= 5) // They Already Gathered They Materials, They Just Didnt Click The Schematic
            return;

        // Each shortfall goes straight into the inventory. For example, a need of 15 with
        // inventory 3, chest 2 and hopper 0 gives 5 gathered, so 10 are inserted.
        for(int i = 0;i < resources.Length;i++) {
            amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) + c.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);
            if(amountGathered[i] < amountRequired[i])
                quest.owner.Container.inventory.Insert(new Item{
                    TangibleGUID = resources[i],
                    Charges = amountRequired[i] - amountGathered[i],
                },true);
        }
    }

    /// <summary>
    /// Returns the charges of the first slot holding guid, or 0 if none does. Any null slot met
    /// before a match is replaced with a new empty Item, so this call also initialises the mirror.
    /// </summary>
    private int GetFakeHopperCharges(string guid) {
        for(int i = 0;i < fakeHopper.Length;++i) {
            if(fakeHopper[i] == null) {
                fakeHopper[i] = new Item();
            } else if(fakeHopper[i].TangibleGUID == guid) {
                return fakeHopper[i].Charges;
            }
        }
        return 0;
    }
}
