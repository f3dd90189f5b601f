/// <summary>
/// Five kinds numbered 0 to 4, DungeonID first and Activate last.
/// </summary>
public enum SkiffPadMessage {
	DungeonID,
	DungeonUUID,
	LifeTime,
	Apply,
	Activate
}
