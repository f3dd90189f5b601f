/// <summary>
/// Callback receiving a quest event type and the quest it concerns.
/// </summary>
public delegate void OnQuestEvent(QuestEventType type, Quest quest);
