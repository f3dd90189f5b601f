/* Stand-in for Steam's native SteamVent library (src/SteamAPI.cs P/Invokes it): no Steam, no store.
   Init succeeds; the user id and persona name come from STEAMVENT_USER_ID / STEAMVENT_PERSONA_NAME (defaults 1, "Player");
   it owns nothing: no DLC, an empty inventory that only a test's own SteamVent_TestSetItems call fills;
   achievements and stats are kept in memory; RunCallbacks reports no event; the game-server calls do nothing. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ITEMS 64
#define MAX_STATS 256

static int item_count;
static int item_defs[MAX_ITEMS];
static char *item_guids[MAX_ITEMS];
static int pending_event; /* SteamEventType: 0 None, 4 Inventory_FullUpdate */
static char *stat_names[MAX_STATS];
static int stat_values[MAX_STATS]; /* achievements are stats set to 1 */
static int stat_count;

int CSteam_Init(void) { return 1; }
void CSteam_Shutdown(void) {}

int CSteam_RunCallbacks(void) { int e = pending_event; pending_event = 0; return e; }

uint64_t CSteam_GetUserSteamID(void)
{
	const char *s = getenv("STEAMVENT_USER_ID");
	uint64_t id = s ? strtoull(s, NULL, 10) : 0;
	return id ? id : 1;
}

const char *CSteam_GetUserSteamPersonaName(void)
{
	const char *s = getenv("STEAMVENT_PERSONA_NAME");
	return s && *s ? s : "Player";
}

int CSteamInventory_GetCount(void) { return item_count; }
const char *CSteamInventory_GetItemTangibleGUID(int i) { return i >= 0 && i < item_count ? item_guids[i] : ""; }
int CSteamInventory_GetItemDefinition(int i) { return i >= 0 && i < item_count ? item_defs[i] : 0; }
void CSteamInventory_Refresh(void) {}

void CGameServer_Init(int port, const char *version) { (void)port; (void)version; }
void StartServer(void) {}

int64_t CSteamAchievements_GetAppID(void) { return 0; }
int CSteam_GetHasDLC(int64_t app) { (void)app; return 0; }

static int *stat(const char *name)
{
	for (int i = 0; i < stat_count; i++)
		if (strcmp(stat_names[i], name) == 0) return &stat_values[i];
	if (stat_count == MAX_STATS) return NULL;
	stat_names[stat_count] = strdup(name);
	stat_values[stat_count] = 0;
	return &stat_values[stat_count++];
}

int CSteamAchievements_SetAchievement(const char *name) { int *v = name ? stat(name) : NULL; if (v) *v = 1; return v != NULL; }
int CSteamAchievements_ProgressStatAmount(const char *name, int amount) { int *v = name ? stat(name) : NULL; if (v) *v += amount; return v != NULL; }
int CSteamAchievements_ProgressStat(const char *name) { return CSteamAchievements_ProgressStatAmount(name, 1); }

/* Test-only: a test's own call replaces the inventory (count 0 empties it); the next RunCallbacks reports the update. */
void SteamVent_TestSetItems(int count, const int *defs, const char *const *guids)
{
	for (int i = 0; i < item_count; i++) free(item_guids[i]);
	item_count = count < 0 ? 0 : count > MAX_ITEMS ? MAX_ITEMS : count;
	for (int i = 0; i < item_count; i++) { item_defs[i] = defs[i]; item_guids[i] = strdup(guids[i] ? guids[i] : ""); }
	pending_event = 4;
}
