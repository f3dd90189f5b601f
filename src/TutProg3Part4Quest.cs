/// <summary>
/// Runs the helmet-crafting tutorial step with three goals: research XP taken in, being inside the
/// "Table2" placeable, and receiving an ARMOR_HELM_LIGHT0 item. It powers the placeable tagged
/// "TutTable2" on setup. Consumed and Crafted persist in customData, while insideTable is held in
/// memory from enter and exit events. Off the client, setup powers the placeable and reload
/// rebuilds the goals. On reload the owner moves to "TutThought_05" in the overworld. Receiving the
/// helmet completes the quest.
/// </summary>
[FactoryAttribute("Quests", "TutProg3Part4Quest")]
public class TutProg3Part4Quest : QuestScript
{
	/// <summary>
	/// Kept in customData under "Consumed" so goal 0 survives a reload.
	/// </summary>
	public bool Consumed
	{
		get
		{
			bool value = false;
			this.customData.get<bool>("Consumed", out value);
			return value;
		}
		set
		{
			this.customData.set("Consumed", value);
		}
	}

	/// <summary>
	/// Kept in customData under "Crafted". It drives goals 1 and 2, the marker and completion on
	/// reload.
	/// </summary>
	public bool Crafted
	{
		get
		{
			bool value = false;
			this.customData.get<bool>("Crafted", out value);
			return value;
		}
		set
		{
			this.customData.set("Crafted", value);
		}
	}

	public override void OnAdded(Quest quest)
	{
		if (gc.net.IsClient)
			return;
		quest.PowerPlaceable("TutTable2");
		quest.SetGoalInfo(0, "Consumed Research: 1x", false);
		quest.SetGoalInfo(1, "Enter the table area", false);
		quest.SetGoalInfo(2, "Craft Any Light Helmet", false);
	}

	private bool insideTable = false;

	/// <summary>
	/// Marks "Table2" only before the helmet is crafted, and only while the player is outside it.
	/// </summary>
	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		if (Crafted)
			return false;
		if (insideTable)
			return false;
		if(quest.CheckPlaceable(marker, "Table2"))
			return true;
		return false;
	}

	public override void OnLoaded(Quest quest)
	{
		if (gc.net.IsClient)
			return;
		quest.SetGoalInfo(0, "Consumed Research: 1x", Consumed);
		// Goal 1 is restored from Crafted because insideTable is not persisted.
		quest.SetGoalInfo(1, "Enter the table area", Crafted);
		quest.SetGoalInfo(2, "Craft Any Light Helmet", Crafted);
		if (Crafted)
		{
			quest.SetState(QuestState.Complete);
		}
		quest.MoveOwnerTo("overworld", "TutThought_05");
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		switch ((QuestGameEvent)evt)
		{
			case QuestGameEvent.EnteredPlaceable:
				if (quest.CheckPlaceable(parameter, "Table2"))
				{
					insideTable = true;
					quest.SetGoalInfo(1, "Enter the table area", true);
				}
				break;
			case QuestGameEvent.ExitedPlaceable:
				// Once crafted, leaving the table keeps goal 1 checked.
				if (!Crafted)
				{
					if (quest.CheckPlaceable(parameter, "Table2"))
					{
						insideTable = false;
						quest.SetGoalInfo(1, "Enter the table area", false);
					}
				}
				break;
			case QuestGameEvent.ReceivedResearchXP:
				Consumed = true;
				quest.SetGoalInfo(0, "Consumed Research: 1x", true);
				break;
			// Completion comes from receiving the ARMOR_HELM_LIGHT0 item rather than from the
			// craft event.
			case QuestGameEvent.ReceivedItem:
				Item item = parameter as Item;
				if(!item.isEmpty())
					if (item.getTangibleData().guid == "ARMOR_HELM_LIGHT0")
					{
						Crafted = true;
						quest.SetGoalInfo(2, "Craft Any Light Helmet", true);
						quest.SetState(QuestState.Complete);
					}
				break;
		};
	}

	/// <summary>
	/// Returns true only for the schematic guid written here; count is not read.
	/// </summary>
	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		if (data.guid != "CRAFT_ARMOR_HELM_LIGTH0")
			return false;
		return true;
	}
}
