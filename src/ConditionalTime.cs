/*
 * A stage conditional that builds a timer from the conditional's time field and calls
 * evt.OnStageConditional(false) once it expires; on a client every timer method returns early.
 */
using UnityEngine;

[PEStageField("time", PredefinedEventFieldType.FloatField, true, 
              "If the time expires, the conditional fires.")]
[Factory("PredefinedEventConditionals", "ConditionalTime")]
public class ConditionalTime : PredefinedEventStageConditional
{
	private Timer timer;
		
	public ConditionalTime()
	{
	}
	
	public override void OnInit(PredefinedEvent evt)
	{
		if(gc.net.IsClient)
		{
			return;
		}
		timer = new Timer((double)evt.GetCurrentStage().conditional.GetFloatField("time"));
	}
	
	public override void OnWake(PredefinedEvent evt, float sleepTime)
	{
		if(gc.net.IsClient)
		{
			return;
		}
		// sleepTime is not used; the timer is reset on wake instead.
		timer.reset();
	}
	
	public override void OnUpdate(PredefinedEvent evt)
	{
		if(gc.net.IsClient)
		{
			return;
		}
		if(timer.expired())
		{
			evt.OnStageConditional(false);
		}
	}

	public override string GetCondition(PredefinedEvent evt)
	{
		return "Time Limit Exceeded";
	}
}
