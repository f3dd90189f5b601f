/*
 * Runs one tutorial step as a goal ladder from 0 to 6, kept in the quest's customData under
 * lastGoalCompleted. Where gc.net.IsClient is false, GoalSwitch runs from OnAdded and from every
 * OnUpdate. It powers placeables by goal and player position, and it redraws the goal list only
 * when the goal changes or forceGoalUpdate asks for it. Game events move the goal forward through
 * SetLastGoal, which on the server also sends the new goal as one byte for OnReceiveMessage to
 * copy. Goal 6 completes the quest and grants tutorial XP.
 */
using UnityEngine;

[FactoryAttribute("Quests", "TutorialQuest_7")]
public class QuestTutorial7 : QuestScript {
    /// <summary>
    /// The numeric values match the integers stored in lastGoalCompleted. GoalSwitch casts that int
    /// to this enum and compares goals with &gt;=.
    /// </summary>
    private enum Goal {
        StartTutorial = 0,
        OpenChest = 1,
        ClickedItems = 2,
        OpenedCharacter = 3,
        MadeCraftTile = 4,
        EquippedTile = 5,
        PlaceTile = 6
    }

    /// <summary>
    /// Requests a goal-list redraw even when the goal number has not changed. GoalSwitch clears it
    /// only once the owner is in a world not named character_creation, so the request waits until
    /// then.
    /// </summary>
    private bool forceGoalUpdate = false;

    /// <summary>
    /// Backed by customData rather than a field, so ReloadRecovery reads the saved goal after a
    /// load.
    /// </summary>
    public int lastGoalCompleted {
        get {
            int rtn = 0;
            customData.get<int>("lastGoalCompleted",out rtn);
            return rtn;
        }
        set {
            customData.set("lastGoalCompleted",value);
        }
    }

    /// <summary>
    /// The ToolbarSet event sets this together with goal 4.
    /// </summary>
    public bool equippedTile {
        get {
            bool rtn = false;
            customData.get<bool>("equippedTile",out rtn);
            return rtn;
        }
        set {
            customData.set("equippedTile",value);
        }
    }

    /// <summary>
    /// The ToolbarSet match and the ReceivedItem count both walk all four GUIDs.
    /// </summary>
    private string[] resources = new string[]{
        "52b80b37-5c6c-4af3-b4b0-a59a8c6d841c",
        "52b80b37-5c6c-4af3-b4b0-a59a8c6d841d",
        "52b80b37-5c6c-4af3-b4b0-a59a8c6d841b",
        "52b80b37-5c6c-4af3-b4b0-a59a8c6d841a"
    };

    public override void OnAdded(Quest quest) {
        if(gc.net.IsClient)
            return;

        GoalSwitch(quest);
    }

    /// <summary>
    /// Moves the player to the spawn point for the saved goal. The flag makes the first GoalSwitch
    /// redraw the goal list even though the goal did not change.
    /// </summary>
    public override void OnLoaded(Quest quest) {
        if(gc.net.IsClient)
            return;

        ReloadRecovery(quest);
        forceGoalUpdate = true;
    }

    /// <summary>
    /// At goals 0 and 1 one placeable is marked, but only while the owner is left of x 163. At goal
    /// 5 a different placeable is marked, and every other goal marks nothing.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker) {
        switch(lastGoalCompleted){
        case 0:
        case 1:
            if(quest.owner.pos.x < 163 && quest.CheckPlaceable(marker,"c64f53ed-3233-4bb7-8fa0-d1d098c93259"))
                return true;
            else return false;
        case 5:
            if(quest.CheckPlaceable(marker,"c64f53ed-3233-4bb7-8fa0-d1d098c93243"))
                return true;
            else return false;
        }

