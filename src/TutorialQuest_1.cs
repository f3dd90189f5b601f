/*
 * Runs the first tutorial quest for worlds with an id above 3: the player moves left and right,
 * then goes past x 62 to complete it and earn 1 tutorial XP. The movement flags live in quest
 * custom data under the same keys that TutProg1Part1Quest uses, and SetGoals re-sends all four
 * goals and powers the door once both are set. After a reload, a short timer powers the door off
 * and on again on the server. Activating the skip placeable grants XP, lore, items and a crafted
 * item, warps the player, and a few updates later starts the follow-up quest and fails this one.
 */
using UnityEngine;

[Factory("Quests", "TutorialQuest_1")]
public class TutorialQuest_1 : QuestScript
{
    bool popUp = false;
    int skipTutorialStep = 0;
    /// <summary>
    /// Kept very long when idle; OnLoaded sets it short so the door refresh in OnUpdate runs soon
    /// after a load.
    /// </summary>
    Timer reloadTimer = new Timer(100000);

    public TutorialQuest_1()
        : base()
    {

    }

    public bool MovedLeft
    {
        get
        {
            bool val = false;
            this.customData.get<bool>("esuu.fs.q.t.tq1.movedLeft", out val);
            return val;
        }
        set
        {
            this.customData.set("esuu.fs.q.t.tq1.movedLeft", value);
        }
    }

    public bool MovedRight
    {
        get
        {
            bool val = false;
            this.customData.get<bool>("esuu.fs.q.t.tq1.movedRight", out val);
            return val;
        }
        set
        {
            this.customData.set("esuu.fs.q.t.tq1.movedRight", value);
        }
    }

    public override void OnAdded(Quest quest)
    {
        if (gc.net.IsClient == true)
        {
            return;
        }

        this.SetGoals(quest);
    }

    public override void OnLoaded(Quest quest)
    {
        // Runs before the client check, so clients restart this timer too, although only the
        // server acts on it.
        this.reloadTimer.set(5);

        if (gc.net.IsClient == true)
        {
            return;
        }

        quest.MoveOwnerTo("esuu.fs.plcs.md1", "esuu.fs.uw.lw.tut.1");
    }

    public override bool OnCheckMarked(Quest quest, IEventMarker marker)
    {
        // Both placeables are marked only after both directions have been recorded.
        if (this.MovedLeft == true && this.MovedRight == true)
        {
            if (quest.CheckPlaceable(marker, "esuu.fs.plc.t.td.dorq1"))
            {
                return true;
            }
            if (quest.CheckPlaceable(marker, "esuu.fs.uw.lw.tut.tq1.gce0"))
            {
                return true;
            }
        }

        return false;
    }

