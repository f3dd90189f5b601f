/*
 * Runs a stage that advances once enough creatures of one configured type have been killed. OnInit
 * sets the kill target, and the host counts matching kills in OnGameEvent. It pushes killsNeeded
 * to clients through the state packet, and GetGoal turns that into progress text.
 */
using UnityEngine;

using Lidgren.Network;

[Factory("PredefinedEvents","EventKillCreatures")]
[PEStageField("creatureGUID",PredefinedEventFieldType.StringField,true,"The guid of the creatures spawned that need to be killed.")]
[PEStageField("creatureCount",PredefinedEventFieldType.IntField,true,"The amount of creatures that must be killed for the stage to advance")]
public class EventKillCreatures : PredefinedEventStageScript
{
	string creatureGUID = string.Empty;

	int creatureCount;
	/// <summary>
	/// Kills still needed; it counts down from creatureCount and is the only value synced to
	/// clients.
	/// </summary>
	int killsNeeded;
	CreatureData creatureData;

	public override void OnInit(PredefinedEvent evt)
	{
		creatureCount = evt.GetCurrentStage().GetIntField("creatureCount");
		creatureGUID = evt.GetCurrentStage().GetStringField("creatureGUID");
		creatureData = EGame.i.getDatabase().getTangible<CreatureData>(creatureGUID);
		killsNeeded = creatureCount;
	}
	
	/// <summary>
	/// Sent as a 32-bit int, which matches the ReadInt32 on the receiving side.
	/// </summary>
	public override void OnSendStatePacket(PredefinedEvent evt, NetOutgoingMessage msg) { msg.Write(killsNeeded); }
	
	public override void OnReceiveStatePacket(PredefinedEvent evt, NetIncomingMessage msg) { killsNeeded = msg.ReadInt32(); }
	
	public override void OnWake(PredefinedEvent evt, float sleepTime)
	{
	}
	
	public override void OnActivateStage(PredefinedEvent evt)
	{
	}

	public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker)
	{
		Creature c = marker as Creature;
        if (c != null)
		{
		    if (c.data.guid == creatureGUID)
				return true;
		}
		
		return false;
	}

	public override void OnGameEvent(PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter)
	{
		if (gc.net.IsClient)
			return;

		if (gameEvt == PredefinedEventGameEvents.KilledEntity)
		{
			Creature c = parameter as Creature;
			if (c != null)
			{
				if (c.data.guid == creatureGUID)
				{
					// Every matching kill is counted and sent, and the stage advances once the
					// count reaches zero or below.
					killsNeeded--;
					
					evt.SendStateUpdate();
					
					if (killsNeeded <= 0)
						evt.AdvanceStage();
				}
			}
		}
	}

	public override string GetGoal(PredefinedEvent evt)
	{
		if (creatureData == null)
			return ErrorBadObjStage;

		// Example: creatureCount 5 with killsNeeded 2 shows 'Kill 3/5'.
		return "Kill " + (creatureCount - killsNeeded) + "/" + (creatureCount) + " " + creatureData.name + ".";
	}
}
