//============================================
// world chunk message
//============================================
public enum WorldChunkMessage : byte
{
	/// <summary>
	/// Byte-backed and implicit, from UpdateGas at 0 to FillTile at 15; inserting a member shifts
	/// every later value.
	/// </summary>
	UpdateGas,
	SetFormation,
	SetState,
    RemovePlaceable,
    AddPlaceable,
    MessagePlaceable,
	EditPlaceableField,
	RemovePlaceableField,
	PlaceableConversationInvoke,
	DamagePlaceable,
	RepairPlaceable,
	DamageTile,
	RepairTile,
	DisableTile,
	DigTile,
	FillTile
}
