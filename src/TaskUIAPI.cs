/*
 * Connects the game's tasks, quest billboard and predefined events to a Coherent UI view. Bind
 * hooks two events raised by the UI, task abort and billboard take, to handlers that act on the
 * local player. The public On* methods and OpenTask receive game data, copy it into plain info
 * objects and push them to the view inside ThreadEvents.Main callbacks. Every predefined-event
 * update shares the one static peInfo object. Handlers that touch the local player return early
 * when there is none.
 */
using UnityEngine;
using Coherent.UI.Binding;

public class TaskUIAPI
{
	/// <summary>
	/// Reused for every in-world predefined-event update rather than allocated per call. A null
	/// name marks the state where no event is shown.
	/// </summary>
	static PredefinedEventInfo peInfo = new PredefinedEventInfo();

	public static void Bind()
	{
		UIManager.RegisterEvent("TaskAbort", new System.Action<string>(OnTaskAbort));
		UIManager.RegisterEvent("BillboardTake", new System.Action<string, int>(OnBillboardTake));
	}

	public static void OpenTask(string taskGUID)
	{
		// A server instance pushes nothing to the view.
		if(gc.net.IsServer)
			return;

		ThreadEvents.Main( ()=>
		{
			UIManager.v.TriggerEvent<string>("TaskCreate", taskGUID );
		},null);
	}

	static void OnBillboardTake(string guid, int seed)
	{
		if(EGame.i.getLocalPlayer() == null)
			return;
		EGame.i.getLocalPlayer().Container.billboard.ClickAccept(guid, seed);
	}

	static void OnTaskAbort(string taskGUID)
	{
		if(EGame.i.getLocalPlayer() == null)
			return;

		// The lookup only separates local quests from the rest. On a client, a quest that is
		// missing or not flagged local is aborted through the network. Local quests abort through
		// the quest itself, and so does every quest when not running as a client.
		Quest q = EGame.i.getLocalPlayer().Stats.quests.GetActiveQuest(taskGUID);
		//Local/debug quests are locally managed.
		if( gc.net.IsClient && (q == null || !q.data.local))
		{
            EGame.i.getLocalPlayer().Network.AbortQuest(taskGUID);
        }else{
            if(q != null)
                q.RequestAbortQuest();
        }
	}

	public static void OnBillboardEvent(BillboardEvent evt, QuestListingInfo info)
	{
		if(UIManager.v == null || info == null)
			return;

		switch(evt)
		{
		case BillboardEvent.Added:
			// The tooltip repeats the listing's title and description, both resolved with the
			// listing's seed so the text matches.
			var selements = new ElementLayout();
			selements.AddTitle( info.quest.GetTitle(info.seed) );
			selements.AddParagraph( info.quest.GetDescription(info.seed) );
			// A listing is identified by guid plus seed. Remove and Accept send the same pair.
			ListingInfo listing = new ListingInfo(){ 
				name = info.quest.GetTitle(info.seed), 
				desc = info.quest.GetDescription(info.seed), 
				timeRemaining = info.timeRemaining, 
				seed = info.seed, 
				guid = info.quest.guid,
				tooltip = selements.GetInfoObject()
			};
			ThreadEvents.Main( ()=>
			{
				UIManager.v.TriggerEvent<ListingInfo>("ListingAdd", listing );
			}, null);
			break;
		case BillboardEvent.Remove:
			ThreadEvents.Main( ()=>
			{
				UIManager.v.TriggerEvent<string, int>("ListingRemove", info.quest.guid, info.seed );
			}, null);
			break;
		case BillboardEvent.Accept:
			ThreadEvents.Main( ()=>
			{
				UIManager.v.TriggerEvent<string, int>("BillboardTake", info.quest.guid, info.seed );
			}, null);
			break;
		}
	}

