/*
 * Runs a tutorial step as a phase machine whose current phase is stored in the quest's custom
 * data, advanced only on the server and mirrored to clients through a one-byte network message.
 * The server moves phases forward in OnUpdate from the owner's position and in OnGameEvent from
 * chest activation, received items, schematic use and jet pack equip; after each change,
 * SetDoorsForState and SetGoalsForState bring doors and goal texts in line. PutItemsInChest stocks
 * a chest at a fixed tile with the schematic and whatever resources the player still lacks. In
 * phases 3 to 5, FailsafeCheck tops up the player's inventory directly, also counting items
 * tracked in fakeHopper as sitting in the craft hopper. Crafting is limited to the quest's
 * schematic.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutProg1Part6Quest")]
public class TutProg1Part6Quest : QuestScript
{
	bool handledChest = false;
	/// <summary>
	/// Tile of the quest chest: used for the chest lookup and for the under-2-unit distance tests
	/// against markers and activated placeables.
	/// </summary>
	Point chestLocation = new Point(322, 67);
	string schematicGUID = "GU71HL9F-000P-000B-000C-000DT92UJ6QB";
	string jetPackGUID = "GU71HL9F-000P-000B-000C-000DT92UJ4AP";
	SchematicData schemData;
	bool learnedSchem = false;
	/// <summary>
	/// Four required resources, matched by index with amountRequired and amountGathered.
	/// </summary>
	string[] resources = new string[] {
		"GU71HL9F-000P-000A-000B-000DTSC9VPHI",
		"GU71HL9F-000P-000A-000B-000DTSC9VQIM",
		"GU71HL9F-000P-000A-000B-000DTSC9VQJ2",
		"GU71HL9F-000P-000A-000B-000DTSC9VQU0"
	};

	/// <summary>
	/// 15 of each resource; PutItemsInChest and FailsafeCheck top up to these totals.
	/// </summary>
	int[] amountRequired = new int[]{15,15,15,15};
	/// <summary>
	/// Scratch totals written by FailsafeCheck: inventory plus chest plus hopper, per resource.
	/// </summary>
	int[] amountGathered = new int[4];
	/// <summary>
	/// Shared scratch reference reused by several event cases, so it holds only the latest event's
	/// item.
	/// </summary>
	Item tempItem;
	/// <summary>
	/// Set on ReceivedItem to the number of satisfied requirements out of resources.Length + 1
	/// (here 5), counting the schematic as one; shown in the phase-3 goal.
	/// </summary>
	int itemsTakenFromChest = 0;
	/// <summary>
	/// Mirrors up to four items put into the craft hopper, so FailsafeCheck counts materials that
	/// are in neither the inventory nor the chest; Setup fills it with empty Items before any
	/// hopper event reads it.
	/// </summary>
	Item[] fakeHopper = new Item[4];
	/// <summary>
	/// Backed by customData under "completed_phase", so the phase survives save and reload, and
	/// every check in this class reads it fresh.
	/// </summary>
	int CompletedPhase{
		get{
			int p = 0;
			customData.get("completed_phase",out p);
			return p;
		}
		set{
			customData.set("completed_phase",value);
		}
	}

	bool jetPackEquipped = false;

	/// <summary>
	/// Period of the refresh block in OnUpdate that reapplies phase, doors and goals.
	/// </summary>
	Timer stateTimer = new Timer(3);

	int reloadChecks = 0; // extra data load fail safe for the chest, refilled during the first state updates after a reload.


	/// <summary>
	/// Throttles FailsafeCheck so it does its work at most once per timer period.
	/// </summary>
	Timer failsafeTimer = new Timer(15.0);

	/// <summary>
	/// Loads the quest schematic and fills fakeHopper with empty Items. If the lookup fails, the
	/// quest is set to Failed and aborted, and the method returns before fakeHopper is filled. It
	/// runs on the server only, from OnAdded and OnLoaded.
	/// </summary>
	void Setup(Quest quest)
	{
		schemData = EGame.i.getDatabase().getTangible<SchematicData>(schematicGUID);
		if(schemData == null)
		{
			Debug.LogError("Failed to load schematic: "+schematicGUID);
			quest.SetState( QuestState.Failed );
			quest.owner.Stats.quests.AbortQuest(quest);
			return;
		}

		for(int i = 0; i < fakeHopper.Length; ++i){
			fakeHopper[i] = new Item();
		}
	}

	// Called when the quest is first added to the owner piece (entity)
	public override void OnAdded(Quest quest) {
		
		// These calls come before the client return, so clients and server both power the
		// placeables.
		quest.PowerPlaceable( "SaveRelayAPI.unitypackage::switch_sr_powerbutton_pressed.asset$0A642E0A-3D64-4F46-AC82-1EAB908E6D7E" );  // pass through
		quest.PowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_door_1x2_pp.asset$D3AF4B5E-F669-4B2C-94D2-7052AD5A2FD1" );  // door power_off
		quest.PowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_door_2x4_side_pp.asset$EC34AC41-2DC7-411D-9786-8184FAC28EBD" ); // door power_on
		quest.PowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_lvrcr_hatch.asset$CA03EAEE-7A06-4D75-837A-5CE1B5E65DC8" ); // door power_off


		// Clients stop here; all phase logic runs on the server and clients learn the phase
		// through OnReceiveMessage.
		if(gc.net.IsClient)
			return;
		
		Setup(quest);	
	}

	// called by ScriptedPlaceable or ScriptedItem to re-add the quest. We need to set our Placeable object indexes again.
	public override void OnLoaded(Quest quest) {
		quest.PowerPlaceable( "SaveRelayAPI.unitypackage::switch_sr_powerbutton_pressed.asset$0A642E0A-3D64-4F46-AC82-1EAB908E6D7E" );  // pass through
		quest.PowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_door_1x2_pp.asset$D3AF4B5E-F669-4B2C-94D2-7052AD5A2FD1" );  // door power_off
		quest.PowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_door_2x4_side_pp.asset$EC34AC41-2DC7-411D-9786-8184FAC28EBD" ); // door power_on
		quest.PowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_lvrcr_hatch.asset$CA03EAEE-7A06-4D75-837A-5CE1B5E65DC8" ); // door power_off

		if(gc.net.IsClient)
			return;

		Setup(quest);	
		ReloadRecovery(quest);

		SetDoorsForState(quest);
		SetGoalsForState(quest);

		reloadChecks = 3;

		if(quest.owner.Container.schematicList.ContainsGUID(schematicGUID) == true)
		{
			learnedSchem = true;
		}
	}


	/// <summary>
	/// Server tick. Phase 0 stocks the chest and moves to 1. Phases 1 and 2 follow whether the
	/// owner's x is strictly between 319 and 325: x = 322 gives 2, and x = 330 drops back to 1.
	/// Phase 4 moves to 5 once learnedSchem is set. Phases 6 and 7 change only through events or
	/// the exit check.
	/// </summary>
	public override void OnUpdate(Quest quest) {
		base.OnUpdate(quest);
		
		if(gc.net.IsClient)
			return;
		
		// Snapshot of the phase, so a change made by the switch triggers the refresh block below.
		int lastState = CompletedPhase;
		switch(CompletedPhase)
		{
			case 0:
				PutItemsInChest(quest);
				UpdatePhase(quest, 1);
				break;
			case 1:
			case 2:
				if(quest.owner.pos.x > 319 && quest.owner.pos.x < 325)
				UpdatePhase(quest, 2);
				else
					UpdatePhase(quest, 1);
				break;
			case 3:
				FailsafeCheck(quest);
				break;
			case 4:
				if(learnedSchem == true)
				{
					UpdatePhase(quest, 5);
				}
				FailsafeCheck(quest);
				break;
			case 5:
				FailsafeCheck(quest);
				break;
			default:

				break;
		}

		// Outside the switch, so reaching this area (x above 345, y below 30) sets phase 8 and
		// completes the quest from any phase.
		if(quest.owner.pos.x > 345 && quest.owner.pos.y < 30)
		{
			UpdatePhase(quest,8);
			quest.SetState(QuestState.Complete);
		}
		
		if(CompletedPhase == 0 || lastState != CompletedPhase || stateTimer.expired()) // for long loads, the items may not render correctly, and may reset the door default state. Periodically update.
		{
			// Resends the current phase, which keeps clients in step even when no change happened.
			UpdatePhase(quest, CompletedPhase);
			SetDoorsForState(quest);
			SetGoalsForState(quest);
			stateTimer.reset();

			if(reloadChecks > 0)
			{
				reloadChecks--;
				PutItemsInChest(quest); // if we pass schematic to the chest and then reload, that item gets "eaten" for it, and never moves forward.
			}
		}
		
		// Applies the effect on every tick while health is below 75% of max; with maxHealth 100,
		// any health under 75.
		if(quest.owner.health < quest.owner.maxHealth * 0.75f)
		{
			quest.owner.ApplyEffect("GU71HL9F-0011-0019-001C-0000PBBFN9LN", quest.owner);
		}
	}
	
	/// <summary>
	/// Marks only in phases 1 and 2, and only markers within 2 units of the chest tile; all other
	/// cases return false.
	/// </summary>
	public override bool OnCheckMarked(Quest quest, IEventMarker marker) {
		
		switch(CompletedPhase)
		{
		case 1:
		case 2:
			if(Vector2.Distance(marker.GetPosition(), new Vector2(chestLocation.x, chestLocation.y)) < 2)
			{
				return true;
			}
			break;
		default:
			break;
		}
		
		return false;
	}
	
	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter) {
		switch(evt)
		{
		
		case QuestGameEvent.ActivatedPlaceable:
			// During the reload window, any activation also restocks the chest before the phase
			// check.
			if(reloadChecks > 0)
			{
				PutItemsInChest(quest);
			}

			// Activating the chest in phase 0, 1 or 2 jumps straight to phase 3; the parameter is
			// cast to Placeable.
			if(CompletedPhase < 3)
			{
				Placeable placeable = parameter as Placeable;
				if(Vector2.Distance(new Vector2(chestLocation.x, chestLocation.y), placeable.GetPosition()) < 2)
				{
					UpdatePhase(quest, 3);
					SetDoorsForState(quest);
					SetGoalsForState(quest);
				}
			}
			break;
			
		// No phase guard: equipping the jet pack sets phase 7 whenever it happens.
		case QuestGameEvent.EquipItem:
			
			Item equippedItem = parameter as Item;
			if(!equippedItem.isEmpty() && equippedItem.getTangibleData().guid == jetPackGUID)
			{
				UpdatePhase(quest, 7);
				SetDoorsForState(quest);
				SetGoalsForState(quest);
			}
			
			break;
		
		case QuestGameEvent.ReceivedItem:

			tempItem = parameter as Item;
			if(tempItem.isEmpty()) break;
			
			if(CompletedPhase < 4)
			{
				// A resource counts if the received item is that resource or the inventory already
				// holds its required amount; the schematic counts if received, held or learned.
				// For example, four resources at 15 each plus a held schematic gives 5, which is
				// more than 4, so the phase becomes 4.
				int itemsReceived = 0;
				for(int i = 0; i < resources.Length; i++)
				{
					if(tempItem.TangibleGUID == resources[i] || quest.owner.Container.inventory.getTotal(resources[i]) >= amountRequired[i])
						itemsReceived++;
				}
				
				if(tempItem.TangibleGUID == schematicGUID || quest.owner.Container.inventory.getTotal(schematicGUID) > 0 || quest.owner.Container.schematicList.ContainsGUID(schematicGUID))
					itemsReceived++;
				
				itemsTakenFromChest = itemsReceived;
				if(itemsTakenFromChest > resources.Length)
					UpdatePhase(quest, 4);

				SetDoorsForState(quest);
				SetGoalsForState(quest);
			}
			
			// Runs after the block above, so the same event that just set phase 4 is also tested
			// for the jet pack, moving phase 4 or 5 to 6.
			if(CompletedPhase >=4 && CompletedPhase < 6)
			{
				tempItem = parameter as Item;
				if(!tempItem.isEmpty() && tempItem.getTangibleData().guid == jetPackGUID)
				{
					UpdatePhase(quest, 6);
				}
				SetDoorsForState(quest);
				SetGoalsForState(quest);
			}
			break;
		
		// Using the schematic item sets learnedSchem, which OnUpdate turns into phase 5 while in
		// phase 4; a null parameter leaves the method.
		case QuestGameEvent.ActivatedItem:
			
			tempItem = parameter as Item;
			if(tempItem == null)
				return;
			
			if(tempItem.TangibleGUID == schematicGUID)
			{
				learnedSchem = true;
			}

			break;
		
		// Copies the item into the first empty slot; with all four slots filled, the item is not
		// tracked.
		case QuestGameEvent.CraftHopperAdded:
			tempItem = parameter as Item;
			
			for(int i = 0; i < resources.Length; i++)
			{
				if(fakeHopper[i].isEmpty())
				{
					fakeHopper[i].Set(tempItem);
					break;
				}
			}
			break;
		
		// Clears the first slot matching both GUID and charge count, so a removal whose charges
		// differ from the stored slot clears nothing.
		case QuestGameEvent.CraftHopperRemoved:
			tempItem = parameter as Item;
			for(int i = 0; i < resources.Length; i++)
			{
				if(fakeHopper[i].TangibleGUID == tempItem.TangibleGUID && fakeHopper[i].Charges == tempItem.Charges)
				{
					fakeHopper[i].Empty();
					break;
				}
			}
			break;
		
		default:
			break;
		}
	}
	
	/// <summary>
	/// Each call unpowers the 2x4 door. Phases 1 to 7 power the 1x2 door, while phases 0 and 8
	/// unpower the hatch instead. Nothing in this method powers the hatch, so it stays powered from
	/// OnAdded or OnLoaded until phase 0 or 8.
	/// </summary>
	void SetDoorsForState(Quest quest)
	{
		quest.UnPowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_door_2x4_side_pp.asset$EC34AC41-2DC7-411D-9786-8184FAC28EBD" ); // door power_on
		if(CompletedPhase > 0 && CompletedPhase < 8)
			quest.PowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_door_1x2_pp.asset$D3AF4B5E-F669-4B2C-94D2-7052AD5A2FD1" ); // door power_off
		else
			quest.UnPowerPlaceable( "SaveRelayAPI.unitypackage::prog_ptp_lvrcr_hatch.asset$CA03EAEE-7A06-4D75-837A-5CE1B5E65DC8" ); // door power_off
	}
	
	/// <summary>
	/// Sets three goal slots, with their text keys and done flags, for phases 1 to 8; phase 0 and
	/// values above 8 leave the goals unchanged.
	/// </summary>
	void SetGoalsForState(Quest quest)
	{
		switch(CompletedPhase)
		{
		case 1:
			quest.SetGoalInfo( 0, "TutProgObj1p6p1", false);
			quest.SetGoalInfo( 1, "TutProgObj2p6p1", false);
			quest.SetGoalInfo( 2, string.Empty, false);
			break;
		case 2:
			quest.SetGoalInfo( 0, "TutProgObj1p6p1", true);
			quest.SetGoalInfo( 1, "TutProgObj2p6p1", false);
			quest.SetGoalInfo( 2, string.Empty, false);
			break;
		case 3:
			quest.SetGoalInfo( 0, "TutProgObj1p6p1", true);
			quest.SetGoalInfo( 1, "TutProgObj2p6p1", true);
			quest.SetGoalInfo( 2, string.Format("TutProgObj3p6p1", itemsTakenFromChest, resources.Length + 1 ), false);
			break;
		case 4:
			quest.SetGoalInfo( 0, string.Format("TutProgObj3p6p1", resources.Length + 1, resources.Length + 1 ), true);
			quest.SetGoalInfo( 1, "TutProgObj1p6p2", false);
			quest.SetGoalInfo( 2, string.Empty, false);
			break;
		case 5:
			quest.SetGoalInfo( 0, "TutProgObj2p6p2", false);
			quest.SetGoalInfo( 1, "TutProgObj3p6p2", false);
			quest.SetGoalInfo( 2, "TutProgObj4p6p2", false);
			break;
		case 6:
				quest.SetGoalInfo( 0, "TutProgObj5p6p2", false);
				quest.SetGoalInfo( 1, "TutProgObj6p6p2", false);
				quest.SetGoalInfo( 2, string.Empty, false);
			break;
		case 7:
				quest.SetGoalInfo( 0, "TutProgObj5p6p2", true);
				quest.SetGoalInfo( 1, "TutProgObj7p6p2", false);
				quest.SetGoalInfo( 2, "TutProgObj8p6p2", false);
			break;
		case 8:
			quest.SetGoalInfo( 0, "TutProgObj5p6p2", true);
			quest.SetGoalInfo( 1, "TutProgObj7p6p2", true);
			quest.SetGoalInfo( 2, "TutProgObj5p6p3", false);
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Does nothing from phase 4 on. It tops up each resource so that chest plus inventory reach
	/// the requirement: with 5 in the chest and 3 held, it inserts 7. The schematic is added only
	/// when neither chest nor inventory holds one and it is not yet learned.
	/// </summary>
	void PutItemsInChest(Quest quest)
	{
		if(CompletedPhase >= 4)
		{
			return;
		}

		Placeable placedChest = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
		if(placedChest == null)
		{
			Debug.LogError("Error: could not find placed chest. Was the world changed?"+chestLocation);
			return;
		}

		// if all resources should be there, then we dump all remaining items, and in one case some resources and a schematic, into the chest. we do not take into account items in the fake hopper
		Chest chest;
		Item addItem;
		int amt = 0;
		if(placedChest != null && placedChest.script != null){
			chest = placedChest.script as Chest;
			amt = chest.sack.getTotal(schematicGUID) + quest.owner.Container.inventory.getTotal(schematicGUID);
			if(amt == 0 && quest.owner.Container.schematicList.ContainsGUID(schematicGUID) == false)
			{
				addItem = new Item();
				addItem.TangibleGUID = schematicGUID;
				addItem.Charges = 1;
				chest.sack.Insert(addItem, true,true);
			}
		
			for(int i = 0; i < resources.Length; i++)
			{
				amt = amountRequired[i] - (chest.sack.getTotal(resources[i]) + quest.owner.Container.inventory.getTotal(resources[i]));
				if(amt > 0)
				{
					addItem = new Item();
					addItem.TangibleGUID = resources[i];
					addItem.Charges = amt;
					chest.sack.Insert(addItem, true,true);
				}
			}
		}

	}

	
	/// <summary>
	/// Stores the phase, and on the server sends it to clients as a single byte; phases here stay
	/// within 0 to 8.
	/// </summary>
	void UpdatePhase(Quest quest, int newState)
	{
		CompletedPhase = newState;
		if(gc.net.IsServer == true)
		{
			NetOutgoingMessage message = gc.net.CreateMessage( NetMessageType.QuestScriptBase );
			message.Write( (byte) newState );
			quest.SendMessage(message);
		}
	}

	/// <summary>
	/// Overwrites the local phase with the server's byte; doors and goals are not refreshed here.
	/// </summary>
	public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
	{
		byte nextPhase = msg.ReadByte();
		CompletedPhase = nextPhase;
	}

	/// <summary>
	/// Allows only the quest schematic, whatever the count; any other craft shows a warning banner
	/// and is refused.
	/// </summary>
	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		if (data.guid == schematicGUID)
		{
			return true;
		}

		BannerTextUIAPI.AddWarningBannerText("QUEST_CRAFT_CANCEL");
		return false;
	}

	/// <summary>
	/// Chooses the teleporter by phase: ZONE_TP_1_4 before phase 8, ZONE_TP_PROGRESSIVE at 8 and
	/// above.
	/// </summary>
	void ReloadRecovery(Quest quest)
	{
		string TPiD = ZoneAPI.ZONE_TP_1_4;
		if(CompletedPhase >= 8)
			TPiD = ZoneAPI.ZONE_TP_PROGRESSIVE;
			
		quest.MoveOwnerTo("GU71HL9F-0014-003C-0041-000G4ST8AJZS",TPiD); // load the personal Homezone, at our desired tp, of the desired area. Quick enough, and we don't have to figure out TP to original location.
	}

	/// <summary>
	/// Once per failsafe period, restores progress the player may have lost. If the schematic is
	/// not learned and is in neither the chest nor the inventory, a copy goes into the inventory.
	/// For each resource, inventory plus chest plus hopper is compared to 15: with 10 held, 2 in
	/// the chest and 0 in the hopper, the total is 12, so 3 are inserted.
	/// </summary>
	void FailsafeCheck(Quest quest)
	{
		if(failsafeTimer.expired() == false)
			return;
		
		failsafeTimer.reset();

		Placeable placedChest = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
		if(placedChest == null || placedChest.script == null)
		{
			Debug.LogError("Error: could not find placed chest. Was the world changed?"+chestLocation);
			return;
		}
		Chest chest = placedChest.script as Chest;

		if(learnedSchem == false)
		{
			if(chest.sack.getTotal(schematicGUID) == 0 && quest.owner.Container.inventory.getTotal(schematicGUID) == 0)
			{
				quest.owner.Container.inventory.Insert(new Item(){ TangibleGUID = schematicGUID, Charges = 1 }, true,true);
			}
		}

		for(int i = 0; i < resources.Length; i++)
		{
			amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) +
				chest.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);

			if(amountGathered[i] < amountRequired[i])
			{
				quest.owner.Container.inventory.Insert(new Item(){ TangibleGUID = resources[i], Charges = amountRequired[i] - amountGathered[i] }, true,true);
			}
		}
	}

	/// <summary>
	/// Returns the charges of the first hopper slot holding this GUID, or 0 if none does; a second
	/// slot with the same resource is not added.
	/// </summary>
	int GetFakeHopperCharges(string guid)
	{
		for(int i = 0; i < resources.Length; i++)
		{
			if(fakeHopper[i].TangibleGUID == guid)
			{
				return fakeHopper[i].Charges;
			}
		}

		return 0;
	}
}
