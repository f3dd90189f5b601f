/*
 * Scripts a tutorial quest as a progress stage from 0 to 9, kept in customData under "last". Game
 * events, UI callbacks and the player's position advance the stage through SetLastGoal, which on
 * the server also sends the new stage to the other side's OnReceiveMessage. On each server update,
 * GoalSwitch applies the position-based transitions and powers or unpowers tutorial placeables. It
 * also rewrites the goal list whenever the stage changed or forceGoalUpdate is set. FailsafeCheck
 * then tops up the four tutorial resources when the player falls short. fakeHopper mirrors the
 * crafting hopper, so resources placed there still count toward those totals.
 */
using Jurassic;
using Jurassic.Library;
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_10")]
public class QuestTutorial10 : QuestScript
{
    /// <summary>
    /// Interval given to failsafeTimer; FailsafeCheck does its counting only when that timer has
    /// expired.
    /// </summary>
    const double DEFAULT_FAILSAFE_DELAY = 5;

    /// <summary>
    /// Tile position of the tutorial chest. Chest activation and marker checks accept anything
    /// within 2 units of it, and PutItemsInChest and FailsafeCheck look the placeable up here.
    /// </summary>
    Point chestLocation = new Point(322, 67);
    string schematicGUID = "TUTORIAL_SCHEMATIC_GUID_10";

    string[] resources = new string[] {
        "INGOT_MATERIAL_FERRITE", "INGOT_MATERIAL_COPPER",
        "INGOT_MATERIAL_GALLIUM", "RESOURCE_LITHIUM" };

    /// <summary>
    /// The requirement at each index applies to the resource at the same index in resources;
    /// amountGathered holds FailsafeCheck's latest totals per index.
    /// </summary>
    int[] amountRequired = new int[] { 15, 15, 15, 15 };
    int[] amountGathered = new int[4];
    /// <summary>
    /// Up to four items mirrored from the crafting hopper, filled by CraftHopperAdded and emptied
    /// by CraftHopperRemoved; GetFakeHopperCharges turns null slots into new items.
    /// </summary>
    Item[] fakeHopper = new Item[4];

    /// <summary>
    /// Set once the chest has been found and stocked; it lives only in this instance, not in
    /// customData.
    /// </summary>
    bool handledChest = false;

    /// <summary>
    /// Makes the next GoalSwitch outside the old test world rewrite the goal list, even if the
    /// stage does not change in that call.
    /// </summary>
    bool forceGoalUpdate = false;

    Timer failsafeTimer = new Timer(DEFAULT_FAILSAFE_DELAY);
    /// <summary>
    /// Counts failsafe checks that found a shortfall; it goes back to 0 on the fourth.
    /// </summary>
    int failsafeCount = 0;

    #region Getters / setters for the progress variable
    /// <summary>
    /// Every read and write goes through customData's "last" entry; the stages used here run from 0
    /// to 9.
    /// </summary>
    public int lastGoalCompleted
    {
        get
        {
            int ret = 0;
            this.customData.get<int>("last", out ret);
            return ret;
        }
        set
        {
            this.customData.set("last", value);
        }
    }
    #endregion Getters / setters for the progress variable

    #region Standard callbacks

    public override void OnAdded(Quest quest)
    {
        // Only required on the server (player in this case)
        if (gc.net.IsClient) return;

        GoalSwitch(quest);
    }

    public override void OnLoaded(Quest quest)
    {
        // Only required on the server (player in this case)
        if (gc.net.IsClient) return;

        // Moves the owner into the old test world; while they are there, GoalSwitch holds back
        // both the forced refresh and the chest stocking.
        this.ReloadRecovery(quest);

        forceGoalUpdate = true;
    }

