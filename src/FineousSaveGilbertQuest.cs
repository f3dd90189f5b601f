/*
 * Runs a kill quest inside a dungeon. Adding the quest creates and enters the dungeon, then
 * GoalSetup builds per-goal arrays of required and completed kills from the quest data and
 * restores saved counts. Kill events raise the matching count and store it in the quest's custom
 * data, while activating an entity rebuilds the goals and checks for completion. On the non-client
 * side, OnUpdate fails the quest on timeout, when the owner stays in the world with ID 3, or when
 * the owner is dead away from that world.
 */
using UnityEngine;

[FactoryAttribute ("Quests", "FineousSaveGilbertQuest")]
public class FineousSaveGilbertQuest : QuestScript {	
	
	/// <summary>
	/// Parallel arrays indexed by goal, all sized from quest.data.goals in GoalSetup.
	/// </summary>
	int[]				required, completed;
	string[]			targetNames, targetGUIDs;
	/// <summary>
	/// Countdown decremented once per updateTimer expiry; set to -1 when the quest data has no time
	/// key.
	/// </summary>
	float				timeLeft						= -1;
	Timer				updateTimer						= new Timer(1);
	Timer				returnTimer						= new Timer(5);
	Timer				arriveTimer						= new Timer(5);
	System.Random		random							= new System.Random();

	
	public FineousSaveGilbertQuest(){
		
	}

	public override void OnAdded (Quest quest)
	{
		TeleportTo(quest);
		GoalSetup(quest);
	}
	
	//call if quest is loaded into save from file
	public override void OnLoaded (Quest quest)
	{
		if (gc.net.IsClient) return;
		quest.SetState(QuestState.Failed);
		quest.markToRemove = true;
	}
	
	//we use this to pre-check/hint for favorable combat targets.
	public override bool OnCheckMarked (Quest quest, IEventMarker marker)
	{
		// Only creatures with an unfinished goal are marked, so finished targets stop being
		// hinted.
		if (quest.State != QuestState.Active) return false;
		EoSEntity entity 																= marker as EoSEntity;
		if (entity != null && entity.entityTypeID == EntityType.Creature){
			Creature creature															= (Creature) entity;
			if (creature == null) return false;
			for (int i=0;i<targetGUIDs.Length;i++){
				if (creature.data.guid == targetGUIDs[i] && completed[i] < required[i]){
					return true;					
				}
			}
		}
		return false;
	}
	
	public override void OnGameEvent (Quest quest, QuestGameEvent evt, object parameter)
	{
		if (quest.State != QuestState.Active) return;
		
		switch(evt){
		case QuestGameEvent.KilledEntity:
			
			
			Entity entity = (Entity) parameter;
			if (entity.entityTypeID == EntityType.Creature){
				Creature creature															= (Creature) entity;
				for (int i=0;i<targetGUIDs.Length;i++){
					if (creature.data.guid == targetGUIDs[i] && completed[i] < required[i]){
						// The break means one kill counts toward at most one goal, the first
						// unfinished match.
						completed[i]++;
						// Stored per goal index so that a later GoalSetup can restore the count.
						quest.customData.set(FineousNames.TargetKey + i,completed[i]);
						
						UpdateGoals(quest);
						break;					
					}
				}
			}				
			break;
			
		
			
		case QuestGameEvent.ActivatedEntity:
			
			Debug.Log("CALLED PLEASE WORK");
			// The rebuild reloads counts from custom data, and then CheckComplete decides
			// completion; kills alone never complete the quest.
			GoalSetup(quest);
			CheckComplete(quest);
			break;
		}
	}
	
	
	public override void OnUpdate (Quest quest)
	{
		if(targetGUIDs == null){
		GoalSetup(quest);
		CheckComplete(quest);
		}
		
		if (gc.net.IsClient) return;
		if (quest.State == QuestState.Complete || quest.State == QuestState.Failed) return;
		// The two timers mirror each other. While the owner is in world ID 3, arriveTimer stays
		// fresh and returnTimer fails the quest after 5 units. Elsewhere, returnTimer stays fresh
		// and, once arriveTimer expires, a dead owner fails the quest.
		if (quest.owner.currentWorld.worldID == 3){
			arriveTimer.reset();
			if (returnTimer.expired()){
				
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
			}
		}else{
			returnTimer.reset();
			if (arriveTimer.expired()){
				
				if (quest.owner._killed || quest.owner.health == 0){
					TeleportAway(quest);
					quest.SetState(QuestState.Failed);
					quest.markToRemove = true;
					return;
				}
			}
		}
		
		if (updateTimer.expired()){
			updateTimer.reset();
			timeLeft--;
			
			UpdateGoals(quest);
			
			// Example: a Time of 120 gives about 120 one-unit ticks before failure.
			if (timeLeft <= 0){
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
			}
		}
	}
	
