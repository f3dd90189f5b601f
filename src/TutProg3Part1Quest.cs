/*
 * A single-goal quest that completes when the owner activates the placeable that CheckPlaceable
 * matches against a fixed id. The Done flag in customData records this, so a reload restores the
 * ticked goal and completes the quest again. Until then, OnCheckMarked highlights only that
 * placeable.
 */
using UnityEngine;

[FactoryAttribute("Quests", "TutProg3Part1Quest")]
public class TutProg3Part1Quest : QuestScript
{
	public bool Done
	{
		get
		{
			bool val = false;
			base.customData.get( "Done", out val );
			return val;
		}
		set
		{
			base.customData.set( "Done", value );
		}
	}

	public override void OnAdded( Quest quest )
	{
		if ( gc.net.IsClient )
			return;
		
		quest.SetGoalInfo(0, f.S.A.jn(-1639495294), false);

		quest.MoveOwnerTo( "Out of Bounds With Appreciation", "Essentials" ) ;
	}
	
	public override void OnLoaded( Quest quest )
	{
		if ( gc.net.IsClient )
			return;

		quest.SetGoalInfo(0, f.S.A.jn(-1639495294), Done);
		if ( Done )
		{
			quest.SetState( QuestState.Complete );
		}
		// Runs after the completion check as well, so the move happens on every server-side load.
		quest.MoveOwnerTo( "Out of Bounds With Appreciation", "Essentials" ) ;
	}
	

	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		if (Done == true)
		{
			return false;
		}
		else
		{
			if ( quest.CheckPlaceable(marker, "J7JDHDTH7QHGIM20") )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, System.Object parameter)
	{
		if ( evt == QuestGameEvent.ActivatedPlaceable )
		{
			if ( quest.CheckPlaceable(parameter, "J7JDHDTH7QHGIM20") )
			{
				Done = true;
				// Rewrites goal 0 with a different text from the one set in OnAdded and OnLoaded,
				// now marked as met.
				quest.SetGoalInfo(0, f.S.A.jn(-1639494098), true);
				quest.SetState(QuestState.Complete);
			}
		} // end activation
	} // end quest game event
	
	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		return false;
	}
} // end of quest class
