//============================================
// UniverseralPlaceableMessage
//============================================
public enum UniverseralPlaceableMessage
{
	/// <summary>
	/// Implicit values: AddPlaceable 0, RemovePlaceable 1, MessagePlaceable 2.
	/// </summary>
	AddPlaceable,
	RemovePlaceable,
	MessagePlaceable
}
