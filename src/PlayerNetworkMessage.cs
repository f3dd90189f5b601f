/*
 * message types
 */
public enum PlayerNetworkMessage : byte
{
	// invalid
	Invalid,

	// placeable
	ActivatePlaceable,
	/// <summary>
	/// Invalid holds zero, so an unset or default message byte never matches a real type.
	/// </summary>
	TriggerPlaceable,

	// item packets
	WorldItem,
	ArmorChanged,
	ToolChanged,
	ReloadTool,

	// mouse
	ButtonLeftUp,
	ButtonLeftDown,
	ButtonRightUp,
	ButtonRightDown,

	// entity
	ActivateEntity,

	// player effect
	PlayerEffectToggle,

	// player death
	Killed,

	//respawn
	PickRespawn,
	Respawn,

	// player resurrect
	ResurrectProgress,
	ResurrectSet,
	Resurrect,

	// Effects
	ApplyEffect,

	// Holopet
	HolopetEquip,

	// generic tool message
	ToolMessage,

	// activate item
	ActivateItem,
	RemoveEffect,

	// consume stack
	ConsumeStack,

	// attributes
	SetAttribute,

	// heat beam
	StartGrapple,
	StopGrapple,

	// damage entity
	DamageOther,

	//Abort Quest
	AbortQuest,

	ActivateKit,
	KitChanged,

	// Point Defense
	SetPointDefenseLaser,
	StartPointDefenseLaser,

	// Science XP
	AddResearchXP,

	// Quest UI calls
	QuestUIEvent,

  /// <summary>
  /// Last id; append after it so earlier numbers stay the same.
  /// </summary>
  FireSpecialWeapon,
}