	public static void OnPredefinedEventUpdate( PredefinedEvent evt )
	{
		ThreadEvents.Main(()=>
		{
			if(evt != null && EGame.i.getLocalPlayer() != null && evt.world == EGame.i.getLocalPlayer().EOSWorld )
			{
				// Distance is measured to the centre of the event's rectangle. For example,
				// position (10,20) with size (4,6) gives centre (12,23).
				Vector2 center = new Vector2( evt.GetPosition().x + evt.GetSize().x / 2, evt.GetPosition().y + evt.GetSize().y / 2);
				float dist = (center - EGame.i.getLocalPlayer().pos).magnitude;

				peInfo.name = evt.data.name;
				peInfo.goal = evt.GetGoal();
				peInfo.conditional = evt.GetConditional();
				peInfo.distance = dist;
				peInfo.complete = evt.IsComplete();
				UIManager.v.TriggerEvent<PredefinedEventInfo>("PredefinedUpdate", peInfo);
			}else{
				// A missing event, or one in another world, sends a fresh empty info to the view.
				// Only peInfo's name is cleared.
				peInfo.name = null;
				UIManager.v.TriggerEvent<PredefinedEventInfo>("PredefinedUpdate", new PredefinedEventInfo());
			}
				
		},null);
	}

	public static void OnQuestEvent(QuestEventType type, Quest quest)
	{
		if(quest == null) return;
		if(quest.data == null) return;

		// The snapshot is built on the calling thread, before the main-thread callback runs.
		TaskInfo task = new TaskInfo(){ guid = quest.data.guid, 
			title = quest.data.GetTitle(quest.seed), 
			state = quest.State.ToString(), 
			abortable = quest.data.abortable
		};

		task.desc = quest.data.GetDescription(quest.seed);
		task.rewards = quest.data.rewards;

		// Exactly eight goal slots are always sent.
		task.goals = new GoalInfo[8];
		var si = quest.seed;
		for(int i=0; i<8; i++)
		{
			// Each goal's text is processed with its own repeatable seed, the quest seed plus
			// i*7331. With seed 100, goal 2 uses 14762. Empty slots send null text.
			if( quest.GetGoalText(i) != null )
				task.goals[i].text = SynonymGenerator.Process(quest.GetGoalText(i), si + i * 7331);
			else
				task.goals[i].text = null;
			task.goals[i].complete = quest.GetGoalComplete(i);
		}

		ThreadEvents.Main( ()=>
		{
			switch(type)
			{
			case QuestEventType.Added:
				
				
				UIManager.v.TriggerEvent<TaskInfo>("TaskAdd", task );
				if(EGame.i.getLocalPlayer() != null)
					gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>("Sounds.UI.Starting"), EGame.i.getLocalPlayer().pos );
				break;
			case QuestEventType.Update:
				UIManager.v.TriggerEvent<TaskInfo>("TaskUpdate", task );
				break;
			case QuestEventType.Complete:
				// The banner says "Task Complete" when the quest has rewards or Legacy behaviour,
				// and "Task Concluded" otherwise.
				if((quest.data.rewards != null && quest.data.rewards.Length > 0) || quest.data.behaviour == "Legacy")
					BannerTextUIAPI.AddInfoBannerText("Task Complete");
				else
					BannerTextUIAPI.AddInfoBannerText("Task Concluded");
				
				UIManager.v.TriggerEvent<TaskInfo>("TaskComplete", task );
				break;
			case QuestEventType.Abort:
				
				// Aborts send the same TaskComplete event that completions use.
				UIManager.v.TriggerEvent<TaskInfo>("TaskComplete", task );
				if(EGame.i.getLocalPlayer() != null)
				{
					if( quest.State == QuestState.Failed )
						gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>("Sounds.UI.Delay"), EGame.i.getLocalPlayer().pos );
					else
						gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>("Sounds.UI.Delay"), EGame.i.getLocalPlayer().pos );
				}
				break;
			}
			
		},null);
	}
}
