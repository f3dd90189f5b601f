/*
 * Runs the first movement tutorial quest: the player must move left and right, and a special
 * placeable can skip the tutorial entirely. The two movement flags live in the quest's custom
 * data, so they survive a reload, and OnLoaded restores the goal ticks from them. Each update
 * powers two placeables and opens the task popup once on every machine; goal and state changes
 * happen only when not a client. A skip grants lore, items and schematics and warps the player,
 * then counts a few updates before starting the follow-up quest and failing this one.
 */
using UnityEngine;

[Factory("Quests", "TutProg1Part1Quest")]
public class TutProg1Part1Quest : QuestScript
{
    /// <summary>
    /// 0 means not skipped; activation sets 1, and OnUpdate counts it up to 5 before handing off to
    /// the next quest.
    /// </summary>
    int skipTutorialStep = 0;

    bool popUp = false;

    /// <summary>
    /// Not reset anywhere in this class, so once it has expired the goal refresh in OnUpdate
    /// repeats on every update until the player moves.
    /// </summary>
    Timer loginUpdateTimer = new Timer(5);

    public TutProg1Part1Quest()
        : base()
    {

    }

    public bool MovedLeft
    {
        get
        {
            bool val = false;
            // Reads the same custom data key that TutorialQuest_1 uses for this flag.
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

        quest.SetGoalInfo(0, "Move Left", false);
        quest.SetGoalInfo(1, "Move Right", false);
        quest.SetGoalInfo(2, " ", false);
    }

    public override void OnLoaded(Quest quest)
    {
        if (gc.net.IsClient == true)
        {
            return;
        }

        quest.SetGoalInfo(0, "Move Left", this.MovedLeft);
        quest.SetGoalInfo(1, "Move Right", this.MovedRight);

        // A quest saved with both moves done completes right away on load; otherwise goal 2 is set
        // again.
        if (this.MovedRight == true && this.MovedLeft == true)
        {
            quest.SetState(QuestState.Complete);
        }
        else
        {
            quest.SetGoalInfo(2, " ", false);
        }

        quest.MoveOwnerTo("esuu.fs.plcs.md1", "esuu.fs.uw.lw.tut.1");
    }

    public override void OnUpdate(Quest quest)
    {
        // Runs before the client check, so both clients and the server power these placeables.
        quest.PowerPlaceable("esuu.fs.plcs.md1");
        quest.PowerPlaceable("esuu.fs.plcs.md2");

        if (quest.owner.currentWorld != null)
        {
            // popUp is not saved, so the task window opens once per script instance as soon as the
            // owner is in a world.
            if (this.popUp == false)
            {
                TaskUIAPI.OpenTask("esuu.fs.q.t.tq1p1.taskName");
                popUp = true;
            }
        }

        if (gc.net.IsClient == true)
        {
            return;
        }

        // While a skip is in progress, normal goal tracking is skipped. Example: activation sets
        // 1, then updates move it to 2, 3, 4 and 5, and on the fourth update the follow-up quest
        // is added and this quest is failed and marked for removal.
        if (this.skipTutorialStep > 0)
        {
            if (this.skipTutorialStep < 5)
            {
                this.skipTutorialStep++;
            }

            if (this.skipTutorialStep >= 5)
            {
                quest.owner.Stats.quests.AddQuest("tutorialquest2_3", 0);
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
                // Setting 100 keeps the value above zero, so every later update still returns at
                // the end of this block.
                this.skipTutorialStep = 100;
            }
            return;
        }

        if (this.MovedLeft == false && this.MovedRight == false && this.loginUpdateTimer.expired() == true)
        {
            // these goals are split up for networking tomfoolery
            quest.SetGoalInfo(0, "Move Left", false);
            quest.SetGoalInfo(1, "Move Right", false);
            quest.SetGoalInfo(2, " ", false);
        }

        // Only one direction is recorded per update: the sign of horizontal velocity picks left or
        // right, and zero velocity records nothing.
        if (quest.owner.vel.x < 0.0f)
        {
            this.MovedLeft = true;
            quest.SetGoalInfo(0, "Move Left", true);
        }
        else if (quest.owner.vel.x > 0.0f)
        {
            this.MovedRight = true;

            quest.SetGoalInfo(1, "Move Right", true);
        }

        // Re-checked every update; once both flags are set, the goals are rewritten and the state
        // is set to Complete each time.
        if (this.MovedRight && this.MovedLeft)
        {
            // these goals are split up for networking tomfoolery
            quest.SetGoalInfo(0, "Head Right to Escape!", false);
            quest.SetGoalInfo(1, " ", false);
            quest.SetGoalInfo(2, string.Empty, false);

            quest.SetState(QuestState.Complete);
        }
    }

    public override bool OnValidateCraft(Quest quest, SchematicData data, int count)
    {
        // Returns false for every craft request made while this quest is active.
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
                        // The step check makes later activations do nothing once a skip has
                        // started.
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
        string[] ids = {"esuu.fs.pg.m.tm",
                        "esuu.fs.plcs.dcm.p"};

        // Each call unlocks one indexed entry of a lore record; several records are unlocked at
        // more than one index.
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.00"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.01"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 1);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 2);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 3);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P1L2"), 4);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P2L1"), 0);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P2L1"), 1);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P2L1"), 2);
        quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("esuu.fs.q.t.tq1.P2L1"), 3);

        // Grants one item with a single charge for each id.
        for (int i = 0; i < ids.Length; i++)
        {
            quest.owner.Container.AddReward(new Item()
            {
                TangibleGUID = ids[i],
                Charges = 1
            });
        }

        TangibleData tData = EGame.i.getDatabase().getTangible<TangibleData>("esuu.fs.plc.dmk1");
        SchematicData sData = EGame.i.getDatabase().getTangible<SchematicData>("esuu.fs.plcs.dcm");
        // Crafts one item from this schematic against the owner's inventory and gives it as a
        // reward.
        Item item = tData.craftItem(1, sData, quest.owner.Container.inventory);
        quest.owner.Container.AddReward(item);

        string[] schematicGuids = {"esuu.fs.plc.psn",
                                   "esuu.fs.plcs.sm",
                                   "esuu.fs.plcs.ddsp",
                                   "esuu.fs.plcs.pfp",
                                   "esuu.fs.plcs.drpl",
                                   "esuu.fs.plcs.pgrl",
                                   "esuu.fs.plcs.pcm",
                                   "esuu.fs.plcs.mp",
                                   "esuu.fs.plcs.pwp",
                                   "esuu.fs.plcs.ph"};

        for (int j = 0; j < schematicGuids.Length; j++)
        {
            quest.owner.Container.schematicList.Learn(schematicGuids[j]);
        }

        // Last step: moves the player to the middle of the master pod's placeable in the
        // overworld.
        EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, quest.owner, EGame.i.getOverworld(), false, true);
    }
}