    /// <summary>
    /// Stages 0, 1 and 3 mark the marker at the chest. Stage 8 instead uses marker checks to power
    /// the thrusters by the owner's height, and it marks nothing.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker)
    {
        switch (lastGoalCompleted)
        {
            //These are the first three goals and all require the same
            //  event marker so let it fall through
            case 0:
            case 1:
            case 3:
                {
                    Vector2 pos = new Vector2(chestLocation.x, chestLocation.y);
                    if (Vector2.Distance(marker.GetPosition(), pos) < 2)
                        return true;
                }
                break;

            // Powering order for the scripted buildup
            case 8:
                {
                    if (quest.CheckPlaceable(marker, "tutorial_thruster3"))
                    {
                        // Example: with the owner at y 70, all three thrusters are powered; at y
                        // 50, thruster3 is unpowered while thruster2 and thruster1 are powered; at
                        // y 40, only thruster1 is powered.
                        if (quest.owner.pos.y > 65)
                            quest.PowerPlaceable("tutorial_thruster3");
                        else
                            quest.UnPowerPlaceable("tutorial_thruster3");
                    }
                    if (quest.CheckPlaceable(marker, "tutorial_thruster2"))
                    {
                        if (quest.owner.pos.y > 45)
                            quest.PowerPlaceable("tutorial_thruster2");
                        else
                            quest.UnPowerPlaceable("tutorial_thruster2");
                    }
                    if (quest.CheckPlaceable(marker, "tutorial_thruster1"))
                    {
                        quest.PowerPlaceable("tutorial_thruster1");
                    }
                }
                break;
        }

        return false;
    }

    public override void OnUpdate(Quest quest)
    {
        // A missing world, or a world with an ID of 3 or less, skips the whole update.
        if (quest.owner.currentWorld == null ||
            quest.owner.currentWorld.worldID <= 3) return;

        // Only required on the server (player in this case)
        if (gc.net.IsClient) return;

        // Switch the goals based on player location
        GoalSwitch(quest);

        FailsafeCheck(quest);
        // The effect is applied on every update while health is below three quarters of the
        // maximum: 74 of 100 triggers it, and 75 does not.
        if (quest.owner.health < quest.owner.maxHealth * 0.75f)
            quest.owner.ApplyEffect("f_quest_1", quest.owner);
        
    }

