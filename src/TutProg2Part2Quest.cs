using UnityEngine;

[FactoryAttribute("Quests", "TutProg2Part2Quest")]
public class TutProg2Part2Quest : QuestScript
{
	// Holds value of an item that has been received/held by the owner
	private Item tempItem = null;

	// Holds value of a placeable in owner's current tile position
	private Placeable tempPlaceable = null;

	// Keeps track of how many structure tiles the owning player has
	private int structureTilesMade = 0;

	// Whether or not the data has been reloaded, to avoid doing too much at once updating/recalling stats.
	private bool reloaded = false;

	/// <summary>
	/// 0 shows the normal state-15 goals; 1, 2 and 3 select which failure goals state 15 shows.
	/// </summary>
	private int failureState = 0;

	// GUID of the command node item
	private string commandNodeGUID = "J7JDHB6N1F0IR04J1";

	// GUID of the workbench item
	private string workbenchGUID = "J7JDHB6N1F0IR04J2";

	// Array of structure GUIDs that can be made by the owner
	private string[] structureGUIDs = new string[] {	"J7JDHBP65MV3CKHS6",
														"J7JDHBP65MV3CKHQ1",
														"J7JDHBP65MV3CKFI0",
														"J7JDHBP65MV3CKF1A",
														"J7JDHBP65MV3CKGP8",
														"J7JDHBP65MV3CKH41",
														"J7JDHBP65MV3CKFQ7",
														"J7JDHBP65MV3CKG6Q",
														"J7JDHBP65MV3CKGBC",
														"J7JDHBP65MV3CKGIK",
														"J7JDHBP65MV3CKEU4",
														"J7JDHBP65MV3CKF7S"};

	// Array of material item strings
	private string[] resourceStrings = new string[] {	"J7JDHBSH8P7B4E8G",
														"J7JDHBSH8P7B4E90",
														"J7JDHBSH8P7B4E8W",
														"J7JDHBSH8P7B4E8K"};

	// Array of required amounts of material items
	private int[] resourcesRequired = new int[] {50, 50, 50, 50};

	// Array to keep track of the current amounts of material items
	private int[] resourcesFound = new int[4];

	// Holds current position of the command node
	private Vector2 commandNodePos = Vector2.zero;

	// Holds current position of the workbench
	private Vector2 workbenchPos = Vector2.zero;


	public override void OnAdded( Quest quest )
	{
		if ( gc.net.IsClient )
			return;
	}

	// keep track of quest state
	private int State
	{
		get
		{
			int state = 0;
			customData.get( "State", out state );
			return state;
		}
		set
		{
			customData.set( "State", value );
		}
	}


	public override void OnLoaded( Quest quest )
	{
		if ( gc.net.IsClient )
			return;

		// From state 15 on, the command node and workbench positions are needed, but they are held
		// only in fields and start at zero after loading. Setting reloaded makes OnUpdate find
		// them again before the state machine resumes.
		if (State > 14)	// if saved state is beyond being able to switch back into a previous state, then it must have been reloaded and no longer needed
			reloaded = true;

		if (State < 4)
			CheckResources( quest, null);	// checks resources in player's inventory if state is not beyond the state that checks inventory
		// The tile count only feeds the goals while State is below 6, so it is not recomputed
		// after that.
		if (State < 6) 
		{
			// check how many structure tiles
			structureTilesMade = 0;
			for ( int i = 0; i < structureGUIDs.Length; ++i )
				structureTilesMade += quest.owner.Container.inventory.getTotal( (string)(structureGUIDs[i]) );
		}
		
		// Set Goals for the Log screen when loading.
		SetGoalsForState( quest );
	}

