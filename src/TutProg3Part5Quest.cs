/// <summary>
/// Runs the closing tutorial step. Off the client it powers "TutGetOut" and sets two goals. Holding
/// an ARMOR_HELM_LIGHT0 item checks goal 0. Activating "EscapePod" unlocks a codex lore entry and
/// stores Escaped in customData. It then completes the quest and warps the owner to the middle of
/// the master pod in the overworld. On reload an escaped player's quest completes at once;
/// otherwise the owner moves to "TutThought_07".
/// </summary>
[FactoryAttribute("Quests", "TutProg3Part5Quest")]
public class TutProg3Part5Quest : QuestScript
{
	public bool Ammo
	{
		get
		{
			bool value = false;
			this.customData.get<bool>("Ammo", out value);
			return value;
		}
		set
		{
			this.customData.set("Ammo", value);
		}
	}

	/// <summary>
	/// Kept in customData under "Escaped". It decides on reload whether to complete the quest or
	/// move the owner.
	/// </summary>
	public bool Escaped
	{
		get
		{
			bool value = false;
			this.customData.get<bool>("Escaped", out value);
			return value;
		}
		set
		{
			this.customData.set("Escaped", value);
		}
	}

	public override void OnAdded(Quest quest)
	{
		if (gc.net.IsClient)
			return;
		quest.PowerPlaceable("TutGetOut");
		quest.SetGoalInfo(0, "AMMO PLEASE", false);
		quest.SetGoalInfo(1, "ESCAPE POD CHECK!", Escaped);
	}

	public override void OnLoaded(Quest quest)
	{
		if (gc.net.IsClient)
			return;
		// Goal 0 is not persisted, so it shows unchecked after every reload.
		quest.SetGoalInfo(0, "AMMO PLEASE", false);
		quest.SetGoalInfo(1, "ESCAPE POD CHECK!", Escaped);
		if (Escaped)
		{
			quest.SetState(QuestState.Complete);
		}
		else
			quest.MoveOwnerTo("overworld", "TutThought_07");
	}

	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		switch ((QuestGameEvent)evt)
		{
			case QuestGameEvent.ActivatedPlaceable:
				if (quest.CheckPlaceable(parameter, "TutTable"))
				{
				}
				else if (quest.CheckPlaceable(parameter, "EscapePod"))
				{
					// The lore unlock, flag and completion come before the warp, so the quest is
					// already complete when the owner is moved.
					quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("DATA_CODEX_LORE_DAY2_START"), 0);
					Escaped = true;
					quest.SetGoalInfo(1, "ESCAPE POD CHECK!", Escaped);
					quest.SetState(QuestState.Complete);
					var warpPlace = EGame.i.GetMasterPod().placeable.Middle;
					EGame.i.WarpEntity(warpPlace,
						quest.owner, EGame.i.getOverworld(), false, true);
				}
				break;
			// Goal 0 is only ever set to checked here; switching to another item later leaves it
			// checked.
			case QuestGameEvent.HeldItem:
				Item hand = parameter as Item;

				if (!hand.isEmpty())
					if (hand.getTangibleData().guid == "ARMOR_HELM_LIGHT0")
					{
						quest.SetGoalInfo(0, "AMMO PLEASE", true);
					}
				break;
		};
	}

	/// <summary>
	/// Rejects every schematic during this step.
	/// </summary>
	public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
	{
		return false;
	}
}