    /// <summary>
    /// Quests.ValidateCraft refuses a craft if any quest refuses it, so while this quest is active
    /// only the tutorial schematic can be crafted.
    /// </summary>
    public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
    {
        if (data.guid == this.schematicGUID)
            return true;

        BannerTextUIAPI.AddWarningBannerText( "The dog would like to see us build the rocket" );
        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
    {
        // Counts the resources whose requirement is met, for the ReceivedItem check.
        int goalsSatisfied = 0;

        switch (evt)
        {
            case QuestGameEvent.ActivatedPlaceable:
                // Activating the chest moves any earlier stage straight to 3.
                if (lastGoalCompleted < 3)
                {
                    Placeable ep = parameter as Placeable;

                    if (Vector2.Distance(new Vector2(chestLocation.x, chestLocation.y), ep.GetPosition()) < 2)
                    {
                        this.SetLastGoal(quest, 3);
                        forceGoalUpdate = true;
                    }
                }
                break;

            case QuestGameEvent.ReceivedItem:
                {
                    Item item = parameter as Item;
                    if (item == null || item.isEmpty()) return;

                    if (lastGoalCompleted < 4)
                    {
                        for (int i = 0; i < resources.Length; i++)
                        {
                            // A resource counts if the received item alone carries enough charges,
                            // or if the inventory total already reaches the requirement. Example:
                            // 15 each of ferrite, copper and gallium in the inventory, plus a
                            // received lithium stack of 15, makes 4 resources and sets stage 4.
                            if ((item.TangibleGUID == resources[i] && item.Charges >= amountRequired[i] ) ||
                                quest.owner.Container.inventory.getTotal(resources[i]) >= amountRequired[i])
                                goalsSatisfied++;
                        }

                        if (goalsSatisfied >= resources.Length)
                        {
                            this.SetLastGoal(quest, 4);
                            forceGoalUpdate = true;
                        }
                    }

                    // Receiving the crafted result of the tutorial schematic sets stage 6 from any
                    // lower stage, including stages below 4. The reskin help goes out through the
                    // player link on a server and through the local stats UI otherwise.
                    if (lastGoalCompleted < 6)
                    {
                        SchematicData schema = EGame.i.getDatabase().getTangible<SchematicData>(this.schematicGUID);
                        if (schema != null)
                        {
                            if (item.TangibleGUID == schema.result)
                            {
                                this.SetLastGoal(quest, 6);
                                if (gc.net.IsServer)
                                    quest.owner.playerLink.SendTutorialHelp( 260, 65, "Reskin your character" );
                                else
                                    StatsUIAPI.SendTutorialHelp( 260, 65, "Reskin your character" );
                                forceGoalUpdate = true;
                            }
                        }
                    }
                }
                break;

            case QuestGameEvent.EquipItem:
                {
                    Item item = parameter as Item;
                    if (item == null || item.isEmpty()) return;
                    SchematicData schema = EGame.i.getDatabase().getTangible<SchematicData>(this.schematicGUID);
                    if (schema != null && lastGoalCompleted < 8)
                    {
                        if (item.TangibleGUID == schema.result)
                        {
                            this.SetLastGoal(quest, 8);
                            forceGoalUpdate = true;
                        }
                    }
                }
                break;

            case QuestGameEvent.CraftHopperAdded:
                {
                    Item item = parameter as Item;

                    // The item is copied into the first slot never used, or set into the first
                    // emptied slot; when all four slots hold items, it is not tracked.
                    for (int i = 0; i < resources.Length;i++)
                    {
                        if (fakeHopper[i] == null)
                        {
                            fakeHopper[i] = new Item(){ TangibleGUID = item.TangibleGUID, Charges = item.Charges};
                            break;
                        }
                        else if (fakeHopper[i].isEmpty())
                        {
                            fakeHopper[i].Set( item );
                            break;
                        }
                    }
                }
                break;

            case QuestGameEvent.CraftHopperRemoved:
                {
                    Item item = parameter as Item;

                    for (int i = 0; i < resources.Length; i++)
                    {
                        if (fakeHopper[i] == null)
                            continue;
                        else 
                        {
                            // Only the first slot with the same GUID and the exact same charge
                            // count is emptied.
                            if (fakeHopper[i].TangibleGUID == item.TangibleGUID && fakeHopper[i].Charges == item.Charges)
                            {
                                fakeHopper[i].Empty();
                                break;
                            }
                        }
                    }
                }
                break;

            case QuestGameEvent.UIOpenCrafting:
                // Stages 5 and 7 require exactly the preceding stage, so opening these menus at
                // any other stage changes nothing.
                if (lastGoalCompleted == 4)
                {
                    this.SetLastGoal(quest, 5);
                    forceGoalUpdate = true;
                }
                break;

            case QuestGameEvent.UIOpenCharacter:
                if (lastGoalCompleted == 6)
                {
                    this.SetLastGoal(quest, 7);
                    forceGoalUpdate = true;
                }
                break;
        }
    }
    #endregion Standard callbacks

    /// <summary>
    /// Compares the stage read on entry with the stage after any position-based change, to decide
    /// whether the goal list and the completion step need to run.
    /// </summary>
    void GoalSwitch(Quest quest)
    {
        int progress = this.lastGoalCompleted;

        if (forceGoalUpdate && quest.owner.currentWorld != null && quest.owner.currentWorld.name != "Old test world")
        {
            // -1 never equals a stage, so the refresh below runs even when the stage is unchanged.
            progress = -1;
            forceGoalUpdate = false;
        }

        if (!handledChest && quest.owner.currentWorld != null && quest.owner.currentWorld.name != "Old test world" && this.lastGoalCompleted < 4)
        {
            PutItemsInChest(quest);
        }

        // Example: a fresh quest at stage 0 is set to 1 here, which differs from the entry value
        // 0, so the single travel goal is shown and the tutorial chest is powered.
        switch (this.lastGoalCompleted)
        {
            case 0:
            case 1:
                {
                    this.SetLastGoal(quest, 1);

                    quest.PowerPlaceable("DECOR_TROPHY_RAT");
                    quest.PowerPlaceable("tutorial_thruster3");
                    quest.PowerPlaceable("tutorial_thruster2");

                    // Being past x 299 and below y 65 counts as reaching the goal point and sets
                    // stage 2.
                    if (quest.owner.pos.x > 299 && quest.owner.pos.y < 65)
                        this.SetLastGoal(quest, 2);
                }
                break;

            case 3:
                {
                    quest.UnPowerPlaceable("DECOR_TROPHY_RAT");
                    quest.UnPowerPlaceable("tutorial_thruster3");
                    quest.UnPowerPlaceable("tutorial_thruster2");
                }
                break;

            case 8:
                // Stage 9 is set once the owner is past x 350 and below y 28; the help call then
                // goes out with zero coordinates and empty text.
                if (quest.owner.pos.x > 350 && quest.owner.pos.y < 28)
                {
                    this.SetLastGoal(quest, 9);
                    if (gc.net.IsServer)
                        quest.owner.playerLink.SendTutorialHelp( 0, 0, string.Empty );
                    else
                        StatsUIAPI.SendTutorialHelp( 0, 0, string.Empty );
                }
                break;
        }

        if (progress != this.lastGoalCompleted)
        {
            // Stages below 2 show one travel goal. From stage 2 on, seven goals are shown, each
            // marked done once the stage reaches its threshold; for example, at stage 6, goals 0
            // to 2 are done.
            if (this.lastGoalCompleted < 2)
            {
                quest.SetGoalInfo(0, "Go to (300, 67)", false);
            }

            else
            {
                quest.SetGoalInfo(0, "Fill Sack with Tutorial Materials; craft hopper; leave Chest; return", this.lastGoalCompleted >= 4);
                quest.SetGoalInfo(1, "Open the Crafting Menu [C]", this.lastGoalCompleted >= 5);
                quest.SetGoalInfo(2, "Craft the Rusty Exoskeleton", this.lastGoalCompleted >= 6);
                quest.SetGoalInfo(3, "Open the Reskin Menu [R]", this.lastGoalCompleted >= 7);
                quest.SetGoalInfo(4, "Equip the Rusty Exoskeleton", this.lastGoalCompleted >= 8);
                quest.SetGoalInfo(5, "Build and Activate a Rocket", this.lastGoalCompleted >= 9);
                quest.SetGoalInfo(6, "Travel to Ferrite [/travel]", this.lastGoalCompleted >= 9);
            }

            switch (this.lastGoalCompleted)
            {
                case 0:
                case 1:
                    quest.PowerPlaceable("tutorial_chest");
                    break;

                // Completion and the tutorial XP run in the call where the stage changes to 9, and
                // on any forced refresh while the stage is 9.
                case 9:
                    quest.SetState(QuestState.Complete);
                    quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial, 1);
                    break;
            }
        }
    }

