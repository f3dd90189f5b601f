/// <summary>
/// Byte codes for game state, world creation, and entity and player add, remove, move and update
/// events.
/// </summary>
public enum EOSEventType : byte
{
	GameState,
	WorldCreate,
	EntityAdd,
	EntityRemove,
	EntityMove,
	EntityUpdate,
	PlayerAdd,
	PlayerRemove,
	PlayerMove,
	PlayerUpdate
}