	void GoalSetup (Quest quest)
	{			
		if (quest.data.goals == null){
			Debug.Log("Missing quest targets");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}
		
		required													= new int[quest.data.goals.Length];
		completed													= new int[quest.data.goals.Length];
		targetNames													= new string[quest.data.goals.Length];
		targetGUIDs													= new string[quest.data.goals.Length];
		
		
		int time													= 0;
		// getInt reports whether the key exists; without it, the countdown is pushed back by
		// setting the interval to 10000.
		if (quest.data.customData.getInt(FineousNames.TimeKey,out time,-1)){
			timeLeft												= time;
		}else{
			timeLeft												= -1;
			updateTimer.set(10000);
		}
		
		for (int i=0;i<completed.Length;i++){
			
			CreatureData cd											= EGame.i.getDatabase().getTangible<CreatureData>(quest.data.goals[i].guid);
			if (cd == null){
				Debug.Log("No such targets");
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
				return;
			}
			
			required[i]												= quest.data.goals[i].count;
			
			// Progress is read from the quest instance's custom data rather than the definition
			// data above, so a rebuild keeps earlier kills.
			if (!quest.customData.get<int>(FineousNames.TargetKey + i, out completed[i])){
				completed[i]										= 0;
			}

			targetGUIDs[i]											= quest.data.goals[i].guid;
			targetNames[i]											= cd.name;			
		}
		if (gc.net.IsClient) return;
		UpdateGoals(quest);
	}
	
	void UpdateGoals (Quest quest)
	{
		int counter													= 0;
		for (int i=0;i<completed.Length;i++){
			// The goal index matches the array index. For example, required 5 and completed 2
			// gives "Find 3 more" plus the creature name, and the goal is marked done once
			// completed reaches required.
			quest.SetGoalInfo(counter,string.Format("Find {0} more {1}",required[i] - completed[i],targetNames[i]),(completed[i] >= required[i]));				
			counter++;
		}
	}
	
	void CheckComplete (Quest quest)
	{
		bool complete												= true;
		// With no goals the loop never runs, and the quest counts as complete.
		for (int i=0;i<completed.Length && complete;i++){
			if (completed[i] < required[i]){
				complete											= false;
			}
		}		
		if (complete){
			ConversationData convo									= EGame.i.getDatabase().getTangible<ConversationData>(FineousNames.SaveGilbertDone);
			Conversation.Start(convo,quest.owner,quest.owner);
			quest.SetState(QuestState.Complete);			
		}
	}
	
	public override void OnAbort (Quest quest)
	{
		base.OnAbort (quest);
		
		TeleportAway(quest);
	}
	
	public void TeleportTo (Quest quest)
	{		
		EGame.i.getOverworld().dungeonManager.CreateDungeon(quest.data.teleportToDungeon,delegate(ushort dungeonID) {			
			// An ID of 0 means no dungeon was created, so the owner is not moved.
			if (dungeonID == 0) return;		
			EGame.i.getOverworld().dungeonManager.EnterDungeon(dungeonID,quest.owner);
		},null);
	}
	
	void TeleportAway (Quest quest)
	{
		// The warp is skipped if any needed reference is null; otherwise the owner goes to the
		// middle of the master pod's placeable in the overworld.
		if (EGame.i != null && EGame.i.GetMasterPod() != null && quest.owner != null && EGame.i.getOverworld() != null)
			EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle,quest.owner, EGame.i.getOverworld());
		
	}
}
