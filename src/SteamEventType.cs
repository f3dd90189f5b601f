/*
 * Steam event kinds grouped by prefix into achievements, inventory and game server; None is 0, the
 * default when nothing is set.
 */
using UnityEngine;


//============================================
// steam events
//============================================
public enum SteamEventType
{
	None,

	// achievements
	Achievements_StateReceived,
	Achievements_StatsStored,
	Achievements_AchievementStored,

	// inventory
	Inventory_FullUpdate,
	Inventory_Result,

	GameServer_InitFailed,
	GameServer_InterfaceInvalid,
	GameServer_ConnectedToSteam,
	GameServer_ClientAuthCompleted,
	GameServer_ClientAuthFailed
}
