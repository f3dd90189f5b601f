/*
 * Tracks a quest whose goals are to place given counts of specific placeables, optionally within a
 * countdown. GoalSetup builds parallel per-goal arrays from the quest data on add and on load, and
 * restores progress saved in the quest's customData. OnGameEvent counts each placement against
 * matching goal GUIDs. OnUpdate, on the server only, ticks the countdown and fails the quest when
 * it runs out. Both paths then call UpdateGoals to rewrite the goal text rows and CheckComplete to
 * mark the quest complete once every count is met.
 */
using System;
using LitJson;

[Factory("Quests", "PlaceListQuest")]
public class PlaceListQuest : QuestScript
{
    /// <summary>
    /// Parallel arrays indexed by goal position in quest.data.goals. All four are sized together in
    /// GoalSetup and must be built there before any event or update reads them.
    /// </summary>
    private int[] required;
    private int[] completed;
    private string[] placeableNames;
    private string[] placeableGUIDs;
    /// <summary>
    /// Remaining countdown. -1 marks a quest with no time limit, which hides the timer row and
    /// keeps the OnUpdate countdown idle.
    /// </summary>
    private float timeLeft = -1;

    /// <summary>
    /// Paces the countdown: OnUpdate lowers timeLeft by one each time this expires, then resets it.
    /// </summary>
    private Timer updateTimer = new Timer(1.0);
    private Random random = new Random();
    


    #region Properties

    /// <summary>
    /// Formats timeLeft as a clock string by adding it to midnight, so 125 gives 00:02:05.
    /// UpdateGoals only shows it while timeLeft is above -1.
    /// </summary>
    public string Time
    {
        get
        {
            TimeSpan span = TimeSpan.FromSeconds(timeLeft);

            DateTime t = DateTime.Today.Add(span);
            return t.ToString("HH:mm:ss");
        }
    }

    /// <summary>
    /// Failure flag kept in the script's customData under "Failed", read with false as the starting
    /// value so OnLoaded can restore a failed state.
    /// </summary>
    public bool Failed
    {
        get
        {
            bool value = false;
            customData.get<bool>("Failed", out value);
            return value;
        }
        set
        {
            customData.set("Failed", value);
        }
    }

    #endregion

    public override void OnAdded(Quest quest)
    {
        GoalSetup(quest);
    }

    /// <summary>
    /// On load every peer rebuilds the goal arrays; only the server then moves the quest to Failed
    /// when the stored flag says so.
    /// </summary>
    public override void OnLoaded(Quest quest)
    {
        GoalSetup(quest);

        if( gc.net.IsClient )
            return;

        if (Failed)
        {
            quest.SetState(QuestState.Failed);
        }
        else
        {
            GoalSetup(quest);
        }
    }

    /// <summary>
    /// Only placement events count, and only while the quest is Active. The parameter must be the
    /// Placeable that was placed.
    /// </summary>
    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
    {
        if (quest.State != QuestState.Active)
            return;

        switch (evt)
        {
            case QuestGameEvent.PlacedPlaceable:
                {
                    Placeable placeable = (Placeable)parameter;

                    if (placeable == null || placeable.data == null)
                    {
                        UnityEngine.Debug.Log("PlaceableListQuest - Placeable Data was NULL");
                        return;
                    }

                    //Check completed Goals
                    for (int i = 0; i < placeableGUIDs.Length; i++)
                    {
                        // A placement is compared with every goal, so each goal sharing that GUID
                        // gains one. Counts are clamped at the goal's requirement.
                        if (placeable.data.guid == placeableGUIDs[i])
                        {
                            completed[i] += 1;     //mark placed

                            if (completed[i] > required[i])
                                completed[i] = required[i]; //don't allow higher than necessary

                            // Progress is saved per goal index under this key and read back by
                            // GoalSetup, so goal order must stay the same between saves.
                            quest.customData.set("placed_required_" + i, completed[i]);
                        }
                    }

                    UpdateGoals(quest);
                    CheckComplete(quest);

                    break;
                }
        }
    }