    public override void OnUpdate(Quest quest)
    {
        // Does nothing while the owner has no world or sits in a world with id 3 or lower.
        if (quest.owner.currentWorld == null ||
                quest.owner.currentWorld.worldID <= 3)
        {
            return;
        }

        quest.PowerPlaceable("esuu.fs.plcs.md1");
        quest.PowerPlaceable("esuu.fs.plcs.md2");



        // popUp is not saved, so the task window opens and goals are sent once per script instance
        // after a valid world is reached.
        if (this.popUp == false)
        {
            TaskUIAPI.OpenTask("esuu.fs.q.t.tq1.taskName");
            SetGoals(quest);
            popUp = true;
        }

        if (gc.net.IsClient == true)
        {
            return;
        }

        // The timer is pushed back to its long value at once, so the refresh runs only once per
        // load. Turning the door off and then on again happens only when both moves are already
        // recorded.
        if (this.reloadTimer.expired() == true)
        {
            this.reloadTimer.set(100000);
            if (this.MovedLeft == true && this.MovedRight == true)
            {
                quest.UnPowerPlaceable("esuu.fs.plc.t.td.dorq1");
                quest.PowerPlaceable("esuu.fs.plc.t.td.dorq1");
            }
        }

        // Counts from 1 up to 5 over four updates, then hands off to the follow-up quest, fails
        // this one and marks it for removal, and returns the counter to 0.
        if (this.skipTutorialStep > 0)
        {
            if (this.skipTutorialStep < 5)
            {
                this.skipTutorialStep++;
            }

            if (this.skipTutorialStep >= 5)
            {
                quest.owner.Stats.quests.AddQuest("tutorialquest2_1", 0);
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
                this.skipTutorialStep = 0;
            }

            return;
        }

        // Each direction is recorded once; the goals are sent only when a flag first turns true.
        if (this.MovedLeft == false && quest.owner.vel.x < 0.0f)
        {
            this.MovedLeft = true;

            this.SetGoals(quest);
        }
        if (this.MovedRight == false && quest.owner.vel.x > 0.0f)
        {
            this.MovedRight = true;

            this.SetGoals(quest);
        }

        // The state check makes the completion XP be granted only once.
        if (quest.State != QuestState.Complete &&
                this.MovedRight == true &&
                this.MovedLeft == true &&
                quest.owner.pos.x > 62)
        {
            quest.SetState(QuestState.Complete);
            quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial, 1);
        }
    }

    public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
    {
        // Every craft attempt shows a warning banner and is refused.
        BannerTextUIAPI.AddWarningBannerText("You do not have the required level to craft that item.");

        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
    {
        switch (evt)
        {
            case QuestGameEvent.ActivatedPlaceable:
                {
                    if (quest.CheckPlaceable(parameter, "esuu.fs.uw.lw.tut.tq1.gce0"))
                    {
                        if (this.skipTutorialStep == 0)
                        {
                            this.SkipTutorial(quest);

                            this.skipTutorialStep = 1;
                        }
                    }
                    break;
                }
        }
    }

    private void SkipTutorial(Quest quest)
    {
        // Grants tutorial XP up front, before the lore, items and warp.
        quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial, 11);

        string[] ids = {"esuu.fs.pg.m.tm",
                        "esuu.fs.plcs.dcm.p"};

        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.00"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.01"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 1);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 2);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 3);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 4);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 5);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P2L1"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P2L1"), 1);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P2L1"), 2);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P2L1"), 3);

        for (int i = 0; i < ids.Length; i++)
        {
            quest.owner.Container.AddReward(new Item()
            {
                TangibleGUID = ids[i],
                Charges = 1
            });
        }

        SchematicData sData = EGame.i.getDatabase().getTangible<SchematicData>("esuu.fs.plcs.dcm");

        // The item to craft comes from the schematic's result id. If that item is not found,
        // nothing is crafted and an error with the id is logged.
        TangibleData tData = EGame.i.getDatabase().getTangible<TangibleData>(sData.result);
        if (tData != null)
        {
            Item i = tData.craftItem(1, sData, quest.owner.Container.inventory);

            quest.owner.Container.AddReward(i);
        }
        else
        {
            Debug.LogError("REEEWARP" + sData.result);
        }

        // Warps the player to the middle of the master pod's placeable in the overworld.
        EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, quest.owner, EGame.i.getOverworld(), false, true);
    }

    private void SetGoals(Quest quest)
    {
        // Does nothing on clients, so callers on every machine can call it without checking.
        if (gc.net.IsClient == true)
        {
            return;
        }

        quest.SetGoalInfo(0, "Move Left", this.MovedLeft);
        quest.SetGoalInfo(1, "Move Right", this.MovedRight);
        quest.SetGoalInfo(2, "Activate the Engineering Awakening Device", false);
        quest.SetGoalInfo(3, "Craft a Dynapad MK1", false);

        // Powers the door whenever goals are refreshed after both moves are done.
        if (this.MovedLeft == true && this.MovedRight == true)
        {
            quest.PowerPlaceable("esuu.fs.plc.t.td.dorq1");
        }
    }
}