	public override void OnUpdate( Quest quest )
	{
		
		if ( gc.net.IsClient )
			return;
		
		base.OnUpdate( quest );
		
		// Function to update positions of both the commandNode and workbench.  This is activated when the game is reloaded as those positions are saved, but function needs to start over after definitions are made.
		if ( reloaded == true) 
		{
			if (commandNodePos != Vector2.zero && workbenchPos != Vector2.zero) 
			{
				reloaded = false;
				SetGoalsForState( quest );
				return;
			}

			// Only the tile under the player is checked, with truncated coordinates: (10.7, 4.2)
			// reads tile (10, 4).
			tempPlaceable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( new Point( (int)quest.owner.pos.x, (int)quest.owner.pos.y ) );
			if (tempPlaceable == null)
				return;

			if (tempPlaceable.data.guid == commandNodeGUID) 
			{
				commandNodePos = tempPlaceable.GetPosition();		
			}
			
			if (tempPlaceable.data.guid == workbenchGUID) 
			{
				workbenchPos = tempPlaceable.GetPosition();
			}

			SetGoalsForState ( quest );
			return;
		}

		// Kept so that the goals are refreshed only when a case below changed State.
		int lastState = this.State;
		// Top-left corner of the build area used by states 4, 5 and 7. The area spans x from
		// pos.x-5 to pos.x and y from pos.y+3 down to pos.y-1.
		int tileX = (int)quest.owner.pos.x - 5;
		int tileY = (int)quest.owner.pos.y + 3;

		switch( State )
		{
		
		case 0:		// start of quest
			// Holding the item at the start jumps straight to 3, skipping states 1 and 2.
			if ( quest.owner.Container.inventory.getTotal(f.S.A.jn(-1639455320)) > 0)	// if already has the item in inventory, previous part is considered complete
				this.State = 3;
			else
				this.State = 1;
			break;
		case 2:		// if quest part 1 is completed
			// State moves to 3 in the same frame as the popup, so the popup shows only once.
			this.State = 3;
			PopupDialogUI.QuickConfirm( f.S.A.jn(-1639484107), f.S.A.jn(-1639484113), f.S.A.jn(-1639518617)
				, null );
			break;
		case 4: // waits for the player to stand still with an empty area around
			// A non-zero vertical velocity means the player is jumping or falling, so the area
			// check waits until they land.
			if (quest.owner.vel.y != 0f)
				break;

			bool notPopulated = true;
			// The 6x5 block counts as empty only if every foreground and background value is 0.
			// The first non-zero value stops both loops.
			for( int x = 0; x < 6 && notPopulated; ++x)
			{
				for ( int y = 0; y < 5 && notPopulated; ++y )
				{
					if ( (int)quest.owner.EOSWorld.GetForeground( x + (int)quest.owner.pos.x - 5, (int)quest.owner.pos.y + 3 - y ) != 0 )
						notPopulated = false;
					
					if ( (int)quest.owner.EOSWorld.GetBackground( x + (int)quest.owner.pos.x - 5, (int)quest.owner.pos.y + 3 - y ) != 0 )
						notPopulated = false;
				}
			}
			if ( notPopulated )
				this.State = 5;
			break;
		case 5:		// goes back if the area is no longer empty
			// This is the reverse of state 4: any tile placed in the same 6x5 block sends the
			// quest back.
			if (quest.owner.vel.y != 0f)
				break;
			
			bool populated = false;
			for( int x = 0; x < 6 && !populated; ++x)
			{
				for ( int y = 0; y < 5 && !populated; ++y )
				{
					if ( (int)quest.owner.EOSWorld.GetForeground( x + (int)quest.owner.pos.x - 5, (int)quest.owner.pos.y + 3 - y ) != 0 )
						populated = true;
					
					if ( (int)quest.owner.EOSWorld.GetBackground( x + (int)quest.owner.pos.x - 5, (int)quest.owner.pos.y + 3 - y ) != 0 )
						populated = true;
				}
			}
			if ( populated )
				this.State = 4;
			break;
			
		// Reads 12 tiles along row pos.y+3, starting at pos.x-5. Only the first unbroken run of
		// ids 13..24 is counted, so at least 7 in a row are needed, e.g. offsets 2 through 8.
		case 7:		// checks for a row of more than 6 structure tiles
			int[] fgArr = new int[12];
			
			for (int i = 0; i < fgArr.Length; ++i) 
			{
				fgArr[i] = (int)quest.owner.EOSWorld.GetForeground( tileX, tileY );
				tileX++;
			}
			int picTileMax = 0;
			for (int i = 0; i < fgArr.Length; ++i)
			{
				if ((fgArr[i] >= 13) && (fgArr[i] <= 24))
					picTileMax++;
				else
				{
					if (picTileMax > 0)
						break;
				}
			}
			if (picTileMax > 6)
				this.State = 8;

			break;
		
		// tileX and tileY come fresh from the top of OnUpdate, so the scan starts at (pos.x-4,
		// pos.y+2). At least 28 of the 9x6 = 54 background cells must hold ids 13..24.
		case 8:		// checks for at least 28 structure background tiles
			int bg;
			int ctrV = 0;
			tileX++;
			tileY--;
			for (int x = 0; x < 9; ++x)
			{
				for (int y = 0; y < 6; ++y) 
				{
					bg = (int)quest.owner.EOSWorld.GetBackground( tileX + x, tileY - y );
					if ((bg >= 13 ) && (bg <= 24 ))
						ctrV++;
				}
			}
			if (ctrV >= 28)
				this.State = 9;	
			
			break;

		case 11:	// if command node is placed where the player stands
			// Only the placeable under the player's feet is checked, so the player must stand on
			// the command node.
			tempPlaceable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( new Point( (int)quest.owner.pos.x, (int)quest.owner.pos.y ) );
			if (tempPlaceable != null && tempPlaceable.data.guid == commandNodeGUID)
			{
				this.State = 12;
				commandNodePos = tempPlaceable.GetPosition();		// save command node's position
			}
			break;

		case 14:	// if workbench is placed where the player stands
			// As with the command node, the player must stand on the workbench.
			tempPlaceable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( new Point( (int)quest.owner.pos.x, (int)quest.owner.pos.y ) );
			if (tempPlaceable != null && tempPlaceable.data.guid == workbenchGUID)
			{
				this.State = 15;
				workbenchPos = tempPlaceable.GetPosition();			// save workbench's position
			}
			break;

		case 15:	// if player is at the workbench, double checking that everything is still in place
			tempPlaceable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( new Point( (int)quest.owner.pos.x, (int)quest.owner.pos.y ) );
			if (tempPlaceable != null && tempPlaceable.data.guid == workbenchGUID && CheckWorkbenchCPU(quest, tempPlaceable)) 
			{
				this.State = 16;
			}
			else	// if player is not at the workbench or workbench is not established
			{
				// make sure all placeable tiles are there
				if (commandNodePos == Vector2.zero || workbenchPos == Vector2.zero) {
					commandNodePos = Vector2.zero;
					workbenchPos = Vector2.zero;
					reloaded = true;
					SetGoalsForState(quest);
					break;
				}
				
				tempPlaceable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( new Point( (int)commandNodePos.x, (int)commandNodePos.y ) );
				if (tempPlaceable == null || tempPlaceable.data.guid != commandNodeGUID) {
					commandNodePos = Vector2.zero;
					workbenchPos = Vector2.zero;
					reloaded = true;
					SetGoalsForState(quest);
					break;
				}
				
				tempPlaceable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( new Point( (int)workbenchPos.x, (int)workbenchPos.y ) );
				if (tempPlaceable == null || tempPlaceable.data.guid != workbenchGUID) {
					commandNodePos = Vector2.zero;
					workbenchPos = Vector2.zero;
					reloaded = true;
					SetGoalsForState(quest);
					break;
				}

				// make sure all tiles are as they should be
				tempPlaceable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( new Point( (int)commandNodePos.x, (int)commandNodePos.y ) );
				int bgTemp = 0;
				if (tempPlaceable != null)
				{
					// Every cell under each placeable needs a background id in 13..24. The first
					// miss sets failureState and returns after refreshing the goals itself.
					for (int i = 0; i < tempPlaceable.area.Length; ++i)
					{
						bgTemp = (int)quest.owner.EOSWorld.GetBackground(tempPlaceable.area[i].x, tempPlaceable.area[i].y);
						if ((bgTemp < 13) || (bgTemp > 24))
						{
							failureState = 1;
							SetGoalsForState(quest);
							return;
						}
					}
				}
				
				tempPlaceable = quest.owner.EOSWorld.placeableLayer.GetPlaceable( new Point( (int)workbenchPos.x, (int)workbenchPos.y ) );
				bgTemp = 0;
				if (tempPlaceable != null)
				{
					for (int i = 0; i < tempPlaceable.area.Length; ++i)
					{
						bgTemp = (int)quest.owner.EOSWorld.GetBackground(tempPlaceable.area[i].x, tempPlaceable.area[i].y);
						if ((bgTemp < 13) || (bgTemp > 24))
						{
							failureState = 2;
							SetGoalsForState(quest);
							return;
						}
					}
				}
				
				// make sure command node and workbench are within 3
				if (commandNodePos.y != workbenchPos.y || Mathf.Abs(commandNodePos.x-workbenchPos.x) > 3)
				{
					failureState = 3;
					SetGoalsForState(quest);
					return;
				}
			}
			break;
		
		default:
			break;
		}

		if (State == 0 || lastState != State) {
			SetGoalsForState (quest);
		}


	}
	