    public override void OnUpdate(Quest quest)
    {
        // The countdown runs on the server only and stops once the quest has completed or failed.
        if (gc.net.IsClient) return;
        if (quest.State == QuestState.Complete || quest.State == QuestState.Failed) return;

        // Untimed quests (timeLeft -1) never enter here. A quest starting at 3 reaches 0 on the
        // third expiry, and then fails and is flagged for removal.
        if (updateTimer.expired() && timeLeft > 0)
        {
            updateTimer.reset();
            timeLeft--;

            //Update quest here.
            UpdateGoals(quest);
            CheckComplete(quest);

            if (timeLeft <= 0)
            {
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
            }
        }
    }

    private void GoalSetup(Quest quest)
    {
        // Without goal data the quest cannot be built, so it fails and is flagged for removal
        // before any array is allocated.
        if (quest.data.goals == null)
        {
            UnityEngine.Debug.Log("Additional Quest Goals data not available for processing at this time.");
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }


        //Setup Goals
        required = new int[quest.data.goals.Length];
        completed = new int[quest.data.goals.Length];
        placeableNames = new string[quest.data.goals.Length];
        placeableGUIDs = new string[quest.data.goals.Length];

        //Set Timer if applicable
        int newTime = 0;
        
        // A "time" entry in the quest data starts the countdown at that value; otherwise the quest
        // is untimed (-1).
        if (quest.data.customData.getInt("time", out newTime, -1))
        {
            timeLeft = newTime;
        }
        else
        {
            timeLeft = -1;
            updateTimer.set(10000);
        }
            

        //Setup Goals Information, and check completion.
        for (int i = 0; i < completed.Length; i++)
        {
            // A one-charge Item is built from the goal GUID only to look up the tangible's display
            // name for the goal text.
            Item oItem = new Item();
            oItem.TangibleGUID = quest.data.goals[i].guid;
            oItem.Charges = 1;

            if (oItem == null)
            {
                UnityEngine.Debug.Log("PlaceListQuest - Failed to find Placeable Template");
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
                return;
            }


            //Set this goal's required count.
            required[i] = quest.data.goals[i].count;
            placeableGUIDs[i] = quest.data.goals[i].guid;

            placeableNames[i] = oItem.getTangibleData().name;

            //Make sure exsiting data is right
            int newC = 0;
            // Restores this goal's saved count, starting from 0 when nothing is stored. It is
            // clamped so a stored count never exceeds the current requirement.
            quest.customData.get<int>("placed_required_" + i, out newC);
            completed[i] = newC;



            if (completed[i] > required[i])
                completed[i] = required[i]; //don't allow higher than necessary
        }


        // Clients stop here; goal text and completion are set by the server.
        if (gc.net.IsClient)
            return;

        //Update quest here.
        UpdateGoals(quest);
        CheckComplete(quest);
    }

    /// <summary>
    /// Rewrites the goal rows in order: slot 0 holds the countdown when the quest is timed, then
    /// one row per goal. A timed quest with two goals fills slots 0, 1 and 2.
    /// </summary>
    private void UpdateGoals(Quest quest)
    {
        // ====== Setup the Info Text =========
        int index = 0;

        //add timer if applicable
        if (timeLeft > -1)
        {
            quest.SetGoalInfo(index, string.Format("Complete in {0}", Time), true);
            index += 1;
        }

        for (int i = 0; i < completed.Length; i++)
        {
            // Row text reads like "2 / 3 <name> has been placed.", and the row is marked done once
            // the count meets the requirement.
            quest.SetGoalInfo(index, string.Format("{0} / {1} {2} has been placed.", completed[i], required[i], placeableNames[i]), completed[i] >= required[i]);
            index += 1;
        }
    }

    /// <summary>
    /// Completes the quest only when every goal count has reached its requirement; with zero goals
    /// it completes at once. It never sets Failed.
    /// </summary>
    private void CheckComplete(Quest quest)
    {
        bool failed = false;

        for (int i = 0; i < completed.Length; i++)
        {
            if (completed[i] < required[i])
                failed = true;
        }

        if (!failed)
        {
            quest.SetState(QuestState.Complete);
        }
    }
}
