/*
 * Quest script that completes its quest once a configured schematic appears in the overworld's
 * global schematic list. OnAdded and OnLoaded both read the quest's custom data, so the check also
 * works after a load. Only the non-client side completes the quest.
 */
using UnityEngine;

[FactoryAttribute("Quests","GlobalSchemQuest")]
public class GlobalSchemQuest : QuestScript
{
	private SchematicData schemData;
	private Timer updateTimer = new Timer(1);
	private string goal;

	public override void OnAdded (Quest quest)
	{
		GoalSetup(quest);
	}

	public override void OnLoaded (Quest quest)
	{
		GoalSetup(quest);
	}

	public override void OnUpdate (Quest quest)
	{
		if(gc.net.IsClient)
			return;
	
		// Finished quests are skipped so the state cannot be set again after completion or
		// failure.
		if(quest.State == QuestState.Complete || quest.State == QuestState.Failed)
			return;
		
		//Check every second for schem in global list
		if(updateTimer.expired() &&
				EGame.i.getOverworld().globalSchematics.Contains(schemData))
		{	
			quest.SetState(QuestState.Complete);
		}
	}

	private void GoalSetup(Quest quest)
	{
		string schemID;
		// An absent entry becomes an empty string, and an empty schematic ID fails the quest and
		// marks it for removal.
		quest.data.customData.getString("schematic", out schemID, string.Empty);
		quest.data.customData.getString("goal", out goal, string.Empty);

		if(schemID == string.Empty)
		{
			Debug.Log("GlobalSchematicQuestScript Script requires a 'schematic' entry in the customData field");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}
		
		// A schematic ID that the database cannot resolve also fails the quest, so OnUpdate never
		// looks for a null schematic.
		schemData = EGame.i.getDatabase().getTangible<SchematicData>(schemID);
		
		if(schemData == null)
		{
			Debug.Log("GlobalSchematicQuestScript Script requires a valid Schematic Id");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}

		if(goal != string.Empty)
		{
			// The goal text is optional and fills goal slot 0 only when given.
			quest.SetGoalInfo(0, goal, false);
		}
	}
}
