/*
 * Drives one tutorial step as a small state machine whose stage is stored as an int in the quest's
 * customData under "lastGoalCompleted". On the server, OnAdded and OnUpdate run GoalSwitch.
 * GoalSwitch advances the stage from the owner's position and powers or unpowers placeables by
 * GUID. When the stage changed or an update was forced, it also republishes goal texts and runs
 * that stage's one-time actions. Activating the bridge placeable jumps straight to DONE.
 * SetLastGoal stores a stage and, on the server, sends it as one byte, which OnReceiveMessage
 * stores on the other side.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_3")]
public class QuestTutorial3 : QuestScript
{
	/// <summary>
	/// The numeric order matters: values 0–4 are persisted, sent as a byte and compared with &gt;=
	/// to tick goals.
	/// </summary>
	enum goal
	{
		START,
		STARTED,
		PLATFORM,
		CRYSTAL,
		DONE
	}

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

	bool forceGoalUpdate = false;
	/// <summary>
	/// Starts with a very large duration so the reload step in GoalSwitch is held back until
	/// OnLoaded sets a short delay; GoalSwitch re-arms it with the same large value after it fires.
	/// </summary>
	Timer reloadTimer = new Timer(100000.0f);
	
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
		
		// Makes the next GoalSwitch in a world other than "Moon_C" resend goal info even if the
		// stage is unchanged.
		forceGoalUpdate = true;
		reloadTimer.set(5.0f);
	}
	
	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		// Cases 2–4 are PLATFORM, CRYSTAL and DONE, so the bridge is marked only once the player
		// has reached the platform.
		switch(lastGoalCompleted)
		{
		case 2:
		case 3:
		case 4:
		{
			if(quest.CheckPlaceable( marker, "1c7fa3ee-28ee-4171-a2f2-223a75d32927"))//CrystalBridge_D_MC
				return true;
		}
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
	}

	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{

		BannerTextUIAPI.AddWarningBannerText("Crafting isn't needed for this step. If you deviate from the story here it could cause further bugs.");
		return false;
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		switch(evt)
		{
		case QuestGameEvent.ActivatedPlaceable:
			if( quest.CheckPlaceable(parameter, "1c7fa3ee-28ee-4171-a2f2-223a75d32927") )//CrystalBridge_D_MC
			{
				// 4 is DONE; because the stage now differs from GoalSwitch's copy, the completion
				// branch runs on the next update.
				SetLastGoal( quest, 4);
				forceGoalUpdate = true;
			}
			break;
		}
	}
	
	/// <summary>
	/// Compares the stage before and after the advance switch to decide whether to republish goal
	/// texts and run the stage's one-time actions.
	/// </summary>
	void GoalSwitch(Quest quest)
	{
		int lastGoalCompletedCopy = lastGoalCompleted;

		if( forceGoalUpdate && quest.owner.currentWorld != null && quest.owner.currentWorld.name != "Moon_C")
		{
			lastGoalCompletedCopy = -1;
			forceGoalUpdate = false;
		}
		
		// Runs once after the delay set in OnLoaded: portalFree is unpowered, and forcing the copy
		// to -1 makes the branch below power it again for stages up to CRYSTAL.
		if(reloadTimer.expired())
		{
			quest.UnPowerPlaceable("0ec0d9b8-1391-4c29-8fa0-5dbd7534197f");//portalFree
			reloadTimer.set(100000.0f);
			lastGoalCompletedCopy = -1;
		}
		
		switch( (goal)lastGoalCompleted )
		{
		case goal.START:
		case goal.STARTED:
			SetLastGoal(quest, (int)goal.STARTED);
			// Example: at y = 60 the stage goes STARTED then PLATFORM in the same call, so the
			// refresh below sees PLATFORM.
			if( quest.owner.pos.y > 50)
			{
				SetLastGoal(quest, (int)goal.PLATFORM);
			}
			quest.UnPowerPlaceable("6203eb76-100d-4343-87d9-daa9f8acb9e7");//Livelink_181
			quest.PowerPlaceable("1c7fa3ee-28ee-4171-a2f2-223a75d32927");//CrystalBridge_D_MC
			quest.PowerPlaceable("248f7373-5103-40cc-8ff0-dddbe837956d");//portalBlue
			break;
			
		case goal.PLATFORM:
			// The window is exclusive: x = 134 advances to CRYSTAL, while x = 132 or 137 does not.
			if(quest.owner.pos.x > 132 && quest.owner.pos.x < 137)
				SetLastGoal(quest, (int)goal.CRYSTAL);
			quest.UnPowerPlaceable("1c7fa3ee-28ee-4171-a2f2-223a75d32927");
			quest.UnPowerPlaceable("248f7373-5103-40cc-8ff0-dddbe837956d");
			quest.PowerPlaceable("48a48a32-5b93-4adc-a357-4682e9141249");//Portal_Blue_0
			break;

		case goal.CRYSTAL:
			// Leaving the x window drops back to PLATFORM, so CRYSTAL holds only while the owner
			// stays strictly between 132 and 137.
			if( ! (quest.owner.pos.x > 132 && quest.owner.pos.x < 137))
			{
				SetLastGoal(quest, (int)goal.PLATFORM);
				quest.UnPowerPlaceable("48a48a32-5b93-4adc-a357-4682e9141249");
			}
			quest.PowerPlaceable("48a48a32-5b93-4adc-a357-4682e9141249");
			break;
		}

		//If the goal state has been changed above we send the message z
		if( lastGoalCompleted != lastGoalCompletedCopy )
		{
			// The third argument ticks each goal once the stage reaches its threshold; for
			// example, stage CRYSTAL (3) ticks goals 0 and 1.
			quest.SetGoalInfo(0, "The exit is that way - I can see it in the distance.", lastGoalCompleted >= (int)goal.PLATFORM);
			quest.SetGoalInfo(1, "The portal is awfully high up...", lastGoalCompleted >= (int)goal.CRYSTAL);
			quest.SetGoalInfo(2, "Nearly there: clear the portal", lastGoalCompleted >= (int)goal.DONE);
			
			switch( (goal)lastGoalCompleted )
			{
			case goal.START:
			case goal.STARTED:
				quest.PowerPlaceable("0ec0d9b8-1391-4c29-8fa0-5dbd7534197f");//portalFree
				quest.UnPowerPlaceable("a8872acb-a5dc-4b41-932a-502774de75cf");//Rope_EP39
				break;
			case goal.PLATFORM:
				quest.PowerPlaceable("0ec0d9b8-1391-4c29-8fa0-5dbd7534197f");//portalFree
				// On the server the help text goes through the player's link; otherwise it is
				// shown locally.
				if(gc.net.IsServer) 
				{
					quest.owner.playerLink.SendTutorialHelp(260.0f, 0.0f, "This pile of stuff is heavy: it's holding everything down..."); 
				}
				else
				{ 
					StatsUIAPI.SendTutorialHelp(260.0f, 0.0f, "This pile of stuff is heavy: it's holding everything down..."); 
				} 
				break;

			case goal.CRYSTAL:
				quest.PowerPlaceable("0ec0d9b8-1391-4c29-8fa0-5dbd7534197f");//portalFree
				break;
			
			case goal.DONE:
				quest.PowerPlaceable("26f67f29-290b-4b5a-8b58-da3cdc1cbc56");//Portal_Free_01
				quest.UnPowerPlaceable("0ec0d9b8-1391-4c29-8fa0-5dbd7534197f");//portalFree
				// DONE completes the quest and grants one Tutorial XP on the call where the stage
				// changed or was forced.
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
			// The stage is narrowed to a byte, which holds every goal value.
			msg.Write((byte)newState);
			quest.SendMessage(msg);
		}
	}
	
	public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
	{
		// Stores the server's stage without running GoalSwitch, which OnUpdate skips on clients.
		byte newState = msg.ReadByte();
		lastGoalCompleted = newState;
	}
	
	void ReloadRecovery(Quest quest)
	{
		string teleportG = "TutorialTPBronze";
		// Stages from PLATFORM onward respawn the owner at the bridge placeable instead of the
		// default point.
		if(lastGoalCompleted >= (int)goal.PLATFORM)
		{
			teleportG = "1c7fa3ee-28ee-4171-a2f2-223a75d32927";//CrystalBridge_D_MC
		}
		
		quest.MoveOwnerTo("TutorialMoon_C", teleportG);
	}
    
}
