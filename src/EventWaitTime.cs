/*
 * Counts a stage timer down from waitTime and advances the event when it reaches zero. The
 * remaining time is saved and loaded, and it is reduced by the sleep time on wake. The host resets
 * it on activation and pushes it to clients each time updateTimer expires.
 */
using UnityEngine;

using Lidgren.Network;

/** 
 * A stage script to enforce a time limit of the stage.
 * 
 * Stage outcome: OnAdvanceEvent is called when the time limit was reached.
**/
[Factory("PredefinedEvents","EventWaitTime")]
[PEStageField("waitTime",PredefinedEventFieldType.FloatField,true,"Time to wait, in seconds, time will pass while the PE is sleeping, via wake/sleep calls, if the time has completed while it was sleeping, when it wakes it will process")]
public class EventWaitTime : PredefinedEventStageScript
{
	float waitTime;
	float timeRemaining;
	bool messageActivateOnStageEnd;
	bool messageDeactivateOnStageEnd;
	
	string targetName;
	
	Timer updateTimer = new Timer(4);
		
	public override void OnInit(PredefinedEvent evt)
	{
		waitTime = evt.GetCurrentStage().GetFloatField("waitTime");
		targetName = evt.GetCurrentStage().GetStringField("targetName");
		
		timeRemaining = waitTime;

		updateTimer.randomize();
	}
	
    public override void OnSave(PredefinedEvent evt, CustomData data)
    {
		data.set("timeRemaining", timeRemaining);
	}

	public override void OnLoad(PredefinedEvent evt, CustomData data)
	{
		data.get<float>("timeRemaining", out timeRemaining);
	}
	
	public override void OnReceiveStatePacket(PredefinedEvent evt, NetIncomingMessage msg)
	{
		timeRemaining = msg.ReadSingle();
	}
	
	public override void OnSendStatePacket(PredefinedEvent evt, NetOutgoingMessage msg)
	{
		msg.Write(timeRemaining);
	}
	
	public override void OnWake(PredefinedEvent evt, float sleepTime)
	{
		if (gc.net.IsClient)
			return; // Servers Only Update

		// Example: 10 seconds left after 25 asleep gives -15, so the stage advances on waking.
		timeRemaining-=sleepTime;
		if (timeRemaining <= 0)
			TimeExpired(evt);
	}
	public override void OnActivateStage(PredefinedEvent evt)
	{
		if (gc.net.IsClient)
			return; // Servers Only Update

		timeRemaining = waitTime;
	}

	public override void OnUpdate(PredefinedEvent evt)
	{
		// The clamp at zero keeps GetGoal from showing negative time.
		if (timeRemaining > 0)
			timeRemaining-=Time.deltaTime;
		else
			timeRemaining = 0;
		
		if(updateTimer.expired())
		{
			// Overwrites each client's local countdown with the host's value.
			evt.SendStateUpdate();
			updateTimer.reset();
		}

		if(timeRemaining <= 0)
			TimeExpired(evt);
	}
	
	void TimeExpired(PredefinedEvent evt)
	{
		evt.AdvanceStage();
		return;
	}
	
	public override string GetGoal(PredefinedEvent evt)
	{
		// Example: 59.9 seconds shows 'Wait for 00:00:59', since the value is cut to whole
		// seconds.
		return "Wait for " + string.Format("{0:00}:{1:00}:{2:00}", (int)timeRemaining / 3600, ((int)timeRemaining / 60) % 60, (int)timeRemaining % 60);
	}
}
