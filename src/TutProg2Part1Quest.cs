/*
 * Runs a later tutorial step as a server-side phase machine, stored in custom data and mirrored to
 * clients by a one-byte message. OnUpdate spawns missing creatures for four spawn groups and
 * advances phases as the owner climbs past y 75, then nears two fixed points. Activating two
 * specific placeables moves to phase 5 and then 6, and phase 6 calls ExitTutorial, which unlocks
 * codex entries, teaches schematics, warps the owner to the overworld and completes the quest.
 * Doors and goal texts are reapplied after each change and on a timer. After a reload, the owner
 * is moved to a checkpoint for the phase, and spawning is retried on the next three refreshes.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutProg2Part1Quest")]
public class TutProg2Part1Quest : QuestScript
{
	/// <summary>
	/// Each group pairs a creature GUID with three spawn points. The first and third groups use the
	/// same GUID, but the 100-unit scan around (315,95) does not reach the third group's points
	/// near (116,99), about 199 away, so they are counted separately.
	/// </summary>
	string firstCreatureGUID = "GU71HL9F-0011-0019-001C-00009K29NH6M"; // Bacterium 4
	UnityEngine.Vector2[] firstSpawnLocs = new UnityEngine.Vector2[3] { new UnityEngine.Vector2(315,95), new UnityEngine.Vector2(323,95), new UnityEngine.Vector2(330,95) };
	string secondCreatureGUID = "GU71HL9F-0011-0019-001C-00009KGD2CZN"; // Bacterium 
	UnityEngine.Vector2[] secondSpawnLocs = new UnityEngine.Vector2[3] { new UnityEngine.Vector2(247,97), new UnityEngine.Vector2(256,97), new UnityEngine.Vector2(265,97) };
	string thirdCreatureGUID = "GU71HL9F-0011-0019-001C-00009K29NH6M"; // Bacterium 4
	UnityEngine.Vector2[] thirdSpawnLocs = new UnityEngine.Vector2[3] { new UnityEngine.Vector2(116,99), new UnityEngine.Vector2(130,99), new UnityEngine.Vector2(143,99) };
	string fourthCreatureGUID = "GU71HL9F-0011-0019-001C-00009KGD2CZN"; // Bacterium 
	UnityEngine.Vector2[] fourthSpawnLocs = new UnityEngine.Vector2[3] { new UnityEngine.Vector2(54,69), new UnityEngine.Vector2(62,69), new UnityEngine.Vector2(70,85) };

	/// <summary>
	/// Backed by customData under "completed_phase", so the phase survives save and reload.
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

	/// <summary>
	/// Set to 3 by OnLoaded; each refresh in OnUpdate lowers it and retries SpawnTargets, and
	/// SpawnTargets sets it to 0 once first-group creatures are found.
	/// </summary>
	int reloadCheck = 0;

	/// <summary>
	/// Period of the refresh block in OnUpdate.
	/// </summary>
	Timer stateTimer = new Timer(3);


	// Called when the quest is first added to the owner piece (entity)
	public override void OnAdded(Quest quest) {
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::switch_sr_powerbutton_pressed.asset$8C673D01-7107-4EA2-857E-8B16E96D8A6C");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_lvrpd_button_toggle.asset$3C4E2E09-54D8-48B5-A83A-EB1B8058198C");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light.asset$EDAC8319-F018-4FF8-AD21-E68EA1E6DDA8");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_altar_crystal.asset$06A4B288-56F0-440C-95C6-5824F8AFDB48");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_ptp_door_1x2_pp.asset$BC58F2B0-1A3A-45E7-9476-EDC5ED8CA90B");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_ptp_door_4x4_pp.asset$419B6F2D-BFE1-4D74-AA0D-ABDC184840C9");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x3.asset$C81F8E09-2B17-4C2F-9287-897E49134183");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_tall.asset$F5B15BC4-B8F0-485B-B6E6-70C203311F2F");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2.asset$20C46EE8-68B5-4BD3-AEE2-52ADA77B8630");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_ptp_door_3x3_pp.asset$D54FEC92-8ED3-41CA-9F15-FFD6A0973ABA");  // pass through
		
		// OnLoaded repeats this whole list, so a placeable added here must also be added there to
		// stay powered after a reload.
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_01.asset$36B1FABD-3157-4F96-82B1-4252BF30BB66");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_02.asset$33817CD2-D6C6-4204-920F-F2CC4B014219");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_03.asset$CAE271A0-AF20-4AA6-8FF4-0117A53086CD");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2_01.asset$4E0C0E01-D39A-4B0A-9895-8C11C3C19B05");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2_02.asset$0EA09A0C-A775-4DB9-A3AA-F68F28468EBD");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2_03.asset$F9144BBB-2F66-44D5-B825-3E40856A1BAE");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_04.asset$4A201606-0013-4E76-B8F9-59BA1AA5D032");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_tall_01.asset$ADFEB33D-C20B-47A3-A091-1D827C5C47E6");  // pass through

		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_05.asset$D4FD092E-892E-4F27-9FA2-DD15C9B208F7");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_06.asset$9569178D-8552-4B18-9A3B-E412794A72B1");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_07.asset$35690160-92BD-4C60-AE52-4751011BE966");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x3_01.asset$655740FA-224F-4D81-B913-0B6F4852E120");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x3_02.asset$67E82124-9D9D-4038-9CAC-547C15D9B119");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_08.asset$C97CD59D-11D1-4FF3-8572-9074EDFB0CC1");  // pass through

		
		// Clients stop here; phase logic runs only on the server.
		if(gc.net.IsClient)
			return;
		
		SetDoorsForState(quest);
		SetGoalsForState(quest);
	}

	// called by ScriptedPlaceable or ScriptedItem to re-add the quest. We need to set our Placeable object indexes again.
	public override void OnLoaded(Quest quest) {
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::switch_sr_powerbutton_pressed.asset$8C673D01-7107-4EA2-857E-8B16E96D8A6C");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_lvrpd_button_toggle.asset$3C4E2E09-54D8-48B5-A83A-EB1B8058198C");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light.asset$EDAC8319-F018-4FF8-AD21-E68EA1E6DDA8");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_altar_crystal.asset$06A4B288-56F0-440C-95C6-5824F8AFDB48");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_ptp_door_1x2_pp.asset$BC58F2B0-1A3A-45E7-9476-EDC5ED8CA90B");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_ptp_door_4x4_pp.asset$419B6F2D-BFE1-4D74-AA0D-ABDC184840C9");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x3.asset$C81F8E09-2B17-4C2F-9287-897E49134183");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_tall.asset$F5B15BC4-B8F0-485B-B6E6-70C203311F2F");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2.asset$20C46EE8-68B5-4BD3-AEE2-52ADA77B8630");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_ptp_door_3x3_pp.asset$D54FEC92-8ED3-41CA-9F15-FFD6A0973ABA");  // pass through
		
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_01.asset$36B1FABD-3157-4F96-82B1-4252BF30BB66");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_02.asset$33817CD2-D6C6-4204-920F-F2CC4B014219");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_03.asset$CAE271A0-AF20-4AA6-8FF4-0117A53086CD");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2_01.asset$4E0C0E01-D39A-4B0A-9895-8C11C3C19B05");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2_02.asset$0EA09A0C-A775-4DB9-A3AA-F68F28468EBD");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2_03.asset$F9144BBB-2F66-44D5-B825-3E40856A1BAE");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_04.asset$4A201606-0013-4E76-B8F9-59BA1AA5D032");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_tall_01.asset$ADFEB33D-C20B-47A3-A091-1D827C5C47E6");  // pass through

		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_05.asset$D4FD092E-892E-4F27-9FA2-DD15C9B208F7");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_06.asset$9569178D-8552-4B18-9A3B-E412794A72B1");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_07.asset$35690160-92BD-4C60-AE52-4751011BE966");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x3_01.asset$655740FA-224F-4D81-B913-0B6F4852E120");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x3_02.asset$67E82124-9D9D-4038-9CAC-547C15D9B119");  // pass through
		quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_08.asset$C97CD59D-11D1-4FF3-8572-9074EDFB0CC1");  // pass through

		
		if(gc.net.IsClient)
			return;

		// Teleports first, so the owner stands at the saved phase's checkpoint before doors and
		// goals are reapplied.
		ReloadRecovery(quest);
		SetDoorsForState(quest);
		SetGoalsForState(quest);

		reloadCheck = 3;
	}


	/// <summary>
	/// Here base.OnUpdate runs only on the server, after the client return. Phase 0 spawns
	/// creatures and moves to 1; phase 1 moves to 2 once y exceeds 75. Phases 4 and above change
	/// only through events.
	/// </summary>
	public override void OnUpdate(Quest quest) {
		
		if(gc.net.IsClient)
			return;
		
		base.OnUpdate(quest);
		
		int lastState = CompletedPhase;
		switch(CompletedPhase)
		{
			case 0:
				SpawnTargets(quest);

				UpdatePhase(quest, 1);
				break;
			case 1:
				if(quest.owner.pos.y > 75)
				{
					UpdatePhase(quest, 2);
				}
				break;
			case 2:
			case 3:
				// Case 3 shares this code; the guard makes the lore unlock happen only on the move
				// from 2 to 3. For example, at (230,112) the distance is 9, so the phase becomes
				// 3.
				if(CompletedPhase < 3)
				{
					if(Vector2.Distance(quest.owner.pos, new Vector2(221,112)) < 20)
					{
						UpdatePhase(quest, 3);
						quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000C-00015RK4COXM"),0); // Embryo
					}
				}
				
				// Tested in phase 2 as well, so reaching (42,63) directly moves to 4 and skips
				// phase 3 and its lore unlock.
				if(Vector2.Distance(quest.owner.pos, new Vector2(42,63)) < 20)
				{
					UpdatePhase(quest, 4);
				}
				break;
			default:
				
				break;
		}
		
		if(CompletedPhase == 0 || lastState != CompletedPhase || stateTimer.expired()) // for long loads, the items may not render correctly, and may reset the door default state. Periodically update.
		{
			UpdatePhase(quest, CompletedPhase);
			SetDoorsForState(quest);
			SetGoalsForState(quest);
			stateTimer.reset();

			// Each refresh during the reload window calls SpawnTargets again, which spawns any
			// creatures still missing.
			if(reloadCheck > 0)
			{
				reloadCheck--;
				SpawnTargets(quest);
			}
		}
		
		// Applies the effect on every tick while health is below 75% of max.
		if(quest.owner.health < quest.owner.maxHealth * 0.75f)
		{
			quest.owner.ApplyEffect("GU71HL9F-0011-0019-001C-0000PBBFN9LN", quest.owner);
		}
	}
	
	/// <summary>
	/// Phase 4 marks the placeable whose activation gives phase 5, and phase 5 marks the one that
	/// gives phase 6; other phases mark nothing.
	/// </summary>
	public override bool OnCheckMarked(Quest quest, IEventMarker marker) {
		
		switch(CompletedPhase)
		{
		case 4:
			if(quest.CheckPlaceable(marker, "SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_07.asset$35690160-92BD-4C60-AE52-4751011BE966"))
			{
				return true;
			}
			break;
		case 5:
			if(quest.CheckPlaceable(marker, "SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_08.asset$C97CD59D-11D1-4FF3-8572-9074EDFB0CC1"))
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
			
			// Both tests run on each activation. The first placeable moves any phase below 5 to 5,
			// even phase 0; the second moves any phase below 6 to 6, skipping 5 if activated
			// first.
			if(CompletedPhase < 5 && quest.CheckPlaceable(parameter, "SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_07.asset$35690160-92BD-4C60-AE52-4751011BE966"))
			{
				UpdatePhase(quest, 5);
				SetDoorsForState(quest);
				SetGoalsForState(quest);
			}
			
			if(CompletedPhase < 6 && quest.CheckPlaceable(parameter, "SaveRelayAPI.unitypackage::cave_oxygen_supply_1_shaft_light_08.asset$C97CD59D-11D1-4FF3-8572-9074EDFB0CC1"))
			{
				UpdatePhase(quest, 6);
				SetDoorsForState(quest);
				SetGoalsForState(quest);
				// Ends the quest here: the owner is warped out and the quest is completed and
				// flagged for removal.
				ExitTutorial(quest);
			}
			
			
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// The 3x3 door is powered in phases 0 and 1 and unpowered from phase 2. From phase 5, a
	/// further 2x2 door, not in the OnAdded list, is powered; nothing here unpowers it.
	/// </summary>
	void SetDoorsForState(Quest quest)
	{
		if(CompletedPhase < 2)
		{
			quest.PowerPlaceable("SaveRelayAPI.unitypackage::prog_ptp_door_3x3_pp.asset$D54FEC92-8ED3-41CA-9F15-FFD6A0973ABA"); // door power_on
		}
		else
		{
			quest.UnPowerPlaceable("SaveRelayAPI.unitypackage::prog_ptp_door_3x3_pp.asset$D54FEC92-8ED3-41CA-9F15-FFD6A0973ABA"); // door power_off
		}

		if(CompletedPhase >= 5)
		{
			quest.PowerPlaceable("SaveRelayAPI.unitypackage::cave_door_2x2_15.asset$B7BC0499-A453-4D08-A62D-83F76A21A097"); // door power_on
		}
	}
	
	/// <summary>
	/// Sets three goal slots for phases 0 to 6; higher phases leave the goals unchanged.
	/// </summary>
	void SetGoalsForState(Quest quest)
	{
		switch(CompletedPhase)
		{
		case 0:
		case 1:
			quest.SetGoalInfo( 0, "TutProgObj1p7p1", false);
			quest.SetGoalInfo( 1, "TutProgObj2p7p1", false);
			quest.SetGoalInfo( 2, string.Empty, false);
			break;
		case 2:
		case 3:
			quest.SetGoalInfo( 0, "TutProgObj1p7p1", false);
			quest.SetGoalInfo( 1, "TutProgObj4p7p1", false);
			quest.SetGoalInfo( 2, string.Empty, false);
			break;
		case 4:
			quest.SetGoalInfo( 0, "TutProgObj1p7p1", true);
			quest.SetGoalInfo( 1, "TutProgObj5p7p1", false);
			quest.SetGoalInfo( 2, string.Empty, false);
			break;
		case 5:
			quest.SetGoalInfo( 0, "TutProgObj1p7p1", true);
			quest.SetGoalInfo( 1, "TutProgObj5p7p1", true);
			quest.SetGoalInfo( 2, "TutProgObj1p8p2", false);
			break;
		case 6:
			quest.SetGoalInfo( 0, "TutProgObj1p7p1", true);
			quest.SetGoalInfo( 1, "TutProgObj5p7p1", true);
			quest.SetGoalInfo( 2, "TutProgObj1p8p2", true);
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// For each of the four groups, collects entities within 100 units of the group's first point,
	/// counts creatures with the group's GUID, and spawns at the first (3 minus count) points. With
	/// one found, it spawns at points 0 and 1; with 3 or more, it spawns none. Spawned creatures
	/// are exempt from auto cleanup.
	/// </summary>
	void SpawnTargets(Quest quest)
	{
		Creature creature;

		// One buffer is reused by all four range queries.
		Entity[] loadedTargets = new Entity[16];
		int targetsCount = 0;
		quest.owner.EOSWorld.getEntitiesInRange(firstSpawnLocs[0], 100.0f, null, ref loadedTargets);
		for(int i = 0; i < loadedTargets.Length; i++)
		{
			if(loadedTargets[i] != null && loadedTargets[i].entityTypeID == EntityType.Creature)
			{
				creature = (Creature)loadedTargets[i];
				if(creature.data.guid == firstCreatureGUID)
				{
					targetsCount++;
				}
			}			
		}
		
		for(int i = 0; i < firstSpawnLocs.Length - targetsCount; i++)
		{
			creature = EGame.i.getCreatureFactory().Create( EGame.i.getDatabase().getTangible<CreatureData>(firstCreatureGUID), quest.owner.currentWorld, firstSpawnLocs[i].x, firstSpawnLocs[i].y, false );
			creature.allowAutoCleanup = false;
		}

		// Only the first group decides whether the reload retries stop.
		if(targetsCount > 0)
			reloadCheck = 0;

		targetsCount = 0;
		quest.owner.EOSWorld.getEntitiesInRange(secondSpawnLocs[0], 100.0f, null, ref loadedTargets);
		for(int i = 0; i < loadedTargets.Length; i++)
		{
			if(loadedTargets[i] != null && loadedTargets[i].entityTypeID == EntityType.Creature)
			{
				creature = (Creature)loadedTargets[i];
				if(creature.data.guid == secondCreatureGUID)
				{
					targetsCount++;
				}
			}			
		}
		
		for(int i = 0; i < secondSpawnLocs.Length - targetsCount; i++)
		{
			creature = EGame.i.getCreatureFactory().Create( EGame.i.getDatabase().getTangible<CreatureData>(secondCreatureGUID), quest.owner.currentWorld, secondSpawnLocs[i].x, secondSpawnLocs[i].y, false );
			creature.allowAutoCleanup = false;
		}

		targetsCount = 0;
		quest.owner.EOSWorld.getEntitiesInRange(thirdSpawnLocs[0], 100.0f, null, ref loadedTargets);
		for(int i = 0; i < loadedTargets.Length; i++)
		{
			if(loadedTargets[i] != null && loadedTargets[i].entityTypeID == EntityType.Creature)
			{
				creature = (Creature)loadedTargets[i];
				if(creature.data.guid == thirdCreatureGUID)
				{
					targetsCount++;
				}
			}			
		}
		
		for(int i = 0; i < thirdSpawnLocs.Length - targetsCount; i++)
		{
			creature = EGame.i.getCreatureFactory().Create( EGame.i.getDatabase().getTangible<CreatureData>(thirdCreatureGUID), quest.owner.currentWorld, thirdSpawnLocs[i].x, thirdSpawnLocs[i].y, false );
			creature.allowAutoCleanup = false;
		}

		targetsCount = 0;
		quest.owner.EOSWorld.getEntitiesInRange(fourthSpawnLocs[0], 100.0f, null, ref loadedTargets);
		for(int i = 0; i < loadedTargets.Length; i++)
		{
			if(loadedTargets[i] != null && loadedTargets[i].entityTypeID == EntityType.Creature)
			{
				creature = (Creature)loadedTargets[i];
				if(creature.data.guid == fourthCreatureGUID)
				{
					targetsCount++;
				}
			}			
		}
		
		for(int i = 0; i < fourthSpawnLocs.Length - targetsCount; i++)
		{
			creature = EGame.i.getCreatureFactory().Create( EGame.i.getDatabase().getTangible<CreatureData>(fourthCreatureGUID), quest.owner.currentWorld, fourthSpawnLocs[i].x, fourthSpawnLocs[i].y, false );
			creature.allowAutoCleanup = false;
		}

	}

	/// <summary>
	/// Unlocks codex entries, teaches ten schematics, warps the owner to the middle of the master
	/// pod in the overworld, then completes the quest and flags it for removal.
	/// </summary>
	void ExitTutorial(Quest quest)
	{
		string[] rewards = new string[]{};
		
		string[] AdvancedRecipes = new string[]{
			"GU71HL9F-001D-0021-0027-000DTIXKDE4I", // Adv. Air Filtration
			"GU71HL9F-002A-0014-000A-006C3GYP65RT", // Oxium Ionizer
			"GU71HL9F-002A-0001-000A-002CW9PGN75T", // Portable Fuel Refinery
			"GU71HL9F-002A-0017-000A-00ELQB4EVL7Y", // Mini Gravity Compensator
			"GU71HL9F-002A-000F-000A-0067J6R2N70P", // Portable Pressurization
			"GU71HL9F-002A-000C-000A-0052GVPB94XV", // Thermaswarm Dispenser
			"GU71HL9F-002A-0006-000A-003MYC661SXS", // Portable Digestion Labratory
			"GU71HL9F-002A-0017-000A-00ELQB4EUO8L", // Promethion Stabilizer
			"GU71HL9F-002A-0024-000A-00M9DW572FIB", // Captio Miniaturizer
			"GU71HL9F-002F-0004-000A-006RJHD74PKU", // Operative Jet Pack
		};
		
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000C-00015RK4COXM"),0); // Embryo
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000C-00015S08C5MD"),0); // Lesson 1
		
		// pages of the lesson
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000C-00015S08C5MD"),0);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000C-00015S08C5MD"),1);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000C-00015S08C5MD"),2);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000C-00015S08C5MD"),3);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000C-00015S08C5MD"),4);
		
		// AdvancedOre Guide - Book 2
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000B-00002LOT9KKM"),0);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000B-00002LOT9KKM"),1);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000B-00002LOT9KKM"),2);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("GU71HL9F-000P-000A-000B-00002LOT9KKM"),3);

		
		foreach(string guid in rewards)
		{
			quest.owner.Container.AddReward(new Item(){ TangibleGUID = guid, Charges = 1 });
		}
		
		// Teaches each schematic by GUID through the owner's schematic list.
		foreach( string schem in AdvancedRecipes)
		{
			quest.owner.Container.schematicList.Learn(schem);
		}
		
		// Warps before the quest state changes, so the owner leaves the tutorial world as the
		// quest completes.
		EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, quest.owner, EGame.i.getOverworld());
		quest.SetState( QuestState.Complete );
		quest.markToRemove = true;
	}
	
	/// <summary>
	/// Stores the phase, and on the server sends it to clients as one byte; phases here stay within
	/// 0 to 6.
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
	/// Overwrites the local phase with the server's byte, without refreshing doors or goals.
	/// </summary>
	public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
	{
		byte nextPhase = msg.ReadByte();
		CompletedPhase = nextPhase;
	}

	/// <summary>
	/// Thresholds are tested in rising order, so the highest matching one wins: phases 0 to 2 use
	/// the first teleporter, 3 the second, 4 the third, and 5 and above the fourth. Phase 4 ends at
	/// the third.
	/// </summary>
	void ReloadRecovery(Quest quest)
	{
		string TPiD = "GU71HL9F-0014-002C-0032-000EPGHVWGJ1"; // Phase 1 tp before first egg
		if(CompletedPhase >= 3)
			TPiD = "GU71HL9F-0014-002C-0032-000F8QBKOW8J"; // Phase 2 tp before second lesson
		if(CompletedPhase >= 4)
			TPiD = "GU71HL9F-0014-002C-0032-000F3EVR6IHD"; // Phase 3 tp before entering basement
		if(CompletedPhase >= 5)
			TPiD = "GU71HL9F-0014-002C-0032-000F6LT4L6WT"; // Phase 4 tp before escape
			
		quest.MoveOwnerTo("GU71HL9F-0014-003C-0041-000G4ST8AJZS",TPiD); // load the personal Homezone, at our desired tp, of the desired area. Quick enough, and we don't have to figure out TP to original location.
	}
	
}