	public override void OnGameEvent( Quest quest, QuestGameEvent evt, System.Object parameter )
	{
		if ( gc.net.IsClient )
			return;
		
		if (parameter == null)
			return;

		switch (evt) 
		{
		case QuestGameEvent.ActivatedPlaceable:
			Placeable pl = parameter as Placeable;
			if (pl == null)
				return;
			if (this.State == 16 && pl.data.guid == commandNodeGUID)
			{
				Debug.Log("Command Node ACTIVATED!");
				this.State = 17;
				SetGoalsForState(quest);
			}
			break;
		case QuestGameEvent.HeldItem:
			tempItem = parameter as Item;
			if (tempItem == null)
				return;
			
			// Holding any structure item before state 7 jumps directly to 7, even from the
			// earliest states.
			if (this.State < 7) 
			{
				for (int i = 0; i < structureGUIDs.Length; ++i) 
				{
					if ( tempItem.TangibleGUID == (string)(structureGUIDs[i]) )
					{
						this.State = 7;
						SetGoalsForState(quest);
						break;
					}
				}
			}
			if ( this.State >= 9 && this.State < 11 && tempItem.TangibleGUID == commandNodeGUID)
			{
				this.State = 11;	// state for picking up command node
				SetGoalsForState(quest);
			}
			if (this.State >= 12 && this.State < 14 && tempItem.TangibleGUID == workbenchGUID)
			{
				this.State = 14;	// state for picking up workbench
				SetGoalsForState(quest);
			}
			break;
		case QuestGameEvent.ReceivedItem:
			tempItem = parameter as Item;
			if (tempItem == null)
				return;
			
			// These checks run in sequence, and each one reads the State the previous one may have
			// just set. One received item can therefore advance several steps.
			if (this.State < 2 && tempItem.TangibleGUID == f.S.A.jn(-1639455320))
			{
				this.State = 2;
				SetGoalsForState(quest);
			}
			if (this.State < 4)
			{
				CheckResources( quest, tempItem );	// checks if player meets the requirements for the next state whenever the player receives an item
				SetGoalsForState(quest);
			}
			if (this.State < 6) 
			{
				// check how many structure tiles
				structureTilesMade = 0;
				for ( int i = 0; i < structureGUIDs.Length; ++i )
				{
					structureTilesMade += quest.owner.Container.inventory.getTotal( (string)(structureGUIDs[i]) );
					if (gc.net.IsServer && tempItem.TangibleGUID == structureGUIDs[i])	//added charges from item itself since farm box item does not have tangible tile in it until the farm box is used
						structureTilesMade += tempItem.Charges;
				}
				// A total of 40 or more across all twelve structure items moves the quest to 6.
				if (structureTilesMade >= 40)
				{
					this.State = 6;
				}
				SetGoalsForState(quest);
			}
			// end of keeping track
			if (this.State < 10) 
			{
				if (tempItem.TangibleGUID == commandNodeGUID)
				{
					this.State = 10;
					SetGoalsForState(quest);
				}
			}
			if (this.State < 13 ) 
			{
				if (tempItem.TangibleGUID == workbenchGUID) 
				{
					this.State = 13;
					SetGoalsForState(quest);
				}
			}
			if (this.State == 17 && tempItem.TangibleGUID == workbenchGUID) 
			{
				// 19 is the final state and marks the quest complete.
				this.State = 19;
				SetGoalsForState(quest);
				quest.SetState( QuestState.Complete );
			}
			break;
			
		default:
			break;
		}
	}