    void SetLastGoal(Quest quest, int newState)
    {
        this.lastGoalCompleted = newState;

        // The stage is sent as a single byte, so it must stay within 0 to 255; OnReceiveMessage
        // stores it without further checks.
        if (gc.net.IsServer)
        {
            NetOutgoingMessage msg = gc.net.CreateMessage(0);
            msg.Write((byte)newState);
            quest.SendMessage(msg, true);
        }
    }

    public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
    {
        byte newState = msg.ReadByte();
        this.lastGoalCompleted = newState;
    }



    void ReloadRecovery(Quest quest)
    {
        string checkArea = "Old test world";

        quest.MoveOwnerTo("2,33", checkArea);
    }

    /// <summary>
    /// Returns before handledChest is set when the world or the chest is missing, so GoalSwitch
    /// tries again on its next call.
    /// </summary>
    void PutItemsInChest(Quest quest)
    {
        if (quest.owner.EOSWorld == null)
            return;

        Placeable placeable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( this.chestLocation );
        if (placeable == null)
        {
            Debug.LogError("Failed to find tutorial chest // " + this.chestLocation);
            return;
        }

        handledChest = true;

        if (placeable != null && placeable.script != null)
        {
            Chest chestScript = (Chest)placeable.script;

            int count = chestScript.sack.getTotal(schematicGUID) +
                quest.owner.Container.inventory.getTotal(schematicGUID);

            // A single schematic is added only when neither the chest nor the inventory holds one
            // and it has not been learned.
            if (count == 0 && !quest.owner.Container.schematicList.ContainsGUID(schematicGUID))
            {
                Item schematic = new Item();
                schematic.TangibleGUID = schematicGUID;
                schematic.Charges = 1;
                chestScript.sack.Insert(schematic, true, true);
            }

            for (int i = 0; i < resources.Length; i++)
            {
                // From stage 3 on, only the shortfall is added: 5 copper in the chest and 4 in the
                // inventory give 15 - 9 = 6. Before stage 3, each resource gets its full
                // requirement.
                if (this.lastGoalCompleted >= 3)
                    count = amountRequired[i] - (chestScript.sack.getTotal(resources[i]) +
                    quest.owner.Container.inventory.getTotal(resources[i]));
                else
                    count = amountRequired[i];

                if (count > 0)
                {
                    Item resource = new Item();
                    resource.TangibleGUID = resources[i];
                    resource.Charges = count;
                    chestScript.sack.Insert(resource, true, true);
                }
            }
        }
    }

