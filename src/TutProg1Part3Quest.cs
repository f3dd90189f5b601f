/*
 * Runs a tutorial quest that walks the player through looting a chest, learning and crafting a
 * schematic, and mining with a laser pick. The server keeps a phase from 0 to 12 in customData and
 * advances it in three ways: by the owner's position in OnUpdate, by item, toolbar and placeable
 * events in OnGameEvent, and once the schematic counts as learned. Field flags such as
 * learnedSchem, holdingPick and placedPickOnToolbar record what those events saw, and
 * SetGoalsForState reads them. PutItemsInChest and FailsafeCheck top the chest and inventory back
 * up, so a player who used up or lost the supplies can still go on. Setup must run before
 * OnUpdate, because it fills fakeHopper and schemData.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests","TutProg1Part3Quest")]
public class TutProg1Part3Quest : QuestScript
{
	/// <summary>
	/// Resolved in Setup; the phase 6 goal texts read its name.
	/// </summary>
	SchematicData schemData;
	bool learnedSchem = false;
	Item tempItem;
	/// <summary>
	/// Set to 3 on load; while above 0 and the phase is below 6, each refresh and each placeable
	/// activation restocks the chest.
	/// </summary>
	int reloadChecks;
	/// <summary>
	/// Count of distinct required items the player holds, out of resources.Length + 1 (the four
	/// resources plus the schematic), shown as the phase 5 counter.
	/// </summary>
	int itemsTakenFromChest = 0;
	bool placedPickOnToolbar = false, holdingPick = false, placedTileOnToolbar = false, holdingTile = false;
	
	/// <summary>
	/// Tile position of the chest; OnCheckMarked, OnGameEvent, PutItemsInChest and FailsafeCheck
	/// all look up the chest here.
	/// </summary>
	Point chestLocation = new Point(147,66);
	bool handledChest = true;
	string schematicGUID = "laserBlastSchematic";
	string laserPickGUID = "ZsLaserPickPlaceable";
	string[] resources = new string[] 
	{
		"ItemLaserPickResource",
		"ItemLaserPickCarbon",
		"ItemLaserPickSulfur",
		"ItemLaserPickClay"
	};
	/// <summary>
	/// Each entry is the count of the matching resources entry that PutItemsInChest and
	/// FailsafeCheck top up to.
	/// </summary>
	int[] amountRequired= new int[] {10,10,10,10};
	int[] amountGathered = new int[] {0,0,0,0};
	string[] miningResources = new string[] 
	{
		"ItemLaserPickResource",
		"ItemLaserPickCarbon",
		"ItemLaserPickSulfur",
		"ItemLaserPickClay"
	};
	int[] miningRequired = new int[] {1,1,1,1};
	int[] miningGathered = new int[] {0,0,0,0};
	/// <summary>
	/// Four-slot copy of the crafting hopper, filled by CraftHopperAdded and cleared by
	/// CraftHopperRemoved, so FailsafeCheck counts items in the hopper as held.
	/// </summary>
	Item[] fakeHopper = new Item[4];
	
	Timer stateTimer = new Timer(3);
	/// <summary>
	/// Limits FailsafeCheck to one restock pass per expiry.
	/// </summary>
	Timer failsafeTimer = new Timer(15);

	private int CompletedPhase
	{
		get
		{
			int val = 0;
			customData.get<int>("CompletedPhase", out val);
			return val;
		}
		set
		{
			customData.set("CompletedPhase", value);
		}
	}
	
	public TutProg1Part3Quest()
	{
		
	}
	
	private void Setup(Quest quest)
	{
		// If the schematic is missing from the database, the quest is failed and aborted, and
		// fakeHopper is left unfilled.
		schemData =  EGame.i.getDatabase().getTangible<SchematicData>(schematicGUID);
		if(schemData == null)
		{
			Debug.LogError("TutProg1Part3Quest failed to find schematic by GUID:" + schematicGUID);
			quest.SetState(QuestState.Failed);
			quest.owner.Stats.quests.AbortQuest(quest, true);
			return;
		}
		for(int i = 0; i < fakeHopper.Length; i++)
		{
			fakeHopper[i] = new Item();
		}
	}
	
	public override void OnAdded(Quest quest)
	{
		quest.PowerPlaceable("TutProg1Part3DoorActivator1");
		quest.PowerPlaceable("TutProg1Part3DoorActivator2");
		quest.PowerPlaceable("TutProg1Part3DoorActivator3");
		quest.PowerPlaceable("TutProg1Part3DoorActivator4");
		
		if(gc.net.IsClient)
			return;
		
		Setup(quest);
	}
	
	public override void OnLoaded(Quest quest)
	{
		quest.PowerPlaceable("TutProg1Part3DoorActivator1");
		quest.PowerPlaceable("TutProg1Part3DoorActivator2");
		quest.PowerPlaceable("TutProg1Part3DoorActivator3");
		quest.PowerPlaceable("TutProg1Part3DoorActivator4");
		
		if(gc.net.IsClient)
			return;
		Setup(quest);
		ReloadRecovery(quest);
		SetDoorsForState(quest);
		SetGoalsForState(quest);
		reloadChecks = 3;
		
		// A schematic learned before the reload still lets phase 6 advance to 7.
		if(quest.owner.Container.schematicList.ContainsGUID(schematicGUID))
		{
			learnedSchem = true;
		}
	}
	
	public override void OnUpdate(Quest quest)
	{
		base.OnUpdate(quest);
		
		if(gc.net.IsClient)
			return;
		int lastPhase = CompletedPhase;
		
		// Phases 1/2 and 3/4 are pairs that switch back and forth with the owner's x range; phases
		// 5, 7 and 9 move on only through OnGameEvent, and phases 3 to 7 also run FailsafeCheck.
		switch(CompletedPhase)
		{
			// Phase 0 only stocks the chest and moves straight to phase 1.
			case 0:
				PutItemsInChest(quest);
				UpdatePhase(quest, 1);
				break;
			case 1:
			case 2:
				if(quest.owner.pos.x > 132 && quest.owner.pos.x < 137)
				{
					UpdatePhase(quest, 2);
				}
				else
				{
					UpdatePhase(quest, 1);
				}
				break;
			case 3:
			case 4:
				if(quest.owner.pos.x > 144 && quest.owner.pos.x < 150)
				{
					UpdatePhase(quest, 4);
				}
				else
				{
					UpdatePhase(quest, 3);
				}
				FailsafeCheck(quest);
				break;
			case 5:
				FailsafeCheck(quest);
				break;
			case 6:
				if(learnedSchem)
				{
					UpdatePhase(quest, 7);
				}
				FailsafeCheck(quest);
				break;
			case 7:
				FailsafeCheck(quest);
				break;
			case 8:
				if(placedPickOnToolbar && holdingPick)
				{
					UpdatePhase(quest, 9);
				}
				break;
			case 10:
				if(placedTileOnToolbar && holdingTile)
				{
					UpdatePhase(quest, 11);
				}
				break;
			default:
				break;
		}
		// The exit area sets phase 12 and completes the quest on every call while the owner stays
		// there.
		if(quest.owner.pos.x > 205 && quest.owner.pos.y < 32)
		{
			quest.SetState(QuestState.Complete);
			UpdatePhase(quest, 12);
			SetDoorsForState(quest);
			SetGoalsForState(quest);
		}
		if(CompletedPhase == 0 
			|| lastPhase != CompletedPhase
			|| stateTimer.expired())
		{
			UpdatePhase(quest, CompletedPhase);
			SetDoorsForState(quest);
			SetGoalsForState(quest);
			stateTimer.reset();
			
			if(reloadChecks > 0)
			{
				reloadChecks --;
				if(CompletedPhase < 6)
					PutItemsInChest(quest);
			}
		}
		
		// Heals when health falls below three quarters of max: with max 100, health 74 applies the
		// effect and 75 does not.
		if(quest.owner.health < quest.owner.maxHealth * 0.75f)
		{
			quest.owner.ApplyEffect("ZMHealEffect", quest.owner);
		}
	}
	
	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		switch(CompletedPhase)
		{
			case 0:
			case 1:
			case 2:
				if(quest.CheckPlaceable(marker, "TutProg1Part3DoorActivator2"))
					return true;
				break;
			case 3:
			case 4:
			case 5:
				// In phases 3 to 5 any marker within 2 units of the chest tile counts.
				if(Vector2.Distance(marker.GetPosition(),new Vector2(chestLocation.x,chestLocation.y)) < 2)
					return true;
				break;
			case 9:
			case 10:
				if(quest.owner.pos.x < 163 && quest.CheckPlaceable(marker, "TutProg1Part3DoorActivator3"))
					return true;
				break;
			case 11:
			case 12:
				if(quest.CheckPlaceable(marker, "TutProg1Part3DoorActivator5"))
					return true;
				break;
			default:
				break;
		}
		
		return false;
	}
	
	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		switch(evt)
		{
			case QuestGameEvent.ActivatedPlaceable:
				// Before phase 6, activating any placeable also restocks the chest during the
				// post-load window.
				if(reloadChecks > 0 && CompletedPhase < 6)
				{
					PutItemsInChest(quest);
				}
				
				if(CompletedPhase < 3 && quest.CheckPlaceable(parameter, "TutProg1Part3DoorActivator2"))
				{
					UpdatePhase(quest, 3);
					SetDoorsForState(quest);
					SetGoalsForState(quest);
				}
				// Activating the chest itself in phase 3 or 4 moves to phase 5.
				if(CompletedPhase >= 3 && CompletedPhase < 5)
				{
					Placeable placeable = parameter as Placeable;
					if(Vector2.Distance(new Vector2(chestLocation.x,chestLocation.y),placeable.GetPosition()) < 2)
					{
						UpdatePhase(quest,5);
						SetDoorsForState(quest);
						SetGoalsForState(quest);
					}
				}
				break;
			case QuestGameEvent.HeldItem:
				tempItem = parameter as Item;
				// Both holding flags follow the item just held, so switching to anything else
				// clears them.
				if(!tempItem.isEmpty() && tempItem.getTangibleData().guid == laserPickGUID)
				{
					holdingPick = true;
				}
				else
				{
					holdingPick = false;
				}
				if(!tempItem.isEmpty() && IsGUIDInArray(tempItem.getTangibleData().guid, miningResources))
				{
					holdingTile = true;
				}
				else
				{
					holdingTile = false;
				}
				if(CompletedPhase >= 9)
				{
					SetDoorsForState(quest);
					SetGoalsForState(quest);
				}
				break;
			case QuestGameEvent.ToolbarSet:
				// The pick flag is set in phases 8 to 10 and the tile flag from phase 10; this
				// case only sets them to true.
				if(CompletedPhase >= 8 && CompletedPhase <= 10)
				{
					tempItem = parameter as Item;
					if(!tempItem.isEmpty() && tempItem.getTangibleData().guid == laserPickGUID)
					{
						placedPickOnToolbar = true;
					}
					SetDoorsForState(quest);
					SetGoalsForState(quest);
				}
				if(CompletedPhase >= 10)
				{
					tempItem = parameter as Item;
					if(!tempItem.isEmpty() && IsGUIDInArray(tempItem.getTangibleData().guid, miningResources))
					{
						placedTileOnToolbar = true;
					}
					SetDoorsForState(quest);
					SetGoalsForState(quest);
				}
				break;
			case QuestGameEvent.ReceivedItem:
				tempItem = parameter as Item;
				if(tempItem.isEmpty())
				{
					break;
				}
				
				// Counts item types, not amounts: a resource counts if it is the item received or
				// if any of it is in the inventory. For example, with carbon and sulfur held, clay
				// received and the schematic learned, the count is 4, short of the 5 needed for
				// phase 6.
				if(CompletedPhase < 6)
				{
					int itemsTaken = 0;
					
					//count resources
					for(int i = 0; i < resources.Length; i ++)
					{
						if(tempItem.TangibleGUID == resources[i]
							|| quest.owner.Container.inventory.getTotal(resources[i]) > 0)
						{
							itemsTaken++;
						}
					}
					
					//count schematics
					if(tempItem.TangibleGUID == schematicGUID
						|| quest.owner.Container.inventory.getTotal(schematicGUID) > 0
						|| quest.owner.Container.schematicList.ContainsGUID(schematicGUID))
					{
						itemsTaken++;
					}
					
					itemsTakenFromChest = itemsTaken;
					
					//if our count is beyond the threshold, move the quest phase
					if(itemsTakenFromChest >= resources.Length + 1)
					{
						UpdatePhase(quest, 6);
					}
					SetDoorsForState(quest);
					SetGoalsForState(quest);
				}
				//Check for pick to advance this phase
				if(CompletedPhase >= 6 && CompletedPhase < 8)
				{
					// Receiving the laser pick in phase 6 or 7 jumps straight to phase 8.
					tempItem = parameter as Item;
					if(!tempItem.isEmpty() && tempItem.getTangibleData().guid == laserPickGUID)
					{
						UpdatePhase(quest, 8);
					}
					
					SetDoorsForState(quest);
					SetGoalsForState(quest);
				}
				// Any mined resource received in phases 8 to 10 sets phase 10, so phase 8 can skip
				// phase 9.
				if(CompletedPhase >= 8 && CompletedPhase <= 10)
				{
					tempItem = parameter as Item;
					if(tempItem != null && !tempItem.isEmpty())
					{
						if(tempItem.TangibleGUID == miningResources[0]
							|| tempItem.TangibleGUID == miningResources[1]
							|| tempItem.TangibleGUID == miningResources[2]
							|| tempItem.TangibleGUID == miningResources[3])
						{
							UpdatePhase(quest, 10);
						}
					}
					SetDoorsForState(quest);
					SetGoalsForState(quest);
				}
				break;
			case QuestGameEvent.ActivatedItem:
				tempItem = parameter as Item;
				if(tempItem == null)
					return;
				if(tempItem.TangibleGUID == schematicGUID)
					learnedSchem = true;
				break;
			case QuestGameEvent.CraftHopperAdded:
				tempItem = parameter as Item;
				for(int i = 0; i < resources.Length; i++)
				{
					// The item is copied into the first empty slot; if all four are full it is not
					// recorded.
					if(fakeHopper[i].isEmpty())
					{
						fakeHopper[i].Set(tempItem, false);
						break;
					}
				}
				break;
			case QuestGameEvent.CraftHopperRemoved:
				tempItem = parameter as Item;
				for(int i = 0; i < resources.Length; i++)
				{
					// Removal clears the first slot whose GUID and charges both match the removed
					// item.
					if(fakeHopper[i].TangibleGUID == tempItem.TangibleGUID
						&& fakeHopper[i].Charges == tempItem.Charges)
					{
						fakeHopper[i].Empty(true);
						break;
					}
				}
				break;
			default:
				break;
		}
	}
	
	private void SetDoorsForState(Quest quest)
	{
		// Door2 opens from phase 3 and Door3 from phase 9; neither is unpowered here.
		if (CompletedPhase >= 3)
			quest.PowerPlaceable("TutProg1Part3Door2");
		if(CompletedPhase >= 9)
			quest.PowerPlaceable("TutProg1Part3Door3");
	}
	
	private void SetGoalsForState(Quest quest)
	{
		switch(CompletedPhase)
		{
		case 1:
			quest.SetGoalInfo(0, "TutProg1Part3Goal1", false);
			quest.SetGoalInfo(1, "TutProg1Part3Goal2", false);
			quest.SetGoalInfo(2, "TutProg1Part3Goal3", false);
			break;
		case 2:
			quest.SetGoalInfo(0, "TutProg1Part3Goal1", true);
			quest.SetGoalInfo(1, "TutProg1Part3Goal2", false);
			quest.SetGoalInfo(2, "TutProg1Part3Goal3", false);
			break;
		case 3:
			quest.SetGoalInfo(0, "TutProg1Part3Goal4", false);
			quest.SetGoalInfo(1, "TutProg1Part3Goal5", false);
			quest.SetGoalInfo(2, "TutProg1Part3Goal6", false);
			break;
		case 4:
			quest.SetGoalInfo(0, "TutProg1Part3Goal4", true);
			quest.SetGoalInfo(1, "TutProg1Part3Goal5", false);
			quest.SetGoalInfo(2, "TutProg1Part3Goal6", false);
			break;
		case 5:
			// Shows progress as itemsTakenFromChest out of resources.Length + 1, e.g. 3/5.
			quest.SetGoalInfo(0, string.Format("TutProg1Part3Goal7:QuestGoalCounter({0}/{1})", itemsTakenFromChest, resources.Length + 1), false);
			quest.SetGoalInfo(1, "TutProg1Part3Goal8", false);
			quest.SetGoalInfo(2, "TutProg1Part3Goal9", false);
			break;
		case 6:
			quest.SetGoalInfo(0, string.Format("TutProg1Part3Goal7:QuestGoalCounter({0}/{1})", resources.Length + 1, resources.Length + 1), true);
			quest.SetGoalInfo(1, "TutProg1Part3Goal11", false);
			quest.SetGoalInfo(2, string.Format("TutProg1Part3Goal12", schemData.name), false);
			break;
		case 7:
			quest.SetGoalInfo(0, "TutProg1Part3Goal13", false);
			quest.SetGoalInfo(1, "TutProg1Part3Goal14", false);
			quest.SetGoalInfo(2, "TutProg1Part3Goal15", false);
			break;
		case 8:
			quest.SetGoalInfo(0, "TutProg1Part3Goal16", placedPickOnToolbar);
			quest.SetGoalInfo(1, "TutProg1Part3Goal17", false);
			quest.SetGoalInfo(2, "TutProg1Part3Goal5", false);
			break;
		case 9:
			// Phase 9 swaps its whole goal set depending on whether the pick is held right now.
			if(holdingPick)
			{
				quest.SetGoalInfo(0, "TutProg1Part3Goal18", false);
				quest.SetGoalInfo(1, "TutProg1Part3Goal19", false);
				quest.SetGoalInfo(2, "TutProg1Part3Goal20", false);
			}
			else
			{
				quest.SetGoalInfo(0, "TutProg1Part3Goal16", placedPickOnToolbar);
				quest.SetGoalInfo(1, "TutProg1Part3Goal21", holdingTile);
				quest.SetGoalInfo(2, "TutProg1Part3Goal5", false);
			}
			break;
		case 10:
			quest.SetGoalInfo(0, "TutProg1Part3Goal22", placedTileOnToolbar);
			quest.SetGoalInfo(1, "TutProg1Part3Goal23", holdingTile);
			quest.SetGoalInfo(2, "TutProg1Part3Goal24", false);
			break;
		case 11:
			quest.SetGoalInfo(0, "TutProg1Part3Goal25", false);
			quest.SetGoalInfo(1, "TutProg1Part3Goal26", false);
			quest.SetGoalInfo(2, "TutProg1Part3Goal27", false);
			break;
		case 12:
			quest.SetGoalInfo(0, "TutProg1Part3Goal28", true);
			quest.SetGoalInfo(1, "TutProg1Part3Goal29", true);
			quest.SetGoalInfo(2, "TutProg1Part2Goal7", false);
			break;
		}
	}
	
	private void PutItemsInChest(Quest quest)
	{
		if(CompletedPhase >= 6)
			return;
		Placeable placeable = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
		if(placeable == null)
		{
			Debug.LogError("Nothing found on placeable layer for quest Part3 phase 5 at location:" + chestLocation);
			return;
		}
		
		if(placeable != null && placeable.script != null)
		{
			Chest chest = placeable.script as Chest;
			
			// Counts copies in the chest and the inventory together, so the schematic is added
			// only when neither has one and it is not yet learned.
			int numToAdd = chest.sack.getTotal(schematicGUID) + quest.owner.Container.inventory.getTotal(schematicGUID);
			if(numToAdd == 0 && !quest.owner.Container.schematicList.ContainsGUID(schematicGUID))
			{
				Item item = new Item();
				item.TangibleGUID = schematicGUID;
				item.Charges = 1;
				chest.sack.Insert(item, true, true);
			}
			
			for(int i = 0; i < resources.Length; i++)
			{
				// Tops each resource up to its required amount across chest and inventory: with 3
				// in the chest and 4 carried against 10 required, 3 are added.
				numToAdd = amountRequired[i] - (chest.sack.getTotal(resources[i]) + quest.owner.Container.inventory.getTotal(resources[i]));
				
				if(numToAdd > 0)
				{
					Item item = new Item();
					item.TangibleGUID = resources[i];
					item.Charges = numToAdd;
					chest.sack.Insert(item, true, true);
				}
			}
		}
	}
	
	private bool IsGUIDInArray(string guid, string[] stringArray)
	{
		for(int i =0; i < stringArray.Length; i ++)
		{
			if(stringArray[i] == guid)
				return true;
		}
		
		return false;
	}
	
	private void UpdatePhase(Quest quest, int newState)
	{
		CompletedPhase = newState;
		if(gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage(NetMessageType.QuestScriptBase);
			msg.Write((byte)newState);
			quest.SendMessage(msg, true);
		}
	}
	
	public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
	{
		byte state = msg.ReadByte();

		CompletedPhase = state;
	}
	
	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		// Only the quest's own schematic may be crafted; any other shows a warning banner and is
		// refused.
		if(data.guid == schematicGUID)
			return true;
		
		BannerTextUIAPI.AddWarningBannerText("TutProg1Part3Quest_itemValidate");
		return false;
	}
	
	private void ReloadRecovery(Quest quest)
	{
		string spotName = "Start";
		// Phases 0 to 2 respawn at Start, 3 to 8 at Target1, 9 to 11 at Target2 and 12 at Target4.
		if (CompletedPhase >= 3)
		{
			spotName = "Target1";
		}
		if(CompletedPhase >= 9)
		{
			spotName = "Target2";
		}
		if(CompletedPhase >= 12)
		{
			spotName = "Target4";
		}
		quest.MoveOwnerTo("TutProg1Part3Level", spotName);
	}

	void FailsafeCheck(Quest quest)
	{
		if(!failsafeTimer.expired())
		return;
		failsafeTimer.reset();
		
		Placeable placeable = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
		if(placeable == null || placeable.script == null)
		{
			Debug.LogError("Nothing found on placeable layer for quest Part3 chest location at location:" + chestLocation);
			return;
		}
		
		Chest chest = placeable.script as Chest;
		
		// Gives the schematic straight to the inventory if it is neither learned nor found in the
		// chest or the inventory.
		if(!learnedSchem && chest.sack.getTotal(schematicGUID) == 0 
			&& quest.owner.Container.inventory.getTotal(schematicGUID) == 0)
		{
			quest.owner.Container.inventory.Insert(new Item(){TangibleGUID = schematicGUID, Charges = 1}, true, true);
		}
		
		for(int i = 0; i < resources.Length; i++)
		{
			// Sums inventory, chest and hopper and puts any shortfall into the inventory: with 10
			// required and 2 carried, 5 in the chest and 1 in the hopper, it inserts 2.
			amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) + chest.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);
			Debug.Log("=====Items(" + resources[i] + "):player:" + quest.owner.Container.inventory.getTotal(resources[i])
				+ " + chest:" + chest.sack.getTotal(resources[i]) + " + hopper:" + GetFakeHopperCharges(resources[i]));
			if(amountGathered[i] < amountRequired[i])
			{
				quest.owner.Container.inventory.Insert(new Item(){TangibleGUID = resources[i], Charges = amountRequired[i] - amountGathered[i]}, true, true);
			}
		}
	}
	
	int GetFakeHopperCharges(string guid)
	{
		// Returns the charges of the first slot holding that GUID, or 0 if no slot does.
		for(int i = 0; i < fakeHopper.Length; i ++)
		{
			if(fakeHopper[i].TangibleGUID == guid)
				return fakeHopper[i].Charges;
		}
		return 0;
	}
}
