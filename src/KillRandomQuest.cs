/*
 * Runs a timed hunt quest: when added it picks a random creature type suited to the owner's depth
 * and a random kill target, then counts kills of that type reported through OnGameEvent. The kill
 * count, target count, target id and failed flag live in the quest's customData, so OnLoaded can
 * rebuild the display name and goal text from them. On the server, OnUpdate ticks a countdown once
 * per timer expiry and fails the quest at zero, while every creature kill adds a minute. Reaching
 * the target grants biome-based loot through DoScaledRewards and completes the quest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires when an entity is killed
/// if entitytypeid is creature
///   check guid of creature
/// </summary>
[Factory("Quests", "KillRandomQuest")]
public class KillRandomQuest : QuestScript
{
	/// <summary>
	/// Kill count kept in customData, reading 0 until first set; OnGameEvent raises it by one per
	/// matching kill and stops at Required.
	/// </summary>
	public int Killed
	{
		get
		{
			int kills = 0;
			customData.get("Required_Index", out kills);
			return kills;
		}
		set
		{
			customData.set("Required_Index", value);
		}
	}
	/// <summary>
	/// Number of kills needed, kept in customData; OnAdded sets it once, and it also scales the
	/// loot in DoScaledRewards.
	/// </summary>
	public int Required
	{
		get
		{
			int count = 0;
			customData.get("Kills_Index", out count);
			return count;
		}
		set
		{
			customData.set("Kills_Index", value);
		}
	}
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
	/// <summary>
	/// Creature guid the quest hunts, compared with creature.data.guid in OnCheckMarked and
	/// OnGameEvent; it is kept so OnLoaded can look the creature up again.
	/// </summary>
	public string TargetId
	{
		get
		{
			string targetName = string.Empty;
			customData.get("target_name_creature_quest", out targetName);
			return targetName;
		}
		set
		{
			customData.set("target_name_creature_quest", value);
		}
	}
	/// <summary>
	/// Formats timeLeft as minutes:seconds by adding it to midnight, so 75.4 gives "01:15"; only
	/// mm:ss is printed, so whole hours are dropped and 3700 shows "01:40".
	/// </summary>
	public string Time
	{
		get
		{
			TimeSpan time = TimeSpan.FromSeconds( timeLeft );
			DateTime dt = DateTime.Today.Add(time);
			return dt.ToString( "mm:ss" );
		}
	}
	private int lastKilled;

	/// <summary>
	/// Display name of the target, held only in memory and rebuilt from the creature database in
	/// OnAdded and OnLoaded.
	/// </summary>
	private string targetName = string.Empty;
	/// <summary>
	/// Seconds left in the countdown; this value is not stored in customData.
	/// </summary>
	private float timeLeft = 600f;
	private Timer updateTimer = new Timer( 1f );

	System.Random random = new System.Random();

	public override void OnAdded(Quest quest)
	{
		
		// Next excludes its upper bound, so the target is 5 to 19 kills.
		Required = random.Next( 5, 20 );

		// One slot per creature band below (17 bands), so the array cannot overflow even if every
		// band matches.
		string[] possibleCreatures = new string[17];
		int numCreatures = 0;

		// Based on depth
		float h = (quest.owner.pos.y / gc.game.currentWorld.height);

		// h is the owner's height as a fraction of world height, and each band is an open interval
		// that adds its creature only when h lies strictly inside it. For h = 0.12, seven bands
		// match: mantasinistermale, ghostfishspector, minecarrierseeker, centipedesmasher,
		// ghostlylantern, dogfishprincipal and octoblownelite.
		if( h > 0.27f && h < 0.4f )
		{ 
			possibleCreatures[numCreatures] = "alienoverfiendcrit";
			numCreatures++;
		}
		
		if( h > 0f && h < 0.14f )
		{
			possibleCreatures[numCreatures] = "mantasinistermale";
			numCreatures++;
		}

		if( h > 0.2f && h < 0.32f )
		{
			possibleCreatures[numCreatures] = "virapsinisterpartenogenesis";
			numCreatures++;
		}

		if( h > 0f && h < 0.1f )
		{
			possibleCreatures[numCreatures] = "mantamakwa";
			numCreatures++;
		}

		if( h > 0.04f && h < 0.13f )
		{
			possibleCreatures[numCreatures] = "ghostfishspector";
			numCreatures++;
		}

		if( h > 0.2f && h < 0.4f )
		{
			possibleCreatures[numCreatures] = "eyezorcorrupt";
			numCreatures++;
		}

		if( h > 0.27f && h < 0.4f )
		{
			possibleCreatures[numCreatures] = "next";
			numCreatures++;
		}

		if( h > 0.05f && h < 0.16f )
		{
			possibleCreatures[numCreatures] = "minecarrierseeker";
			numCreatures++;
		}

		if( h > 0.14f && h < 0.2f )
		{
			possibleCreatures[numCreatures] = "leviathankarum";
			numCreatures++;
		}

		if( h > 0.2f && h < 0.4f )
		{
			possibleCreatures[numCreatures] = "crabessenceeater";
			numCreatures++;
		}

		if( h > 0.24f && h < 0.4f )
		{
			possibleCreatures[numCreatures] = "decoycleptor";
			numCreatures++;
		}

		if( h > 0.05f && h < 0.37f )
		{
			possibleCreatures[numCreatures] = "centipedesmasher";
			numCreatures++;
		}

		if( h > 0.1f && h < 0.2f )
		{
			possibleCreatures[numCreatures] = "ghostlylantern";
			numCreatures++;
		}

		if( h > 0.07f && h < 0.2f )
		{
			possibleCreatures[numCreatures] = "dogfishprincipal";
			numCreatures++;
		}

		if( h > 0.27f && h < 0.4f )
		{
			possibleCreatures[numCreatures] = "squidling";
			numCreatures++;
		}

		if( h > 0.08f && h < 0.15f )
		{
			possibleCreatures[numCreatures] = "octoblownelite";
			numCreatures++;
		}

		if( h > 0.2f && h < 0.4f )
		{
			possibleCreatures[numCreatures] = "wormsoilworker";
			numCreatures++;
		}

		// Pick creature
		int creature = random.Next(0, numCreatures);
		// If no band matched, numCreatures is 0, Next(0, 0) returns 0 and TargetId is set to the
		// unfilled slot, which is null.
		TargetId = possibleCreatures[creature];

		CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(TargetId);
		// An id with no creature entry fails the quest and flags it for removal before any goal
		// text is written.
		if( data == null )
		{
			Debug.Log("No CreatureData found when quest was added!");
			quest.SetState( QuestState.Failed );
			quest.markToRemove = true;
			return;
		}

		targetName = data.name;
		// Falls back to the raw id when the creature has no display name.
		if( targetName == string.Empty )
		{
			targetName = TargetId;
		}

		// Only the server writes goal text; clients stop here after caching targetName.
		if( gc.net.IsClient ) return;
		quest.SetGoalInfo( 0, string.Format( "Kill: {0}/{1} {2} (10 minutes remaining)", Killed, Required, targetName ), false );
	}

	public override void OnLoaded(Quest quest)
	{
		// Re-generating quest goals
		CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(TargetId);
		// targetName is not stored, so loading must fetch it again; unlike OnAdded, there is no
		// fallback to TargetId for an empty name.
		if( data == null )
		{
			Debug.Log("No CreatureData found when quest was added!");
			quest.SetState( QuestState.Failed );
			quest.markToRemove = true;
			return;
		}

		targetName = data.name;

		if( gc.net.IsClient ) return; 
		quest.SetGoalInfo( 0, string.Format( "Kill: {0}/{1} {2} (10 minutes remaining)", Killed, Required, targetName ), false );
	
		// Restores a finished state from the saved counters: a quest saved at its target
		// completes, and a saved failed flag fails it, with the Failed check running last.
		if( Killed == Required )
		{
			quest.SetState( QuestState.Complete );
		}

		if( Failed )
		{
			quest.SetState( QuestState.Failed );
		}
	}

	public override bool OnCheckMarked( Quest quest, IEventMarker marker )
	{
		// Check if it is the right type of creature
		if( quest.State != QuestState.Active ) return false;

		// Anything that is not a creature EoSEntity yields false.
		EoSEntity entity = marker as EoSEntity;

		if( entity != null && entity.entityTypeID == EntityType.Creature )
		{
			Creature creature = (Creature)entity;

			// Marks only creatures of the hunted type, matched by guid.
			if( creature.data.guid == TargetId )
			{
				return true;
			}
		}
		
		return false;
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		switch(evt)
		{
			case QuestGameEvent.KilledEntity:
			{
				// parameter must be an Entity, or the cast below throws.
				if( quest.State != QuestState.Active ) return;
				// Creature only
				Entity entity = (Entity)parameter;

				// Every creature kill, hunted type or not, adds 60 seconds to the countdown.
				if( entity.entityTypeID == EntityType.Creature )
				{
					// Add some Time
					timeLeft += 60;

					Creature creature = (Creature)entity;

					// The Killed < Required guard stops further matching kills from counting once
					// the target is reached.
					if( creature.data.guid == TargetId && Killed < Required )
					{
						Killed++;
						quest.SetGoalInfo( 0, string.Format( "Kill: {0}/{1} {2} (10 minutes remaining)", Killed, Required, targetName ), false );

						// Rewards are granted before the state changes to Complete, and goal 1,
						// the countdown line, is blanked.
						if( Killed == Required )
						{
							DoScaledRewards( quest );
							quest.SetState( QuestState.Complete );
							quest.SetGoalInfo( 1, string.Empty, false ); // Hide time goal
							// Auto-clear if no rewards
							if( quest.data.rewards == null || quest.data.rewards.Length == 0 )
							{
								quest.markToRemove = true;
							}
						}
					}
				}
			} break;
		}
	}

	public override void OnUpdate(Quest quest)
	{
		base.OnUpdate( quest );

		if( gc.net.IsClient ) return;

		// Finished quests stop counting down.
		if( quest.State == QuestState.Complete || quest.State == QuestState.Failed ) return;

		// Each expiry of the one-unit timer removes one second, so the starting 600 gives a
		// ten-minute countdown; goal 1 shows the remainder through Time.
		if( updateTimer.expired() )
		{
			updateTimer.reset();
			timeLeft -= 1f;
			quest.SetGoalInfo( 1, "Time Left: " + Time, false );

			// At zero or below, the quest fails and is flagged for removal.
			if( timeLeft <= 0 )
			{
				quest.SetState( QuestState.Failed );
				quest.markToRemove = true;
			}
		}
	}

	private void DoScaledRewards(Quest quest)
	{
		// Scaled Lootable Reward
		// Based on biome find lootable then roll x per kill for loot
		Biome biome = quest.owner.EOSWorld.GetBiome( (int)quest.owner.pos.x, (int)quest.owner.pos.y );
		string lootableGUID = string.Empty;
		
		// Gets data on lootable to use for rewards
		quest.data.customData.getString( "lootableGUID" + biome.ToString(), out lootableGUID, string.Empty );
		
		// The key is "lootableGUID" followed by the biome's ToString text, read from the quest
		// data's customData; if the key is missing, the string.Empty default is used and no loot
		// is given.
		if( lootableGUID != string.Empty )
		{
			LootTableData lData = EGame.i.getDatabase().getTangible<LootTableData>( lootableGUID );
			
			if( lData != null )
			{
				// Loot scales with the kill target, so Required 8 calls getLoot(80, 8); every
				// returned item is added to the owner's container as a reward.
				List<Item> loot = lData.getLoot( Required * 10, Required );
				
				for( int i = 0; i < loot.Count; i++ )
				{
					quest.owner.Container.AddReward( loot[i] );
				}
			}
		}

	}
}
