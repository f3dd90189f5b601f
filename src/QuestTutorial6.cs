/*
 * Runs a tutorial step in which the owner opens the character UI, equips the ColorfulScales result
 * and then holds it, storing the stage in customData under "lastGoalCompleted". On the server,
 * GoalSwitch promotes START to SAPLINGPLANTED and, when the stage changes or a refresh is forced,
 * republishes three goal texts. Reaching COMPLETED_2 powers a placeable and completes the quest.
 * OnGameEvent sets stages directly from equip, hold and UI-open events. Crafting is refused
 * throughout, each update slows the owner below 75% health, and stage changes reach clients as one
 * byte.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_6")]
public class QuestTutorial6 : QuestScript
{
	/// <summary>
	/// COMPLETED (3) and COMPLETED_2 (4) are separate steps; only COMPLETED_2 finishes the quest.
	/// </summary>
	enum goalStage
	{
		START,
		SAPLINGPLANTED,
		READ_LEA,
		COMPLETED,
		COMPLETED_2
	}

	/// <summary>
	/// Loaded on the first equip or hold event that carries a non-empty item, then reused.
	/// </summary>
	private SchematicData schemData = null;
	private bool forceGoalUpdate = false;
	private string schematicGUID = "5f9e373f-b029-4432-8fa6-61efd43902ae"; //ColorfulScales
	

	private Timer failsafeTimer = new Timer(15f);
	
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

		if(quest.owner.health < quest.owner.maxHealth * 0.75f)
			quest.owner.ApplyEffect("TutorialSlow", quest.owner);
	}
	
	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
			// Every craft is refused in this step.
			BannerTextUIAPI.AddWarningBannerText("Crafting isn't needed for this step. If you deviate from the story here it could cause further bugs.");
			return false;
	}
	
	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		
		switch(evt)
		{
		case QuestGameEvent.EquipItem:
			Item item = parameter as Item;
			
			if (item == null || item.isEmpty()) 
				break;
			if(schemData == null)
				schemData = EGame.i.getDatabase().getTangible<SchematicData>(schematicGUID);
			
			// Equipping the result sets COMPLETED without checking the current stage.
			if(item.TangibleGUID == schemData.result)
			{
				SetLastGoal(quest, (int)goalStage.COMPLETED);
				forceGoalUpdate = true;
			}
			break;
			
		case QuestGameEvent.HeldItem:
			item = parameter as Item;
			
			if (item == null || item.isEmpty()) 
				break;
			if(schemData == null)
				schemData = EGame.i.getDatabase().getTangible<SchematicData>(schematicGUID);
			
			// Holding the result sets COMPLETED_2 directly, so the quest can finish without the
			// equip event.
			if(item.TangibleGUID == schemData.result)
			{
				SetLastGoal(quest, (int)goalStage.COMPLETED_2);
				forceGoalUpdate = true;
			}
			break;
		case QuestGameEvent.UIOpenCharacter:
			//Lazy instead of checking the item created hookup the opening of the character ui to next goal.
			if(lastGoalCompleted == (int)goalStage.SAPLINGPLANTED)
			{
				SetLastGoal(quest, (int)goalStage.READ_LEA);
				forceGoalUpdate = true;
			}
			break;
		}
	}
	
	void GoalSwitch(Quest quest)
	{
		int lastGoalCompletedCopy = lastGoalCompleted;
		
		// The forced refresh only applies outside "Moon_C"; inside it the flag stays set.
		if( forceGoalUpdate && quest.owner.currentWorld != null && quest.owner.currentWorld.name != "Moon_C")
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
			quest.SetGoalInfo(0, "I've got a book of recipes to go with the new little cleaner. Not sure why I need them, but best to be thorough.", lastGoalCompleted >= (int)goalStage.READ_LEA);
			quest.SetGoalInfo(1, "Find Color Scale recipe A5473 and craft colorful scales", lastGoalCompleted >= (int)goalStage.COMPLETED);
			// Example: stage READ_LEA (2) ticks goal 0 only, while COMPLETED_2 (4) ticks all
			// three.
			quest.SetGoalInfo(2, "Equip Scales in new slot", lastGoalCompleted >= (int)goalStage.COMPLETED_2);
			

			switch( (goalStage)lastGoalCompleted )
			{
			
			case goalStage.COMPLETED_2:
			{
				// Runs on a stage change or forced refresh at COMPLETED_2: it powers
				// portal_deactivatedScrap, completes the quest and grants one Tutorial XP.
				quest.PowerPlaceable("6c8a2395-c7f7-4069-8c04-0466b17136e0");//portal_deactivatedScrap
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
		// Stores the server's byte stage on this side without running GoalSwitch.
		int newState = msg.ReadByte();
		lastGoalCompleted = newState;
	}
	
	void ReloadRecovery(Quest quest)
	{
		string teleportG = "TutorialTPBronze";
		
		quest.MoveOwnerTo("TutorialMoon_C", teleportG);
	}
}
