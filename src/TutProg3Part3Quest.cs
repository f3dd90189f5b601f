[FactoryAttribute("Quests", "TutProg3Part3Quest")]
public class TutProg3Part3Quest : QuestScript
{

	public override void OnAdded(Quest quest)
	{
		if (gc.net.IsClient)
			return;
		quest.PowerPlaceable("TutArea");
		quest.PowerPlaceable("TutEarth");
		quest.SetGoalInfo(0, "Step onto that mound of Earth.", false);
		quest.SetGoalInfo(1, "Prepare yourself fighting the enemies and kill 6 of them.", false);
	}

	/// <summary>
	/// Set on the sixth kill; it stops the "TutHole" marker from showing.
	/// </summary>
	private bool Kills = false;
	private bool spawned = false;
	private int sessionKills = 0;

	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		if (Kills)
			return false;
		if (quest.CheckPlaceable(marker, "TutHole"))
			return true;
		return false;
	}

	/// <summary>
	/// Both goals are reset to unchecked here. Goal 0 takes the text "TutThought_03_B", the same
	/// text that is set when the spawn happens.
	/// </summary>
	public override void OnLoaded(Quest quest)
	{
		if (gc.net.IsClient)
			return;
		quest.SetGoalInfo(0, "TutThought_03_B", false);
		quest.SetGoalInfo(1, "Prepare yourself fighting the enemies and kill 6 of them.", false);
		quest.MoveOwnerTo("overworld", "ARMSTRONG");
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		switch ((QuestGameEvent)evt)
		{
			case QuestGameEvent.ActivatedPlaceable:
				{
					Placeable plc = parameter as Placeable;
					if (plc != null && !spawned)
					{
						if (plc.NameTag == "TutHole")
						{
							EdgeAlternateWorld eaw = quest.owner.EOSWorld as EdgeAlternateWorld;

							if (eaw != null && eaw.systemName.ToLower() == "overworld")
							{
								// Each lookup replaces plc, so only the last one, TutMound3,
								// supplies the position for the next three spawns.
								plc = eaw.placeableLayer.getPlaceableByTag("TutEarth");
								plc = eaw.placeableLayer.getPlaceableByTag("TutMound2");
								plc = eaw.placeableLayer.getPlaceableByTag("TutMound3");
								EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("CreatureCarcassLight6"), quest.owner.currentWorld, (float)plc.Middle.x, (float)plc.Middle.y, false);
								EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("CreatureCarcassLight6"), quest.owner.currentWorld, (float)plc.Middle.x, (float)plc.Middle.y, false);
								EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("CreatureCarcassLight6"), quest.owner.currentWorld, (float)plc.Middle.x, (float)plc.Middle.y, false);

								plc = eaw.placeableLayer.getPlaceableByTag("TutMound2");
								EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("CreatureCarcassLight6"), quest.owner.currentWorld, (float)plc.Middle.x, (float)plc.Middle.y, false);
								EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("CreatureCarcassLight6"), quest.owner.currentWorld, (float)plc.Middle.x, (float)plc.Middle.y, false);
								EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("CreatureCarcassLight6"), quest.owner.currentWorld, (float)plc.Middle.x, (float)plc.Middle.y, false);
							}
							// spawned is set even when the world check fails, so activating
							// "TutHole" again never spawns a second wave.
							spawned = true;
							quest.SetGoalInfo(0, "TutThought_03_B", true);
						}
					}
				}
				break;
			case QuestGameEvent.KilledEntity:
				{
					Creature cr = parameter as Creature;
					if (cr != null)
					{
						// The cap at 6 stops the count at that number. For example, the sixth kill
						// shows "Carcass Killed 6/6" with the goal checked and completes the
						// quest, and later carcass kills are ignored.
						if (cr.data.guid == "CreatureCarcassLight6" && sessionKills < 6)
						{
							sessionKills++;
							quest.SetGoalInfo(1, "Carcass Killed " + sessionKills + "/6", sessionKills == 6);
							if (sessionKills == 6)
							{
								Kills = true;
								quest.SetState(QuestState.Complete);
							}
						}
					}
				}
				break;
		};
	}

	/// <summary>
	/// Rejects every schematic, so nothing counts as a valid craft for this step.
	/// </summary>
	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		return false;
	}
}
