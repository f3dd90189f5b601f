/*
 * Completes as soon as the owner has any research XP in one of the first fourteen knowledge
 * categories. The integer State lives in customData, so it survives saving; it is 0 while waiting
 * and 1 once done. OnUpdate moves State forward, and SetGoalsForState turns it into three goal
 * lines, the first two of which already show as met.
 */
using UnityEngine;

[FactoryAttribute("Quests", "TutProg2Part3Quest")]
public class TutProg2Part3Quest : QuestScript
{
	public override void OnAdded( Quest quest )
	{
		if ( gc.net.IsClient )
			return;
		
		SetGoalsForState( quest );
	}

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

		SetGoalsForState( quest );
	}

	public override void OnUpdate( Quest quest )
	{
		base.OnUpdate( quest );
		
		int lastState = this.State;
		
		switch( State )
		{
		case 0:
			// Casting i through byte to KnowledgeCategory checks category values 0 to 13. The
			// inner break only leaves the for loop. Because State changed, the check below then
			// refreshes the goals.
			for (int i = 0; i < 14; ++i) 
			{
				if (quest.owner.Stats.research.GetXP((KnowledgeCategory)(byte)i) > 0) 
				{
					this.State = 1;
					quest.SetState( QuestState.Complete );
					break;
				}
			}
			break;
			
		default:
			break;
		}
		
		if ( State == 0 || lastState != State )
		{
			SetGoalsForState( quest );
		}
		
	}
	
	private void SetGoalsForState( Quest quest )
	{
		switch( State )
		{
		case 0:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639495074), true);
			quest.SetGoalInfo( 1, f.S.A.jn(-1639495006), true );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639494934), false );
			break;

		case 1:
			quest.SetGoalInfo( 0, f.S.A.jn(-1639495074), true );
			quest.SetGoalInfo( 1, f.S.A.jn(-1639495006), true );
			quest.SetGoalInfo( 2, f.S.A.jn(-1639494934), true );
			break;
			
		default:
			break;
		}
	}
}
