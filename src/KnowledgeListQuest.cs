/*
 * Quest that completes once the owner reaches a required rank in every listed research category.
 * Each goal's guid names a KnowledgeCategory and its count sets the rank. GoalSetup sizes the
 * per-goal arrays and marks which goals are met, then on the server UpdateGoals rewrites the goal
 * lines and CheckComplete tests them. After that, OnUpdate re-runs this pair only when a research
 * XP event sets forceUpdate or when completeDelay first expires.
 */
using System;
using UnityEngine;

[Factory("Quests", "KnowledgeListQuest")]
public class KnowledgeListQuest : QuestScript
{
	/// <summary>
	/// Failed flag kept in customData; OnLoaded fails the quest when it is set.
	/// </summary>
	public bool Failed
	{
		get
		{
			bool failed = false;
			customData.get("failed_creature_quest", out failed);
			return failed;
		}
		set
		{
			customData.set("failed_creature_quest", value);
		}
	}
	
	int[] required;
	int[] completed;

	string[] knowledgeNames;
	KnowledgeCategory[] knowledgeCategories;

	/// <summary>
	/// Completion is held back until this timer expires, and its first expiry also forces one goal
	/// refresh.
	/// </summary>
	Timer completeDelay = new Timer( 5f );
	bool forceUpdate = false;

	System.Random random = new System.Random();

	public override void OnAdded(Quest quest)
	{
		GoalSetup( quest );
	}

	public override void OnLoaded(Quest quest)
	{
		GoalSetup( quest );

		if( gc.net.IsClient )
		{
			return;
		}

		if( Failed )
		{
			quest.SetState( QuestState.Failed );
			return;
		}

		GoalSetup( quest );
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		if( quest.State != QuestState.Active ) return;
		
		switch( evt )
		{
		case QuestGameEvent.ReceivedResearchXP:
			forceUpdate = true;
			break;
		}
	}

	public override void OnUpdate(Quest quest)
	{	
		if( gc.net.IsClient ) return;
		
		if( quest.State == QuestState.Complete || quest.State == QuestState.Failed ) return;

		// The isPaused check makes this branch run only once after the delay.
		if( completeDelay.expired() && !completeDelay.isPaused() )
		{
			forceUpdate = true;
			completeDelay.pause();
		}

		if( !forceUpdate ) return;
		forceUpdate = false;

		UpdateGoals( quest );
		CheckComplete( quest );
	}

	private void GoalSetup(Quest quest)
	{
		// A quest with no goals fails and is flagged for removal.
		if (quest.data.goals == null)
		{
			Debug.Log("Quest has no goals! Failing quest!");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}

		required = new int[ quest.data.goals.Length ];
		completed = new int[ quest.data.goals.Length ];

		knowledgeNames = new string[ quest.data.goals.Length ];
		knowledgeCategories = new KnowledgeCategory[ quest.data.goals.Length ];

		for( int i = 0; i < completed.Length; i++ )
		{
			required[i] = quest.data.goals[i].count;

			// Enum.Parse throws ArgumentException if the guid is not a KnowledgeCategory name.
			knowledgeCategories[i] = (KnowledgeCategory)Enum.Parse( typeof(KnowledgeCategory), quest.data.goals[i].guid );
			knowledgeNames[i] = quest.data.goals[i].guid;

			// Handle Multirank Research
			if( quest.owner.Stats.research.GetCurrentRank( knowledgeCategories[i] ) >= required[i] - 1 )
			{
				// A goal counts as met when the current rank reaches count − 1, so a count of 3 is
				// met at rank 2.
				completed[i] = 1;
			}
			else
			{
				completed[i] = 0;
			}
		}

		if( gc.net.IsClient ) return;

		UpdateGoals( quest );
		CheckComplete( quest );
	}

	private void UpdateGoals(Quest quest)
	{
		int goalIndex = 0;
		for( int i = 0; i < completed.Length; i++ )
		{
			// Handle Multirank Research
			if( quest.owner.Stats.research.GetCurrentRank( knowledgeCategories[i] ) >= required[i] - 1 )
			{
				completed[i] = 1;
			}
			else
			{
				completed[i] = 0;
			}

			quest.SetGoalInfo( goalIndex, string.Format( "Reach {0} research rank {1}", knowledgeNames[i], required[i] ), completed[i] > 0 );
			goalIndex += 1;
		}
	}

	private void CheckComplete(Quest quest)
	{
		bool complete = true;
		// An empty goal list leaves complete true, so such a quest completes as soon as the delay
		// has expired.
		for( int i = 0; i < completed.Length && complete; i++ )
		{
			if( completed[i] == 0 )
			{
				complete = false;
			}
		}

		if( complete && completeDelay.expired() )
		{
			quest.SetState( QuestState.Complete );
		}
	}
}
