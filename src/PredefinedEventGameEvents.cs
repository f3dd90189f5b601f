/// <summary>
/// Game event kinds with explicit values 0 to 6, so reordering members keeps their numbers.
/// </summary>
public enum PredefinedEventGameEvents
{
	KilledEntity = 0,
	ActivatedPlaceable = 1,
	HackedPlaceable = 2,
	DamageDestroyedPlaceable = 3,
	ConversationMessage = 4,
	PlayerReceivedItem = 5,
	PlaceableFed = 6
}
