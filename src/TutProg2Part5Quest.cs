/*
 * Guides the owner through three goals stored as booleans in customData: entering a placeable with
 * a given data guid, equipping an item with a given tangible guid, and entering a placeable tagged
 * exit_box_area_quest. Completion comes with the last goal. A MarkerState value, also kept in
 * customData, tells OnCheckMarked which single placeable to highlight. ChangeMarkerState stores
 * that value and, on the server, sends it as one byte to clients, where OnReceiveMessage applies
 * it. With events in goal order, the marker goes from PHASE1 to HOLD, PHASE2, PHASE3 and then HOLD
 * again.
 */
using UnityEngine;
using Lidgren.Network;

[FactoryAttribute("Quests", "TutProg2Part5Quest")]
public class TutProg2Part5Quest : QuestScript
{

	/// <summary>
	/// Values 0 to 3 in declaration order; the int kept under the customData key "marker" is cast
	/// to and from these.
	/// </summary>
	public enum MarkerState { PHASE1, PHASE2, PHASE3, HOLD}
	//checks
	public int jetPack
	{
		get
		{
			int val = 0;
			base.customData.get( "fuel", out val );
			return val;
		}
		set
		{
			base.customData.set( "fuel", value );
		}
	}
	//marker
	public int markerState
	{
		get
		{
			int val = 0;
			base.customData.get( "marker", out val );
			return val ;
		}
		set
		{
			base.customData.set( "marker", value );
		}
	}
	public bool standInChest
	{
		get
		{
			bool val = false;
			base.customData.get( "stand", out val );
			return val;
		}
		set
		{
			base.customData.set( "stand", value );
		}
	}
	public bool equipedJetPack
	{
		get
		{
			bool val = false;
			base.customData.get( "equiped", out val );
			return val;
		}
		set
		{
			base.customData.set( "equiped", value );
		}
	}
	public bool flyOut
	{
		get
		{
			bool val = false;
			base.customData.get( "flown", out val );
			return val;
		}
		set
		{
			base.customData.set( "flown", value );
		}
	}

	public override void OnAdded( Quest quest )
	{
		if ( gc.net.IsClient )
			return;

		quest.SetGoalInfo(0, f.S.A.jn(-1639495584), false);
		quest.SetGoalInfo(1, f.S.A.jn(-1639495611), false);
		quest.SetGoalInfo(2, f.S.A.jn(-1639495479), false);

		ChangeMarkerState(TutProg2Part5Quest.MarkerState.PHASE1, quest);
	}
	
	public override void OnLoaded(Quest quest)
	{
		if ( gc.net.IsClient )
			return;

		quest.SetGoalInfo(0, f.S.A.jn(-1639495584), standInChest);
		
		quest.SetGoalInfo(1, f.S.A.jn(-1639495611), equipedJetPack);

		quest.SetGoalInfo(2, f.S.A.jn(-1639495479), flyOut);

		// Reapplies the saved marker phase, which on the server also resends it to clients after a
		// load.
		ChangeMarkerState((TutProg2Part5Quest.MarkerState)markerState, quest);

		if ( flyOut )
		{
			quest.SetState(QuestState.Complete);	
		}
		
		quest.MoveOwnerTo("Giants in the Deep Woods", "Out of Bounds With Appreciation");
	}

	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{

		Placeable Pmarker = marker as Placeable;
		// Only the branch for the current phase decides. HOLD and any value outside the enum
		// return false, which hides every marker.
		if (markerState == (int) MarkerState.PHASE1)	//CHECKS FOR WHEN TO SHOW MARKERS
		{
			if (Pmarker != null)
				{
				if (Pmarker.data.guid == "J7JDHE5PURHH4368")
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
		if (markerState == (int) MarkerState.PHASE2)	//CHECKS FOR WHEN TO SHOW MARKERS
		{
			if (Pmarker != null)
			{
				if ((Pmarker.NameTag == "LegendaryQuestMarker2"))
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
		if (markerState == (int) MarkerState.PHASE3)	//CHECKS FOR WHEN TO SHOW MARKERS
		{
			if (Pmarker != null)
			{
				if ((Pmarker.NameTag == "exit_box_area_quest"))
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
		if (markerState == (int) MarkerState.HOLD)	//CHECKS FOR WHEN TO SHOW MARKERS
		{
			return false;
		}

		return false;
	}

	public override void OnCompleted(Quest quest)
	{
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, System.Object parameter)
	{
		if (QuestGameEvent.EnteredPlaceable == evt)
		{
			Placeable pl = parameter as Placeable;

			// The standInChest check lets this branch run only once, so entering again does not
			// reset the marker to HOLD.
			if ((pl.data.guid == "J7JDHE5PURHH4368") && (standInChest == false))		//CHEST AREA
			{
				standInChest = true;
				quest.SetGoalInfo(0, f.S.A.jn(-1639495584), standInChest);

				ChangeMarkerState(TutProg2Part5Quest.MarkerState.HOLD, quest);
			}
			// Entering LegendaryQuestMarker2 switches to PHASE3 whatever the other goals are. The
			// phase check stops repeat entries from resending the same state.
			if ((pl.NameTag == "LegendaryQuestMarker2") && (markerState != (int)MarkerState.PHASE3))	
			{
				ChangeMarkerState(TutProg2Part5Quest.MarkerState.PHASE3, quest);
			
			}
			if ((pl.NameTag == "exit_box_area_quest") && (flyOut == false))	// EXIT AREA
			{
				flyOut = true;
				quest.SetGoalInfo(2, f.S.A.jn(-1639495479), flyOut);
				ChangeMarkerState(TutProg2Part5Quest.MarkerState.HOLD, quest);

				if ( flyOut )
				{
					quest.SetState(QuestState.Complete);
				}
			}
		}
		if (QuestGameEvent.EquipItem == evt)
		{
			Item item = parameter as Item;
			if (!item.isEmpty())
			{
				// Equipping sets the second goal even if the first is unmet, then powers the named
				// placeable and moves the marker to PHASE2. Each later equip repeats all three
				// steps.
				if (item.getTangibleData().guid == "5000002060100010002")	//check if equiped item is the new jetPack item
				{
					equipedJetPack = true;
					quest.SetGoalInfo(1, f.S.A.jn(-1639495611), equipedJetPack);
					quest.PowerPlaceable("ZTP_programmer");
					ChangeMarkerState(TutProg2Part5Quest.MarkerState.PHASE2, quest);
				}
			}
		}
	}


	public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
	{
		// Reads the single byte that ChangeMarkerState writes, so both must keep the same format.
		MarkerState state = (MarkerState)msg.ReadByte();
		ChangeMarkerState(state, quest);
	}

	public void ChangeMarkerState(MarkerState _markerState, Quest quest)
	{
		if (gc.net.IsServer)	// the server tells the clients about the new marker state
		{
			NetOutgoingMessage message = gc.net.CreateMessage();
			
			message.Write((byte)_markerState);
			
			quest.SendMessage(message, false);
			
		}
		// Stored on both server and client, so OnCheckMarked on a client sees the same phase as
		// the server.
		markerState = (int)_markerState;
	}

	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		return false;
	}
} // END OF QUEST CLASS
