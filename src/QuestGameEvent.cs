// -------------------------------------------
// game events
public enum QuestGameEvent
{
	/// <summary>
	/// ChangedWorld is pinned to 0 and the rest count up from it, so WorldReady is 17.
	/// </summary>
	ChangedWorld = 0,
	ReceivedResearchXP,
	ReceivedTechUpgrade,
	ToolbarSet,
	EquipItem,
	ActivatedPlaceable,
	ActivatedEntity,
	KilledEntity,
	Died,
	ReceivedItem,
	ReceivedEffect,
	HeldItem,
	EnteredPlaceable,
	ExitedPlaceable,
	ActivatedItem,
	CraftHopperAdded,
	CraftHopperRemoved,
	WorldReady,

	// ui events
	UIOpenCharacter,
	UIOpenBuilboard,
	UIOpenCrafting,
	UIZoomChanged,
	UIOpenKnowledges,
	/// <summary>
	/// PlacedPlaceable follows the UI events at 23, and ScienceXP comes last at 24.
	/// </summary>
	PlacedPlaceable,

	ScienceXP,
}
