/*
 * Test quest with two goals: kill two Jellies, and fail when a VineBeetle is killed. Progress
 * lives in customData through the Killed and Failed properties, which lets OnLoaded rebuild goal
 * text and state. Clients return early from both setup methods. OnCheckMarked and OnGameEvent act
 * only while the quest is Active.
 */
using UnityEngine;

[FactoryAttribute("Quests", "TestQuest")]
public class TestQuest : QuestScript 
{
    public int Killed
    {
        // Stored in the quest's customData rather than in a field.
        get{ int ret = 0; customData.get<int>("Killed", out ret); return ret; }
        set{ customData.set("Killed", value); }
    }
    public bool Failed
    {
        get{ bool ret = false; customData.get<bool>("Failed", out ret); return ret; }
        set{ customData.set("Failed", value); }
    }

    public override void OnAdded(Quest quest)
    {
        if(gc.net.IsClient) return;

        quest.SetGoalInfo(0, "Kill 2 Jellies", false);
        quest.SetGoalInfo(1, "Don't get hit by beetles", false);
    }

    public override void OnLoaded(Quest quest)
    {
        if(gc.net.IsClient) return;

        // Rebuilt from the saved count. For example, Killed 1 gives "Kill 1/2 Jellies", not yet
        // complete.
        quest.SetGoalInfo(0, "Kill " + Killed + "/2 Jellies", Killed == 2 );
        quest.SetGoalInfo(1, "Don't get hit by beetles", false);

        if( Killed == 2 )
            quest.SetState( QuestState.Complete );

        // Checked after Complete, so when both are set, Failed is the last state applied.
        if( Failed )
            quest.SetState( QuestState.Failed );
    }

    public override bool OnCheckMarked(Quest quest, IEventMarker marker )
    {
        if(quest.State != QuestState.Active)
            return false;

        EoSEntity entity = marker as EoSEntity;
        // Only creatures whose script is a Jelly get marked.
        if(entity != null && entity.entityTypeID == (int)EntityType.Creature )
        {
            Creature c = entity as Creature;
            if(c.script is Jelly)
                return true;
        }

        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter )
    {
        if(quest.State != QuestState.Active)
            return;

        switch(evt)
        {
            case QuestGameEvent.KilledEntity:

                var obj = (Entity)parameter;
                if(obj.entityTypeID == (int)EntityType.Creature )
                {
                    Creature c = obj as Creature;
                    Jelly j = c.script as Jelly;
                    // The cap at 2 keeps extra kills from moving the count.
                    if(j != null && Killed < 2)
                    {
                        Killed ++;
                        quest.SetGoalInfo(0, "Kill " + Killed + "/2 Jellies",  Killed == 2 );
                        if( Killed == 2 )
                            quest.SetState( QuestState.Complete );
                    }
                    // Sets Failed too, so the failure is restored on load.
                    if(c.script is VineBeetle)
                    {
                        Failed = true;
                        quest.SetState( QuestState.Failed );
                    }
                }

                break;
        }
    }
}