	// Sets UI progress tracker
	private void SetGoalsForState( Quest quest )
	{
		if (reloaded == true) 
		{
			// While relocating, the usual per-state goals are replaced by two fixed lines and a
			// blank third line.
			quest.SetGoalInfo( 0, f.S.A.jn(-1639483959), false );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639482809), false );
			quest.SetGoalInfo( 2, "", false ); 									// blank for a third entry
			return;
		}

		switch( State )
		{
		
		case 0:
		case 1:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482647), false );
			quest.SetGoalInfo( 1, "", false );
			quest.SetGoalInfo( 2, "", false );
			break;
			
		case 2:
		case 3:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482612), false );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639482473), false );
			// The format arguments alternate found count, required count and a label for each of
			// the four resources, in resourceStrings order.
			quest.SetGoalInfo( 2, string.Format(f.S.A.jn(-1639482390), resourcesFound[0], resourcesRequired[0], f.S.A.jn(-1639483359), resourcesFound[1], resourcesRequired[1], f.S.A.jn(-1639483372),
			                                          resourcesFound[2], resourcesRequired[2], f.S.A.jn(-1639483366), resourcesFound[3], resourcesRequired[3], f.S.A.jn(-1639483391)
			                                          ), false );
			break;
			
		case 4:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639483276), false );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639483252), false );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639483127), false );
			break;
			
		case 5:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482999), false );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639481835), false );
			quest.SetGoalInfo( 2, string.Format(f.S.A.jn(-1639481696), structureTilesMade), false );
			break;
			
		case 6:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639481652), false );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639481571), false );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639481424), false );
			break;
			
		case 7:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639481652), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639481571), false );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639481424), false );
			break;
			
		case 8:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639481652), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639481571), true );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639481424), false );
			break;
			
		case 9:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482321), false );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639482187), false );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639482230), false );
			break;
			
		case 10:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482321), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639482187), true );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639482230), false );
			break;
			
		case 11:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482187), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639482230), true );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639482145), false );			
			break;
			
		case 12:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482145), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639482085), false );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639482030), false );			
			break;
			
		case 13:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482030), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639481887), false );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639497164), false );			
			break;
			
		case 14:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639482030), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639481887), true );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639497099), false );			
			break;
			
		case 15:
			if (failureState == 0) 
			{
				quest.SetGoalInfo( 0, f.S.A.jn(-1639496971), true );
				quest.SetGoalInfo( 1, f.S.A.jn(-1639496861), false );
				quest.SetGoalInfo( 2, f.S.A.jn(-1639496758), false );
			}
			if (failureState == 1) 
			{
				quest.SetGoalInfo( 0, f.S.A.jn(-1639497559), true );
				quest.SetGoalInfo( 1, f.S.A.jn(-1639497418), false );
				quest.SetGoalInfo( 2, f.S.A.jn(-1639497323), false );
			}
			if (failureState == 2) 
			{
				quest.SetGoalInfo( 0, f.S.A.jn(-1639497559), true );
				quest.SetGoalInfo( 1, f.S.A.jn(-1639496192), false );
				quest.SetGoalInfo( 2, f.S.A.jn(-1639495963), false );
			}
			if (failureState == 3) 
			{
				quest.SetGoalInfo( 0, f.S.A.jn(-1639497559), true );
				quest.SetGoalInfo( 1, f.S.A.jn(-1639495851), false );
				quest.SetGoalInfo( 2, f.S.A.jn(-1639495707), false );
			}
			break;
			
		case 16:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639496582), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639496542), false );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639496408), false );	
			break;
			
		case 17:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639496542), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639496408), false );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639496269), false );	
			break;
			
		case 18:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639496542), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639496408), true );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639496269), true );
			break;
			
		case 19:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639495145), true );
			quest.SetGoalInfo( 1, "", false );
			quest.SetGoalInfo( 2, "", false );
			break;
			
		default:
			break;
		}
	}
	
	private bool CheckWorkbenchCPU( Quest quest, Placeable wb )
	{
		return true;
	}
	
	/*
	 * Checks the inventory for the required resources.
	 * @param quest - the quest to set progress on
	 * @param item - the received item
	 */
	private void CheckResources( Quest quest, Item item )	
	{
		// Counts are stored even when requirements are not met, so the state 2–3 goals show
		// current progress.
		for (int i = 0; i < resourceStrings.Length; ++i) 
		{
			resourcesFound[i] = quest.owner.Container.inventory.getTotal( (string)(resourceStrings[i]) );
		}
		
		// Every resource must reach its required amount. With 50, 50, 49, 50 found, State does not
		// change.
		for (int i = 0; i < resourceStrings.Length; ++i) 
		{
			if ( resourcesFound[i] < resourcesRequired[i] )
				return;
		}
		
		this.State = 4;
	}
}
