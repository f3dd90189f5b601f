/*
 * Runs a tutorial step in which the owner opens crafting and crafts the ColorfulScales schematic's
 * result, keeping the stage in customData under "lastGoalCompleted". On the server, GoalSwitch
 * promotes START to SAPLINGPLANTED and republishes four goal texts when the stage changes or a
 * refresh is forced. OnGameEvent advances to CRAFTOPENED when the crafting UI opens and to
 * COMPLETED when an item matching the schematic's result is received. Each update also applies a
 * slow effect below 75% health and runs a counted failsafe that refills wood, including wood
 * tracked in fakeHopper. Stage changes reach clients as one byte.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_5")]
public class QuestTutorial5 : QuestScript
{
	enum goalStage
	{
		START,
		SAPLINGPLANTED,
		CRAFTOPENED,
		COMPLETED
	}

	private bool handledChest = false;
	private bool forceGoalUpdate = false;
	/// <summary>
	/// Counts timer expiries; the refill runs on every fourth one, so at most once per four 5-unit
	/// timer periods.
	/// </summary>
	private int failsafeCount = 0;
	private Point chestLocation = new Point(147, 66);
	private string schematicGUID = "5f9e373f-b029-4432-8fa6-61efd43902ae"; //ColorfulScales
	private string[] resources = {
		"4df74e82-d25b-4523-98f8-65917fe5905a" //Wood 
	};
	
	private int[] amountRequired = {
		10
	};
	private int[] amountGathered = new int[1];
	
	private Timer failsafeTimer = new Timer(5f);
	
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
		
		forceGoalUpdate = true;
	}
	
	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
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
		
		FailsafeCheck(quest);

		// Example: with maxHealth 100, the effect is applied on every update while health is below
		// 75.
		if(quest.owner.health < quest.owner.maxHealth * 0.75f)
			quest.owner.ApplyEffect("TutorialSlow", quest.owner);
	}

	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		// Only the ColorfulScales schematic may be crafted; other schematics are refused with a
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
			
		case QuestGameEvent.ReceivedItem:
			Item item = parameter as Item;
			
			if (item == null || item.isEmpty())
				break;
			
			// The schematic is fetched for each non-empty received item so its result GUID can be
			// compared with the item.
			SchematicData schemData = EGame.i.getDatabase().getTangible<SchematicData>(schematicGUID);
			
			// Receiving the result completes the step from any earlier stage, even if crafting was
			// never opened.
			if(lastGoalCompleted < (int)goalStage.COMPLETED && item.TangibleGUID == schemData.result)
			{	
				SetLastGoal(quest, (int)goalStage.COMPLETED);
				
				if( gc.net.IsServer )
				{
					quest.owner.playerLink.SendTutorialHelp( 0.0f, 0.0f, string.Empty );
				}
				else
				{
					StatsUIAPI.SendTutorialHelp( 0.0f, 0.0f, string.Empty );
				}
				
				forceGoalUpdate = true;
			}
				
			break;
			
		case QuestGameEvent.CraftHopperAdded:
			Item newHopper = parameter as Item;
			
			// With a single resource only slot 0 is used: a null slot takes a copy, an empty slot
			// is overwritten, and an occupied slot is left as is.
			for(int i = 0; i < resources.Length; i++)
			{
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
				
				// Removal must match both GUID and charge count to clear a slot.
				if(fakeHopper[i].TangibleGUID == removedHopper.TangibleGUID && fakeHopper[i].Charges == removedHopper.Charges)
				{
					fakeHopper[i].Empty(true);
					break;
				}
			}
			break;
		case QuestGameEvent.UIOpenCrafting:
			//Lazy instead of checking the item created hookup the opening of the crafting ui to next goal.
			if(lastGoalCompleted == (int)goalStage.SAPLINGPLANTED)
			{
				SetLastGoal(quest, (int)goalStage.CRAFTOPENED);
				forceGoalUpdate = true;
			}
			break;
		}
	}
	
	void GoalSwitch(Quest quest)
	{
		int lastGoalCompletedCopy = lastGoalCompleted;
		// The forced refresh applies in any world, including "Moon_C".
		if( forceGoalUpdate  )
		{
			lastGoalCompletedCopy = -1;
			forceGoalUpdate = false;
		}
		
		switch( (goalStage)lastGoalCompleted )
		{
		case goalStage.START:
		case goalStage.SAPLINGPLANTED:
			SetLastGoal(quest, (int)goalStage.SAPLINGPLANTED);
			break;
		}
		
		//If the goal state has been changed above we send the message 
		if( lastGoalCompleted != lastGoalCompletedCopy )
		{
			// Goals 1–3 share the COMPLETED threshold, so they tick together when the result item
			// arrives.
			quest.SetGoalInfo(0, "Crafting mean exploding my base. I need to figure out what to do.", lastGoalCompleted >= (int)goalStage.CRAFTOPENED);
			quest.SetGoalInfo(1, "Craft Colorful Scales from Scale Recipe", lastGoalCompleted >= (int)goalStage.COMPLETED);
			quest.SetGoalInfo(2, "Set up a Hopper to fuel the portal device", lastGoalCompleted >= (int)goalStage.COMPLETED);
			quest.SetGoalInfo(3, "Place Craft Hopper into crafting station", lastGoalCompleted >= (int)goalStage.COMPLETED);
			
			switch( (goalStage)lastGoalCompleted )
			{
			case goalStage.COMPLETED:
			{
				// Runs on a stage change or forced refresh at COMPLETED and grants one Tutorial
				// XP.
				quest.SetState(QuestState.Complete);
				quest.owner.Stats.research.AddXP (KnowledgeCategory.Tutorial, (uint)1);
				break;
			}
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

	void FailsafeCheck(Quest quest)
	{
		if(!failsafeTimer.expired())
			return;
		
		failsafeTimer.reset();

		// The chest lookup comes before the counter, so a missing chest logs an error on each
		// expiry and does not advance the count.
		Placeable plc = quest.owner.EOSWorld.placeableLayer.GetPlaceable(chestLocation);
		if(plc == null || plc.script == null)
		{
			Debug.LogError("Failed to find chest for Quest 4 at point "+chestLocation);
			return;
		}

		Chest chest = (Chest)plc.script;

		failsafeCount++;
		
		// Example: expiries 1–3 only increment the count; the fourth resets it to 0 and proceeds.
		if(failsafeCount < 4)
			return;

		failsafeCount = 0;
		
		// No wood is added once the step is complete, though the count was still reset above.
		if(lastGoalCompleted == (int)goalStage.COMPLETED)
			return;
		
		for(int i = 0; i < resources.Length; i++)
		{
			// Inventory, chest and hopper wood together must reach 10; for example, 6 + 0 + 1 = 7
			// inserts 3 into the inventory.
			amountGathered[i] = quest.owner.Container.inventory.getTotal(resources[i]) + chest.sack.getTotal(resources[i]) + GetFakeHopperCharges(resources[i]);
			
			if(amountGathered[i] < amountRequired[i])
				quest.owner.Container.inventory.Insert(new Item{TangibleGUID = resources[i], Charges = amountRequired[i] - amountGathered[i]}, true, true);
		}
	}
	
	/// <summary>
	/// Returns the charges of the first slot holding the GUID, or 0 if none does; null slots passed
	/// on the way are replaced with empty Items.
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