    void FailsafeCheck(Quest quest)
    {
        //Wait until the player has placed the chest or grabbed first material
        if (quest.owner.EOSWorld == null)
            return;

        // Past this point the chest has been stocked or stage 4 has been reached.
        if (!handledChest && this.lastGoalCompleted < 4)
            return;

        if (!failsafeTimer.expired())
            return;

        // The timer restarts on each expiry, so the counting below runs once per interval.
        failsafeTimer.reset();

        Placeable tutorialChest = quest.owner.EOSWorld.placeableLayer.GetPlaceable(this.chestLocation);
        if (tutorialChest == null || tutorialChest.script == null)
        {
            Debug.LogError("failsafe failed to find tutorial chest // " + this.chestLocation);
            return;
        }

        Chest cs = (Chest)tutorialChest.script;

        int count = 0;
        for (int i = 0; i < resources.Length; i++)
        {
            // Totals add the inventory, the chest and the mirrored hopper, so resources moved into
            // crafting still count.
            amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) +
                cs.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);
            //Count how many resources we have the required amount of
            if (amountGathered[i] >= amountRequired[i])
                count++;
        }

        //If it's >= number of resources then the failsafe is no longer required
        if (count >= resources.Length)
        {
            // With all four requirements met, the check ends here and leaves failsafeCount
            // unchanged.
            this.failsafeTimer.set(100000);
            return;
        }

        this.failsafeCount++;

        //Only add the resources after 4 failsafe checks, just to give the players some breathing room
        if (this.failsafeCount < 4)
            return;

        this.failsafeCount = 0;

        // No top-up happens once stage 6 is reached.
        if (lastGoalCompleted >= 6)
            return;

        for (int i = 0; i < resources.Length; i++)
        {
            amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) +
                cs.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);

            // Only the shortfall goes into the inventory; for example, 9 lithium gathered adds 6.
            if (amountGathered[i] < amountRequired[i])
                quest.owner.Container.inventory.Insert(new Item()
                {
                    TangibleGUID = resources[i],
                    Charges = (amountRequired[i] - amountGathered[i])
                }, true, true);
        }
    }

    int GetFakeHopperCharges( string guid )
    {
        // Only the first slot holding the GUID is counted, and any null slot met before it is
        // replaced with a new item.
        for (int i = 0; i < fakeHopper.Length; i++) 
        {
            if (fakeHopper[i] == null)
                fakeHopper[i] = new Item();
            else if (fakeHopper[i].TangibleGUID == guid)
                return fakeHopper[i].Charges;
        }

        return 0;
    }
}
