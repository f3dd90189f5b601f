/*
 * message types
 */
public enum PlayerLinkMessage : byte
{
	/// <summary>
	/// Values are implicit and byte-backed, starting at Loading = 0; inserting a member renumbers
	/// every member after it.
	/// </summary>
	Loading,
	WarpPlayer,

	SendPlayerSteamID,
	SendLocalPlayer,
	SendAvatars,
	SelectAvatar,

	CreateAvatar,
	DeleteAvatar,

	PrivateMessage,
	BannerMessage,

	DialogWindow,

	OpenChest,
	CloseChest,

	BindPod,
	RequestItem,

	AddSchematic,

	Teleporters,
	DoTeleport,

	ResearchXP,

	ClientReady,

	AddAmmo,

	CodexUnlock,

	OpenVehicleChest,
	CloseVehicleChest,

	PickOneItem,

	ScreenShake,

	AddRewardItem,
	ClaimRewardItem,

	UpdateScienceXP,

	DropDeployable,

	UpdateKitUI,

	SendTutorialHelp,

	// party
	PartyInvite,
	PartyJoin,
	PartyKick,
	PartyPromote,

	// locked message
	LockedMessage,

    // Dungeon Tool Messages
    OpenDungeonMap,
    EnterDungeonRoom,
    CloseDungeonMap,

    /// <summary>
    /// ProgressAchievement is 40; appending after it leaves every earlier value unchanged.
    /// </summary>
    ProgressAchievement,
}