        return false;
    }

    /// <summary>
    /// A missing world, or a world with ID 3 or lower, stops the update before the client check.
    /// Health below three quarters of max applies the effect on every update: with max 200 the
    /// threshold is 150, so 149 triggers it.
    /// </summary>
    public override void OnUpdate(Quest quest) {
        if(quest.owner.currentWorld == null || quest.owner.currentWorld.worldID <= 3)
            return;
        if(gc.net.IsClient)
            return;

        GoalSwitch(quest);
        if(quest.owner.health < quest.owner.maxHealth * 0.75f) {
            quest.owner.ApplyEffect("2de6e1c4-2b79-49d2-b8cd-f888c4cb45da",quest.owner);
        }
    }

    /// <summary>
    /// Every craft is refused with a banner.
    /// </summary>
    public override bool OnValidateCraft(Quest quest, SchematicData data, int count) {
        BannerTextUIAPI.AddWarningBannerText("This Item Is Locked Until A Future Tutorial");
        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter) {
        Item item;
        int currCount = 0;
        switch(evt) {
        // On a client, a received material adds its own charges in place of its inventory total.
        // Other GUIDs, and every GUID on the server, add the inventory total. Any positive sum
        // lifts goals 0 and 1 to 2.
        case QuestGameEvent.ReceivedItem:
            item = parameter as Item;
            if(item == null || item.isEmpty())
                break;
            for(int i = 0;i < resources.Length;i++) {
                if(gc.net.IsClient && item.TangibleGUID == resources[i]) {
                    currCount += item.Charges;
                } else 
                    currCount += quest.owner.Container.inventory.getTotal(resources[i]);
            }
            if(lastGoalCompleted < 2 && currCount > 0) {
                SetLastGoal(quest,2);
                forceGoalUpdate = true;
            }
            break;
        case QuestGameEvent.ToolbarSet:
            item = parameter as Item;
            if(item == null || item.isEmpty())
                break;
            // Equipping any of the four materials below goal 4 sets goal 4 directly, skipping goal
            // 3.
            if(lastGoalCompleted < 4) {
                for(int i = 0;i < resources.Length;i++) {
                    if(item.TangibleGUID == resources[i]) {
                        equippedTile = true;
                        SetLastGoal(quest,4);
                        forceGoalUpdate = true;
                        break;
                    }
                }
            }
            break;
        case QuestGameEvent.UIOpenCharacter:
            // This counts only at exactly goal 2, so opening the character UI earlier does
            // nothing.
            if(lastGoalCompleted == 2) {
                SetLastGoal(quest,3);
                forceGoalUpdate = true;
            }
            break;
        }
    }

    private void GoalSwitch(Quest quest) {
        // Setting lastState to -1 makes the final comparison see a change, so the goal list is
        // redrawn.
        int lastState = lastGoalCompleted;
        if(forceGoalUpdate) {
            if(quest.owner.currentWorld != null && quest.owner.currentWorld.name != "character_creation") {
                forceGoalUpdate = false;
                lastState = -1;
            }
        }

        // Dropping below y 30 sets goal 6 from any goal, before the switch reads it.
        if(quest.owner.pos.y < 30) {
            SetLastGoal(quest,6);
            forceGoalUpdate = true;
        }

        // Goals 0 and 1 normalise to 1. If x < 168 the first placeable is powered. From 168 up to
        // 187 the first is unpowered and the second powered, and from 187 on neither is. For
        // example, x 175 powers only the second.
        switch((Goal)lastGoalCompleted) {
        case Goal.StartTutorial:
        case Goal.OpenChest:
            SetLastGoal(quest,1);
            if(quest.owner.pos.x < 168) {
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93278");
            } else {
                quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93278");
                if(quest.owner.pos.x < 187)
                    quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93279");
                else
                    quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93279");
            }
            break;
        case Goal.ClickedItems:
        case Goal.OpenedCharacter:
        case Goal.MadeCraftTile:
        case Goal.EquippedTile:
        case Goal.PlaceTile:
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93278");
            quest.UnPowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93279");
            quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93280");
            quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93281");
            break;
        }

        // Each row is ticked once lastGoalCompleted reaches the goal named there, so row 3 is
        // ticked from goal 4 on.
        if(lastState != lastGoalCompleted) {
            quest.SetGoalInfo(0,"Click The Chest In Game To Open It, Place The Items In Your Inventory",lastGoalCompleted >= (int)Goal.ClickedItems);
            quest.SetGoalInfo(1,"Click Each Of The Items In The Inventory Bar, This Will Add Them To Your Crafting Table",lastGoalCompleted >= (int)Goal.ClickedItems);
            quest.SetGoalInfo(2,"Open The Character Menu By Pressing C And Click On Craft To View Your Craft Table",lastGoalCompleted >= (int)Goal.OpenedCharacter);
            quest.SetGoalInfo(3,"Drag The Icon In Your Inventory To Equip Your Craft Tile, Press C To Exit Menu",lastGoalCompleted >= (int)Goal.MadeCraftTile);
            quest.SetGoalInfo(4,"Follow The Next Tutorial Step",lastGoalCompleted >= (int)Goal.MadeCraftTile);
            quest.SetGoalInfo(5,"Click On Your Equipped Tile In The Lower Left To Craft, Use Recipe Above",lastGoalCompleted >= (int)Goal.EquippedTile);
            quest.SetGoalInfo(6,"Place Your Craft Tile Down On The Ground. Right Click To Use The Tile",lastGoalCompleted >= (int)Goal.PlaceTile);
            switch((Goal)lastGoalCompleted) {
            case Goal.StartTutorial:
            case Goal.OpenChest:
                quest.PowerPlaceable("c64f53ed-3233-4bb7-8fa0-d1d098c93259");
                break;
            case Goal.PlaceTile:
                // End Of Quest, Notify Server
                quest.SetState(QuestState.Complete);
                quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial,1);
                break;
            }
        }
    }

    /// <summary>
    /// Stores the goal first. Only the server sends it, as a single byte, so goal values must stay
    /// within 0 to 255.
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
    /// Stores the received byte with no range or order check, so a lower goal replaces a higher
    /// one.
    /// </summary>
    public override void OnReceiveMessage(Quest quest, Lidgren.Network.NetIncomingMessage msg) {
        byte state = msg.ReadByte();
        lastGoalCompleted = state;
    }

    private void ReloadRecovery(Quest quest) {
        // Move The Player To The Start Of The Goal
        string spawnSpot = "Sam";
        // Goal 6 or above uses SamQuest7Done, and any lower goal uses Sam.
        if(lastGoalCompleted >= 6)
            spawnSpot = "SamQuest7Done";

        quest.MoveOwnerTo("Starting_Area",spawnSpot);
    }
}
