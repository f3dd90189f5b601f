/*
 * Runs a tutorial quest as a phase counter from 0 to 10, kept in the quest's customData. On the
 * server, OnUpdate advances the phase from the owner's position, then refreshes doors, goal texts
 * and the phase broadcast. Clients only power the activators and take phases from
 * OnReceiveMessage. OnLoaded first moves the owner to a spawn spot for the saved phase, then
 * restores doors and goals.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests","TutProg1Part2Quest")]
public class TutProg1Part2Quest : QuestScript
{
	int reloadChecks;
	
	Timer stateTimer = new Timer(3);
	
	/// <summary>
	/// Backed by customData under the key CompletedPhase, so ReloadRecovery in OnLoaded can read
	/// the phase reached before the reload.
	/// </summary>
	public int CompletedPhase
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

	public TutProg1Part2Quest()
	{
	}
	
	public override void OnAdded(Quest quest)
	{
		quest.PowerPlaceable("TutProg1Part2DoorActivator");
		quest.PowerPlaceable("TutProg1Part2Activator1");
		quest.PowerPlaceable("TutProg1Part2Activator2");
		quest.PowerPlaceable("TutProg1Part2Activator3");
		quest.PowerPlaceable("TutProg1Part2Activator4");
		quest.PowerPlaceable("TutProg1Part2Activator5");
		quest.PowerPlaceable("TutProg1Part2Activator6");
		
		// The activators are powered on both sides, but door, goal and phase state is set only by
		// the server and reaches clients through UpdatePhase.
		if(gc.net.IsClient)
			return;
		SetDoorsForState(quest);
		SetGoalsForState(quest);
	}
	
	public override void OnLoaded(Quest quest)
	{
		quest.PowerPlaceable("TutProg1Part2DoorActivator");
		quest.PowerPlaceable("TutProg1Part2Activator1");
		quest.PowerPlaceable("TutProg1Part2Activator2");
		quest.PowerPlaceable("TutProg1Part2Activator3");
		quest.PowerPlaceable("TutProg1Part2Activator4");
		quest.PowerPlaceable("TutProg1Part2Activator5");
		quest.PowerPlaceable("TutProg1Part2Activator6");
		
		if(gc.net.IsClient)
			return;
		ReloadRecovery(quest);
		SetDoorsForState(quest);
		SetGoalsForState(quest);
		reloadChecks = 3;
	}
	
	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		// Picks the one placeable that counts as this phase's target; any other marker, or a phase
		// outside 0 to 9, returns false.
		switch(CompletedPhase)
		{
		case 0:
		case 1:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Pad1"))
				return true;
			break;
		case 2:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Animate1"))
				return true;
			break;
		case 3:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Animate1"))
				return true;
			break;
		case 4:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Dynamite1"))
				return true;
			break;
		case 5:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Dynamite1"))
				return true;
			break;
		case 6:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Dynamite2"))
				return true;
			break;
		case 7:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Dynamite2"))
				return true;
			break;
		case 8:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Dynamite2"))
				return true;
			break;
		case 9:
			if(quest.CheckPlaceable(marker, "TutProg1Part2Pad2"))
				return true;
			break;
		}

		return false;
	}
	
	public override void OnUpdate(Quest quest)
	{
		if(gc.net.IsClient)
			return;
		int lastPhase = CompletedPhase;
		// The checks run in rising order without else, so one call can pass several phases: an
		// owner at x=85, y=15 goes from 0 to 2, 3 and 4, but not to 5, since 15 is not below 12.5.
		if(CompletedPhase < 2
			&& quest.owner.pos.x > 79)
		{
			UpdatePhase(quest, 2);
		}
		if(CompletedPhase < 3
			&& quest.owner.pos.x > 79 
			&& quest.owner.pos.y < 20.5)
		{
			UpdatePhase(quest, 3);
		}
		if(CompletedPhase < 4
			&& quest.owner.pos.x > 79 
			&& quest.owner.pos.y < 16.5)
		{
			UpdatePhase(quest, 4);
		}
		if(CompletedPhase < 5
			&& quest.owner.pos.x > 79 
			&& quest.owner.pos.y < 12.5)
		{
			UpdatePhase(quest, 5);
		}
		if(CompletedPhase < 6
			&& (quest.owner.pos.y < 8.5 || quest.owner.pos.x > 91))
		{
			UpdatePhase(quest, 6);
		}
		if(CompletedPhase < 7
			&& quest.owner.pos.x > 97
			&& quest.owner.pos.y > 12)
		{
			UpdatePhase(quest, 7);
		}
		if(CompletedPhase < 8
			&& quest.owner.pos.x > 97
			&& quest.owner.pos.y > 12)
		{
			UpdatePhase(quest, 8);
		}
		if(CompletedPhase < 9
			&& quest.owner.pos.x > 97
			&& quest.owner.pos.y > 20)
		{
			UpdatePhase(quest, 9);
		}
		if(CompletedPhase < 10
			&& quest.owner.pos.y > 50)
		{
			UpdatePhase(quest, 10);
			// Phase 10 is the final phase, so the quest is set complete and flagged for removal in
			// the same call.
			quest.SetState(QuestState.Complete);
			quest.markToRemove = true;
		}
		// Refreshes every call while at phase 0, once after any change, and otherwise each time
		// stateTimer expires; calling UpdatePhase with the unchanged phase re-sends it to clients.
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
			}
		}
	}

	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		return false;
	}
	
	private void SetDoorsForState(Quest quest)
	{
		// Door1 is powered only in phases 0 and 1 and unpowered from phase 2 on; Door2 is powered
		// once phase 9 is reached.
		if(CompletedPhase >= 0)
		{
			if (CompletedPhase < 2)
				quest.PowerPlaceable("TutProg1Part2Door1");
			else
				quest.UnPowerPlaceable("TutProg1Part2Door1");
		}
		if(CompletedPhase >= 9)
			quest.PowerPlaceable("TutProg1Part2Door2");
	}
	
	private void SetGoalsForState(Quest quest)
	{
		// Each phase fills all three goal slots and marks done goals true; phases 2 to 5 and 6 to
		// 8 share one layout.
		switch(CompletedPhase)
		{
		case 0:
		case 1:
			quest.SetGoalInfo(0, "TutProg1Part2Goal1", false);
			quest.SetGoalInfo(1, "TutProg1Part2Goal2", false);
			quest.SetGoalInfo(2, string.Empty, false);
			break;
		case 2:
		case 3:
		case 4:
		case 5:
			quest.SetGoalInfo(0, "TutProg1Part2Goal1", true);
			quest.SetGoalInfo(1, "TutProg1Part2Goal3", false);
			quest.SetGoalInfo(2, "TutProg1Part2Goal4", false);
			break;
		case 6:
		case 7:
		case 8:
			quest.SetGoalInfo(0, "TutProg1Part2Goal1", true);
			quest.SetGoalInfo(1, "TutProg1Part2Goal3", true);
			quest.SetGoalInfo(2, "TutProg1Part2Goal5", false);
			break;
		case 9:
			quest.SetGoalInfo(0, "TutProg1Part2Goal3", true);
			quest.SetGoalInfo(1, "TutProg1Part2Goal5", true);
			quest.SetGoalInfo(2, "TutProg1Part2Goal6", false);
			break;
		case 10:
			quest.SetGoalInfo(0, "TutProg1Part2Goal6", true);
			quest.SetGoalInfo(1, "TutProg1Part2Goal7", false);
			quest.SetGoalInfo(2, string.Empty, false);
			break;
		}
	}
	
	private void UpdatePhase(Quest quest, int newState)
	{
		CompletedPhase = newState;
		if(gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage(NetMessageType.QuestScriptBase);
			// The phase is sent as one byte, which fits the values 0 to 10 used here.
			msg.Write((byte)newState);
			quest.SendMessage(msg, true);
		}
	}
	
	public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
	{
		// Reads the single byte written by UpdatePhase.
		byte state = msg.ReadByte();
		
		CompletedPhase = state;
	}
	
	private void ReloadRecovery(Quest quest)
	{
		string spotName = "Start";
		// Phases 0 to 8 respawn at Start and phases 9 and up at Target2; phase 10 or more also
		// marks the quest complete again.
		if (CompletedPhase >= 9)
		{
			spotName = "Target2";
		}
		
		if(CompletedPhase >= 10)
		{
			quest.SetState(QuestState.Complete);
		}
		
		quest.MoveOwnerTo("TutProg1Part2Level", spotName);
	}
}
