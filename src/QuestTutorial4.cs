/*
 * Runs a tutorial step in which the owner activates a chest holding wood and then has enough wood,
 * keeping the stage in customData under "lastGoalCompleted". On the server, GoalSwitch fills the
 * chest at a fixed point once per session, holds early stages at SAPLINGPLANTED, and republishes
 * goal texts when the stage changes or a refresh is forced. OnGameEvent advances to
 * PORTALDISCOVERED when the chest is activated and to COMPLETED when the owner has enough wood. It
 * also mirrors craft-hopper additions and removals in fakeHopper. FailsafeCheck periodically tops
 * the owner's wood back up, and stage changes reach clients as one byte.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_4")]
public class QuestTutorial4 : QuestScript
{
	enum goalStage
	{
		START,
		SAPLINGPLANTED,
		PORTALDISCOVERED,
		COMPLETED
	}

	/// <summary>
	/// Per instance and not persisted, so the chest is filled again after each load while the quest
	/// is incomplete.
	/// </summary>
	private bool handledChest = false;
	private bool forceGoalUpdate = false;

	/// <summary>
	/// Tile position of the chest; marker and activation checks accept anything within 2 units of
	/// it.
	/// </summary>
	private Point chestLocation = new Point(147, 66);
	private string schematicGUID = "5f9e373f-b029-4432-8fa6-61efd43902ae"; //ColorfulScales
	/// <summary>
	/// resources and amountRequired are parallel arrays: resources[i] needs amountRequired[i]
	/// units, here 10 wood.
	/// </summary>
	private string[] resources = {
		"4df74e82-d25b-4523-98f8-65917fe5905a" //Wood 
	};

	private int[] amountRequired = {
		10
	};
	private int[] amountGathered = new int[1];

	private Timer failsafeTimer = new Timer(15f);

	/// <summary>
	/// Local record of hopper contents so FailsafeCheck counts wood moved out of the inventory into
	/// a hopper; the events only touch the first resources.Length slots.
	/// </summary>
	private Item[] fakeHopper = new Item[4];


	public int lastGoalCompleted
	{
		get
		{
			int val = 0;
			customData.get<int>("lastGoalCompleted", out val);
			return val;
		}
		set
		{
			customData.set("lastGoalCompleted", value);
		}
	}

	public override void OnAdded(Quest quest)
	{
		if (gc.net.IsClient)
			return;

		GoalSwitch(quest);
	}
	
	public override void OnLoaded(Quest quest)
	{
		if (gc.net.IsClient)
			return;

		ReloadRecovery(quest);
		
		// Forces goal texts to be resent on the next GoalSwitch outside "Moon_C".
		forceGoalUpdate = true;
	}
	
	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		switch(lastGoalCompleted)
		{
		case 0:
		case 1:
		case 2:
		case 3:
			// Stages 0–3 are every defined stage, so a marker near the chest is marked at any
			// stage.
			if(Vector2.Distance(marker.GetPosition(), new Vector2(chestLocation.x, chestLocation.y)) < 2)
				return true;
			break;
		}
		
		return false;
	}
	
	public override void OnUpdate(Quest quest)
	{
		//wait for player to move to new teleport world
		if( quest.owner.currentWorld == null || quest.owner.currentWorld.worldID <= 3 )
			return;

		if (gc.net.IsClient)
			return;
				
		GoalSwitch(quest);

		// Runs after GoalSwitch so handledChest is already set in the update where the chest is
		// filled.
		FailsafeCheck(quest);
	}

	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		// Only the ColorfulScales schematic may be crafted; anything else is refused with a
		// warning.
		if(data.guid == schematicGUID)
			return true;
		else
		{
			BannerTextUIAPI.AddWarningBannerText("If you craft this the story won't progress for you. You'll have to reload to get it back. If you accidentally did it already, crafting 15 Wood should start the story again.");
			return false;
		}
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		switch(evt)
		{
		case QuestGameEvent.ActivatedPlaceable:
			// Activation counts only before PORTALDISCOVERED, so the help text and stage change
			// happen once.
			if(lastGoalCompleted < (int)goalStage.PORTALDISCOVERED)
			{
				Placeable p = parameter as Placeable;
				if(Vector2.Distance(new Vector2(chestLocation.x, chestLocation.y), p.GetPosition()) < 2)
				{
					SetLastGoal(quest, (int)goalStage.PORTALDISCOVERED);
					
					if( gc.net.IsServer )
					{
						quest.owner.playerLink.SendTutorialHelp( 260.0f, 35.0f, "We made it! That rainbow scale portal stabilised. It's just a shame the forest has to be destroyed..." );
					}
					else
					{
						StatsUIAPI.SendTutorialHelp(260.0f, 35.0f, "We made it! That rainbow scale portal stabilised. It's just a shame the forest has to be destroyed..." );
					}
					
					forceGoalUpdate = true;
				}
			}
			break;

		case QuestGameEvent.ReceivedItem:
			Item item = parameter as Item;
			
			if (item == null || item.isEmpty()) 
				break;
			
			if(lastGoalCompleted < (int)goalStage.COMPLETED)
			{
				int itemsValidForComplete = 0;
				
				for(int i = 0; i < resources.Length; i++)
				{
					// A resource passes if the received stack alone meets its amount or the
					// inventory total does. For example, a single received stack of 10 wood passes
					// on its own, while holding 7 in the inventory and receiving a stack of 2 does
					// not.
					if ((item.TangibleGUID == resources[i] && item.Charges >= amountRequired[i]) ||
					    quest.owner.Container.inventory.getTotal(resources[i]) >= amountRequired[i])
					{
						itemsValidForComplete++;
					}
				}
				
				// Every resource must pass; with one resource, that is a single passing check.
				if(itemsValidForComplete >= resources.Length)
				{
					
					SetLastGoal(quest, (int)goalStage.COMPLETED);
					forceGoalUpdate = true;
				}
			}
			break;
		
		case QuestGameEvent.CraftHopperAdded:
			Item newHopper = parameter as Item;
			
			for(int i = 0; i < resources.Length; i++)
			{
				// A null slot takes a copy of the added stack's GUID and charges, an existing
				// empty slot is overwritten with Set, and an occupied slot leaves the addition
				// unrecorded.
				if(fakeHopper[i] == null)
					fakeHopper[i] = new Item {TangibleGUID = newHopper.TangibleGUID, Charges = newHopper.Charges};
				else if(fakeHopper[i].isEmpty())
				{
					fakeHopper[i].Set(newHopper, false);
					break;
				}
			}
			break;
			
		case QuestGameEvent.CraftHopperRemoved:
			Item removedHopper = parameter as Item;
			
			for(int i = 0; i < resources.Length; i++)
			{
				if(fakeHopper[i] == null)
					continue;
				
				// Clears the first slot whose GUID and charge count both match, so a removal with
				// a different count matches nothing.
				if(fakeHopper[i].TangibleGUID == removedHopper.TangibleGUID && fakeHopper[i].Charges == removedHopper.Charges)
				{
					fakeHopper[i].Empty(true);
					break;
				}
			}
			break;
		}
	}
	
	void GoalSwitch(Quest quest)
	{
		int lastGoalCompletedCopy = lastGoalCompleted;

		// The forced refresh only applies outside "Moon_C"; inside it the flag stays set until the
		// owner leaves.
		if( forceGoalUpdate && quest.owner.currentWorld != null && quest.owner.currentWorld.name != "Moon_C")
		{
			lastGoalCompletedCopy = -1;
			forceGoalUpdate = false;
		}

		// Fills the chest once per session, and only when the owner is in a world other than
		// "Moon_C" and the quest isn't complete.
		if(!handledChest && quest.owner.currentWorld != null && quest.owner.currentWorld.name != "Moon_C" && lastGoalCompleted < (int)goalStage.COMPLETED)
		{
			PutItemsInChest(quest);
			handledChest = true;
		}
		
		switch( (goalStage)lastGoalCompleted )
		{
		case goalStage.START:
		case goalStage.SAPLINGPLANTED:
			
			// START is promoted to SAPLINGPLANTED, and in both stages Portal_Blue_0 is unpowered
			// on every update.
			SetLastGoal(quest, (int)goalStage.SAPLINGPLANTED);
			quest.UnPowerPlaceable("48a48a32-5b93-4adc-a357-4682e9141249");//Portal_Blue_0
			break;
		}
		
		//If the goal state has been changed above we send the message 
		if( lastGoalCompleted != lastGoalCompletedCopy )
		{
			quest.SetGoalInfo(0, "The ground is pretty exposed here. It'd be awkward if something happened to that portal device", lastGoalCompleted >= (int)goalStage.PORTALDISCOVERED);
			quest.SetGoalInfo(1, "Gather 10 more wood - then I'll be prepared for anything", lastGoalCompleted >= (int)goalStage.COMPLETED);
				
			// PORTALDISCOVERED has no case here; reaching it only changes the goal ticks.
			switch( (goalStage)lastGoalCompleted )
			{
			case goalStage.START:
			case goalStage.SAPLINGPLANTED:
				quest.PowerPlaceable("0ec0d9b8-1391-4c29-8fa0-5dbd7534197f");//portalFree
				quest.UnPowerPlaceable("a8872acb-a5dc-4b41-932a-502774de75cf");//Rope_EP39
				break;

			case goalStage.COMPLETED:
				// Runs on a stage change or forced refresh at COMPLETED: it completes the quest
				// and grants one Tutorial XP.
				quest.SetState(QuestState.Complete);
				quest.owner.Stats.research.AddXP (KnowledgeCategory.Tutorial, (uint)1);
				break;
			}
		}
	}

	void SetLastGoal(Quest quest, int newState)
	{
		lastGoalCompleted = newState;
		if(gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage(0);
			msg.Write((byte)newState);
			quest.SendMessage(msg);
		}
	}
	
	public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
	{
		int newState = msg.ReadByte();
		lastGoalCompleted = newState;
	}
	
	void ReloadRecovery(Quest quest)
	{
		string teleportG = "TutorialTPBronze";

		quest.MoveOwnerTo("TutorialMoon_C", teleportG);
	}

	void PutItemsInChest(Quest quest)
	{
		// The chest is looked up by its tile; a missing placeable logs an error and inserts
		// nothing.
		Placeable plc = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
		if(plc == null)
		{
			Debug.LogError("Failed to find chest for Quest 4 at point "+chestLocation);
			return;
		}

		int amountToInsert = 0;

		if(plc != null && plc.script != null)
		{
			Chest chest = (Chest)plc.script;
			
			for(int i = 0; i < resources.Length; i++)
			{
				// Past PORTALDISCOVERED only the shortfall is added; for example, 3 in the chest
				// plus 4 carried leaves 10 − 7 = 3 to insert. Otherwise the full 10 goes in.
				if(lastGoalCompleted > (int)goalStage.PORTALDISCOVERED)
				{
					amountToInsert = amountRequired[i] - (chest.sack.getTotal(resources[i]) + quest.owner.Container.inventory.getTotal(resources[i]));
				}
				else
					amountToInsert = amountRequired[i];

				// A zero or negative shortfall inserts nothing.
				if(amountToInsert > 0)
				{
					Item itemToInsert = new Item{TangibleGUID = resources[i], Charges = amountToInsert};
					chest.sack.Insert(itemToInsert, true, true);
				}
			}
		}
	}

	void FailsafeCheck(Quest quest)
	{
		// Waits until the chest has been filled before topping up the inventory.
		if(!handledChest)
			return;
		
		if(!failsafeTimer.expired())
			return;
		
		failsafeTimer.reset();
		
		Placeable plc = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
		if(plc == null || plc.script == null)
		{
			Debug.LogError("Failed to find chest for Quest 4 at point "+chestLocation);
			return;
		}

		Chest chest = (Chest)plc.script;

		for(int i = 0; i < resources.Length; i++)
		{
			// Example: 4 carried, 3 in the chest and 2 in the hopper make 9, so 1 wood is inserted
			// into the inventory to reach 10.
			amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) + chest.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);

			if(amountGathered[i] < amountRequired[i])
				quest.owner.Container.inventory.Insert(new Item{TangibleGUID = resources[i], Charges = amountRequired[i] - amountGathered[i]}, true, true);
		}
	}

	/// <summary>
	/// Returns the charges of the first hopper slot holding the GUID, or 0 if none does; null slots
	/// passed on the way are replaced with new empty Items.
	/// </summary>
	private int GetFakeHopperCharges(string guid)
	{
		for(int i = 0; i < fakeHopper.Length; i++)
		{
			if(fakeHopper[i] == null)
				fakeHopper[i] = new Item();
			else if(fakeHopper[i].TangibleGUID == guid)
				return fakeHopper[i].Charges;
		}

		return 0;
	}
}
