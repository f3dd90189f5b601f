/*
 * Runs a stage that advances when a conversation message comes from the placeable or creature
 * whose data GUID matches converserGUID. OnCheckMarked marks that same object, and GetGoal names
 * it.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("PredefinedEvents","EventWaitConversation")]
[PEStageField("converserGUID",PredefinedEventFieldType.StringField,true,"GUID of the entity or placeable that the stage is waiting for")]
[PEStageField("goalOverride",PredefinedEventFieldType.StringField,true,"Optional custom goal text")]
public class EventWaitConversation : PredefinedEventStageScript
{
	string converserGUID = string.Empty;
	string goalOverride = string.Empty;
	TangibleData converserData;

	public override void OnInit(PredefinedEvent evt)
	{		
		converserGUID = evt.GetCurrentStage().GetStringField("converserGUID");
		goalOverride = evt.GetCurrentStage().GetStringField("goalOverride");
		converserData = EGame.i.getDatabase().getTangible<TangibleData>(converserGUID);
	}
	
	public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker)
	{
		// Only placeables and creatures can be marked; any other marker returns false.
		if (marker is Placeable){
			Placeable p = marker as Placeable;
			if (p != null)
			{
				if (p.data.guid == converserGUID)
					return true;
			}
		}
		else if (marker is Creature){
			Creature c = marker as Creature;
			if (c != null)
			{
				if (c.data.guid == converserGUID)
					return true;
			}
		}
		
		return false;
	}
	
	public override void OnGameEvent(PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter)
	{
		if (gameEvt == PredefinedEventGameEvents.ConversationMessage)
		{
			IConverser converser = (IConverser)parameter;
			// A nonzero placeable UID means the converser is cast to Placeable; otherwise it is
			// checked as a Creature.
			if (converser.getPlaceableUID() != 0)
			{
				Placeable p = (Placeable)converser;
				if (p.data.guid == converserGUID)
					evt.AdvanceStage();
			}
			else
			{
				Creature c = converser as Creature;
				if (c != null)
					if (c.data.guid == converserGUID)
						evt.AdvanceStage();
			}
		}
	}

	public override string GetGoal(PredefinedEvent evt)
	{
		// A non-empty goalOverride replaces the built text; otherwise the name comes from the
		// looked-up data, and a missing entry gives ErrorBadObjStage.
		if (goalOverride != string.Empty)
			return goalOverride;

		if (converserData != null)
			return "Talk to " + converserData.name + ".";
		else
			return ErrorBadObjStage;
	}
}
