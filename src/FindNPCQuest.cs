/*
 * Runs a quest, on the non-client side only, that succeeds when the quest owner comes within a set
 * distance of a registered NPC. GoalSetup picks one of three modes once, from the quest's custom
 * data: a random destination inside given bounds, a timed search, or a search at the NPC's current
 * spot. GoalSetup stores the NPC and a destination whose x value also encodes the mode. Each time
 * updateTimer expires, OnUpdate reads that value to complete the quest, show a compass hint, or
 * fail it on timeout. Quests restored from a save are failed at once.
 */
using UnityEngine;

[FactoryAttribute ("Quests", "FindNPCQuest")]
public class FindNPCQuest : QuestScript {	
	
	NPC				npc;
	Timer			updateTimer				= new Timer(1);
	/// <summary>
	/// Proximity radius used for both the NPC and the destination; GoalSetup overwrites it from the
	/// "Distance" key, defaulting to 10.
	/// </summary>
	int				distance				= 10;
	double			failTime;
	/// <summary>
	/// An x of -10000 marks the timed mode, which has no destination; an x of 0 is read by OnUpdate
	/// as no direction to show.
	/// </summary>
	Vector2			destination				= Vector2.zero;
	System.Random	random					= new System.Random();
	
	public FindNPCQuest(){
		
	}

	public override void OnAdded (Quest quest)
	{
		GoalSetup(quest);
	}
	
	//call if quest is loaded into save from file
	public override void OnLoaded (Quest quest)
	{
		if (gc.net.IsClient) return;
		quest.SetState(QuestState.Failed);
		quest.markToRemove = true;
	}
	
	public override void OnAbort (Quest quest)
	{
		if (npc != null) npc.ActivateSpecial(FineousNames.Return,quest.owner);
	}
	
	public override void OnUpdate (Quest quest)
	{
		if (gc.net.IsClient) return;
		if (quest.State == QuestState.Complete || quest.State == QuestState.Failed) return;
		
		// npc is set only by a successful GoalSetup, so when setup fails or is skipped the checks
		// below never run.
		if (updateTimer.expired() && npc != null){
			updateTimer.reset();
			
			// The owner must be near the NPC, and in the random-destination mode also near the
			// destination; the -10000 sentinel skips the second test in the timed mode.
			if (Vector2.Distance(quest.owner.pos,npc.pos) < distance && (destination.x == -10000 || Vector2.Distance(quest.owner.pos,destination) < distance)){
				Debug.Log("Quest Complete"); 
				npc.ActivateSpecial(FineousNames.Return,quest.owner);
				quest.SetState(QuestState.Complete);
				quest.markToRemove = true;
			}else if (destination.x != 0 && destination.x != -10000){
				string txt = "North";
				// Example: owner at (50,30) and destination at (40,10) gives "South West", since
				// both owner coordinates are greater.
				if (quest.owner.pos.y > destination.y) txt = "South";
				if (quest.owner.pos.x > destination.x) txt += " West"; else txt += " East";
				quest.SetGoalInfo(1,"Direction: "+txt);
			}else if (gc.system.Time > failTime){
				Debug.Log("Quest Failed"); 
				npc.ActivateSpecial(FineousNames.Return,quest.owner);
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
			}
		}
	}
	
	void GoalSetup (Quest quest)
	{							
		if (gc.net.IsClient) return;
		
		string				npcGUID;
		quest.data.customData.getString("NPCGUID", out npcGUID, string.Empty);
		quest.data.customData.getInt("Distance", out distance, 10);
		
		if (npcGUID == string.Empty){
			Debug.Log("Incorrect NPC name for quest");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}			
		
		
		//Find that NPC in the overworld.
		npc = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(npcGUID);
		
		if ( npc == null ){
			Debug.Log("Cant find NPC with that GUID"+npcGUID+". Failing this QUEST");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}
		
		
		
		int minX, minY, maxX, maxY;
		quest.data.customData.getInt("minX", out minX, 0);
		quest.data.customData.getInt("minY", out minY, 0);
		quest.data.customData.getInt("maxX", out maxX, quest.owner.currentWorld.width);
		quest.data.customData.getInt("maxY", out maxY, quest.owner.currentWorld.height);
		
		
		int time;
		quest.data.customData.getInt("Time", out time, 0);
		
		// Modes are tried in order: a positive sum of the lower bounds picks the random
		// destination, else a positive Time picks the timed search, else the NPC's position at
		// setup becomes the destination.
		if (minX+minY > 0){
			npc.ActivateSpecial(FineousNames.Depart,quest.owner);
			// System.Random.Next excludes its upper bound, so minX 5 and maxX 20 give x from 5 to
			// 19.
			destination = new Vector2(random.Next(minX,maxX),random.Next(minY,maxY));
			// Bounds such as minX 0 with minY 5 still pass the check above and can produce an x of
			// 0.
			if (destination.x == 0) destination.x= 1; //clever hack for detecting in update();
			quest.SetGoalInfo(0,"Return to : "+npc.data.name);
		}else if (time > 0){
			npc.ActivateSpecial(FineousNames.Depart,quest.owner);
			failTime = gc.system.Time + time;
			destination.x = -10000;
			destination.y = -10000;
			quest.SetGoalInfo(0,"Go Find : "+npc.data.name);
		}else{
			// Copied once, so if the NPC later moves, the hints still point at this spot.
			destination = npc.pos;
			quest.SetGoalInfo(0,"Find/Recover: "+npc.data.name);
			
		}
	}
}
