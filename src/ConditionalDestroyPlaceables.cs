/*
 * A predefined-event stage conditional with three stage fields (targetName, targetGUID,
 * destroyAll), each declared as a string or bool field with its description; OnInit copies their
 * values into private fields for later use.
 */
using UnityEngine;

[PEStageField("targetName", PredefinedEventFieldType.StringField, true, 
              "The nameTag of the placeable(s) that being destroyed trigger the conditional.")]
[PEStageField("targetGUID", PredefinedEventFieldType.StringField, true, 
              "The guid of the placeable(s) that being destroyed triggers the conditional.")]
[PEStageField("destroyAll", PredefinedEventFieldType.BoolField, true, 
              "If this is true, then all of the placeables with targetName will need to be destroyed to trigger the event.")]
[Factory("PredefinedEventConditionals", "ConditionalDestroyPlaceables")]
public class ConditionalDestroyPlaceables : PredefinedEventStageConditional
{
	private string targetGUID;
	private string targetName;
	private bool destroyAll;

	public ConditionalDestroyPlaceables()
	{
	}

	/// <summary>
	/// Reads from evt.GetCurrentStage(), so it must run while the stage that declares these fields
	/// is current; an absent field gives whatever the stage getters return.
	/// </summary>
	public override void OnInit(PredefinedEvent evt)
	{
		targetGUID = evt.GetCurrentStage().GetStringField("targetGUID");
		targetName = evt.GetCurrentStage().GetStringField("targetName");
		destroyAll = evt.GetCurrentStage().getBoolField("destroyAll");
	}
	
	public override void OnGameEvent(PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter)
	{

	}
	
}
