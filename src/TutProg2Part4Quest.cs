/*
 * Tracks three tutorial goals as booleans in customData so progress survives a load: a given item
 * placed in the toolbar, the same item held, and entering a placeable tagged TopProgSpot.
 * OnGameEvent sets each flag when its event arrives and updates the matching goal line. The quest
 * completes on an EnteredPlaceable event once all three are set, or on load if they already are.
 * OnCheckMarked highlights the TopProgSpot marker only after the first two goals are met and
 * before the third.
 */
using UnityEngine;
using Lidgren.Network;

[FactoryAttribute("Quests", "TutProg2Part4Quest")]
public class TutProg2Part4Quest : QuestScript
{
	public bool dirtInToolBar
	{
		get
		{
			bool val = false;
			base.customData.get( "dirtInToolBar", out val );
			return val;
		}
		set
		{
			base.customData.set( "dirtInToolBar", value );
		}
	}
	
	public bool holdDirtTool
	{
		get
		{
			bool val = false;
			base.customData.get( "holdDirtTool", out val );
			return val;
		}
		set
		{
			base.customData.set( "holdDirtTool", value );
		}
	}
	
	public bool reachedTop
	{
		get
		{
			bool val = false;
			base.customData.get( "reachedTop", out val );
			return val;
		}
		set
		{
			base.customData.set( "reachedTop", value );
		}
	}

	public override void OnAdded( Quest quest )
	{
		if ( gc.net.IsClient )
			return;

		quest.SetGoalInfo(0, f.S.A.jn(-1639494900), false);
		quest.SetGoalInfo(1, f.S.A.jn(-1639494815), false);
		quest.SetGoalInfo(2, f.S.A.jn(-1639494728), false);
	}

	public override void OnLoaded(Quest quest)
	{
		if (gc.net.IsClient)
			return;

		quest.SetGoalInfo(0, f.S.A.jn(-1639494900), dirtInToolBar);
		quest.SetGoalInfo(1, f.S.A.jn(-1639494815), holdDirtTool);
		quest.SetGoalInfo(2, f.S.A.jn(-1639494728), reachedTop);

		if ( dirtInToolBar && holdDirtTool && reachedTop )
		{
			quest.SetState(QuestState.Complete);
		}

		quest.MoveOwnerTo("Giants in the Deep Woods", "Essentials");
	}

	public override void OnCompleted(Quest quest) // power up the stuff here
	{
		quest.PowerPlaceable("ZTP_power");
	}

	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
	
		// Once the top has been reached, no marker is highlighted, whatever the other two flags
		// are.
		if (reachedTop == true)
		{
			return false;
		}
		else
		{
			Placeable Pmarker = marker as Placeable;
			if (Pmarker != null)
			{
				if ((dirtInToolBar == true) && (holdDirtTool == true) && (Pmarker.NameTag == "TopProgSpot"))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, System.Object parameter)
	{
		if (QuestGameEvent.ToolbarSet == evt) 	//CHECK FOR DIRT TOOL IN TOOLBAR
		{
			Item item = parameter as Item;
			if (!item.isEmpty())
			{
				if (item.getTangibleData().guid == "J7JDHBSH8P7B4E8G")	//check if item in toolbar is the dirt tool
				{
					dirtInToolBar = true;
					quest.SetGoalInfo (0, f.S.A.jn(-1639494900), dirtInToolBar);
				}
			}
		} // end toolbar set
		if (QuestGameEvent.HeldItem == evt)	//CHECK FOR DIRT TOOL HELD
		{
			Item item = parameter as Item;

			if (!item.isEmpty())
			{
				if (item.getTangibleData().guid == "J7JDHBSH8P7B4E8G")	//check if held item is the dirt tool
				{
					holdDirtTool = true;
					quest.SetGoalInfo (1, f.S.A.jn(-1639494815), holdDirtTool);
				}
			}
		} // end holding item set
		if (QuestGameEvent.EnteredPlaceable == evt)		// CHECK FOR TOP
		{
			Placeable Pmarker = parameter as Placeable;
			// Only EnteredPlaceable events run the completion check below. If the top is reached
			// before the toolbar or held goals are met, completion waits for the next placeable
			// entry.
			if (Pmarker.NameTag == "TopProgSpot")
			{
				reachedTop = true;
				quest.SetGoalInfo (2, f.S.A.jn(-1639494728), reachedTop);
				// Turns off this named placeable's power when the third goal is met. OnCompleted
				// powers a different named placeable.
				quest.UnPowerPlaceable("ProgCube_power");
		
			}
			if ( (dirtInToolBar == true) && (holdDirtTool == true) && (reachedTop == true) )
			{
				quest.SetState(QuestState.Complete);
			}

		} // end reached top
	} // end quest game event

	/// <summary>
	/// Returns false for every schematic and count.
	/// </summary>
	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		return false;
	}

} // end of quest class
