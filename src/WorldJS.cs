/*
 * Exposes static game functions to a Jurassic script engine. Scripts can unlock global schematics,
 * register and query NPCs, and read or change boolean flags in the current player's world custom
 * data. They can also query the predefined event at the current conversation partner. Each
 * function reaches game state through EGame.i and GlobalHook.
 */
using UnityEngine;
using Jurassic;
using Jurassic.Library;




public class WorldJS : ObjectInstance {
	#region Constructor

	public WorldJS (ScriptEngine engine) : base (engine) {
		// Registers the JSFunction-tagged methods below on this object under their Name values.
		PopulateFunctions ();
	}



	#endregion



	#region Properties

	#endregion



	#region Functions

	[JSFunction (Name = "AddGlobalSchematic")]
	public static void AddGlobalSchematic (string guid) {
		EGame.i.getOverworld().AddGlobalSchematic(guid);

		// Rover achievement
		if(guid.Contains("unit_rover")){
			// Any GUID containing the rover substring also progresses the achievement. A server
			// does this through the current player's link; any other instance calls the Steam stat
			// directly.
			if (gc.net.IsServer)
				GlobalHook.currentPlayer.playerLink.ProgressAchievement("ACH_HIDE_IN_PLAIN_SIGHT");
			else
				SteamAPI.CSteamAchievements_ProgressStat("ACH_HIDE_IN_PLAIN_SIGHT");

		}
	}

	[JSFunction (Name = "RegisterNPC")]
	public static void RegisterNPC (string npcGuid) {
		// The NPC is created in the overworld at (0, 0) and then registered. Missing data or a
		// failed creation is logged and nothing is registered.
		NPCData npcData = EGame.i.getDatabase().getTangible<NPCData>(npcGuid);
		if(npcData == null){
			Debug.LogError("Couldn't find npc with GUID "+npcGuid);
			return;
		}
		NPC npc = EGame.i.getNPCFactory().Create(npcData,EGame.i.getOverworld(),0f,0f);
		if(npc == null){
			Debug.LogError("Couldn't create npc w/ GUID "+npcGuid);
			return;
		}
		EGame.i.getOverworld().npcManager.RegisterNPC(npc);

	}

	[JSFunction (Name = "IsNPCRegistered")]
	public static bool IsNPCRegistered(string npcGuid){
		// A null or empty GUID answers false without a lookup.
		if(npcGuid == null || npcGuid == string.Empty)
			return false;
		return EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(npcGuid) != null;
	}

	[JSFunction (Name = "NPCGetState")]
	public static string NPCGetState(string npcGuid){
		if(npcGuid == null || npcGuid == string.Empty)
			return string.Empty;

		NPC registeredNPC = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(npcGuid);
		if(registeredNPC == null){
			return string.Empty;
		}
		return registeredNPC.GetState();
	}

	[JSFunction (Name = "NPCHasFlag")]
	public static bool NPCHasFlag(string npcGuid, string flag){
		if(npcGuid == null || npcGuid == string.Empty)
			return false;
		NPC registeredNPC = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(npcGuid);
		if(registeredNPC == null){
			return false;
		}
		// Flags live in the NPC's custom data under "flag_" plus the name; only the key's presence
		// is tested, not its value.
		return registeredNPC.customData._data.ContainsKey("flag_"+flag);
	}

	[JSFunction (Name = "NPCGetProximity")]
	public static bool NPCGetProximity (string npcGuid1, string npcGuid2){
			// True only if both NPCs are registered and visible and lie within 70 units of each
			// other. The first NPC must also be within 100 units of some observer: network
			// observers on a server, overworld players otherwise. For example, NPCs 60 apart with
			// the nearest observer 120 away give false.
			if(npcGuid1 == null || npcGuid1 == string.Empty || npcGuid2 == null || npcGuid2 == string.Empty)
				return false;
			NPC npc1 = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(npcGuid1);
			NPC npc2 = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(npcGuid2);
			if(npc1 == null || npc2 == null)
				return false;

			if(!npc1.visible || !npc2.visible)
				return false;

			if(Vector2.Distance(npc1.pos, npc2.pos) > 70f)
				return false;

			if(gc.net.IsServer){
				foreach(NetworkObserver observer in gc.net.getObservers()){
					if(Vector2.Distance(npc1.pos, observer.position) < 100f)
						return true;
				}
			}else{
					foreach(PlayerEntity observer in EGame.i.getOverworld().players){
						if(Vector2.Distance(npc1.pos, observer.pos) < 100f)
							return true;
					}
			}

			return false;
	}


	[JSFunction (Name = "HasGlobalSchematic")]
	public static bool HasGlobalSchematic (string guid) {
		if(guid == string.Empty)
			return false;
		SchematicData temp = EGame.i.getDatabase().getTangible<SchematicData>(guid);

		if(temp == null)
			return false;

		// Matches the exact schematic object returned by the database lookup.
		if(EGame.i.getOverworld().globalSchematics.Contains(temp)){
			Debug.Log("GlobalSchematic found.");
			return true;
		}

		return false;
	}

	[JSFunction (Name = "WorldHasFlag")]
	public static bool WorldHasFlag (string flag) {
		if(flag == string.Empty)
			return false;

		bool val = false;
		// World flags are bools in the current player's world custom data. SetWorldFlag stores
		// true, and UnsetWorldFlag removes the key rather than storing false.
		GlobalHook.currentPlayer.EOSWorld.customData.get<bool>(flag, out val);
		return val;
	}

	[JSFunction (Name = "SetWorldFlag")]
	public static void SetWorldFlag (string flag) {
		if(flag == string.Empty)
			return;
		GlobalHook.currentPlayer.EOSWorld.customData.set(flag, true);
	}

	[JSFunction (Name = "UnsetWorldFlag")]
	public static void UnsetWorldFlag (string flag) {
		if(flag == string.Empty)
			return;
		if(GlobalHook.currentPlayer.EOSWorld.customData._data.ContainsKey(flag))
			GlobalHook.currentPlayer.EOSWorld.customData._data.Remove(flag);
	}

	[JSFunction (Name = "SendPEConversationMessage")]
	public static void SendPEConversationMessage () {
		// An Entity converser uses its truncated position and a Placeable uses the first cell of
		// its area. Any other converser sends nothing.
		if (GlobalHook.currentConverser == null) {
			return;
		}
		EdgeDynamicWorld world = GlobalHook.currentPlayer.EOSWorld;

		Entity entity = GlobalHook.currentConverser as Entity;
		if (entity != null) {
			world.predefinedEventManager.SendGameEvent((int)entity.pos.x, (int)entity.pos.y, PredefinedEventGameEvents.ConversationMessage, GlobalHook.currentConverser);
		}
		else {
			Placeable placeable = GlobalHook.currentConverser as Placeable;
			if (placeable != null) {
				world.predefinedEventManager.SendGameEvent(placeable.area[0].x, placeable.area[0].y, PredefinedEventGameEvents.ConversationMessage, GlobalHook.currentConverser);
			}
		}
	}

	[JSFunction (Name = "GetPEStage")]
	public static int GetPEStage (string id) {
		// Returns -1 when there is no converser, no event at its position, or an event whose GUID
		// differs from id; otherwise returns the event's stage index.
		if (GlobalHook.currentConverser == null) {
			return -1;
		}

		PredefinedEvent predefinedEvent = null;
		EdgeDynamicWorld world = GlobalHook.currentPlayer.EOSWorld;

		Entity entity = GlobalHook.currentConverser as Entity;
		if (entity != null) {
			predefinedEvent = world.predefinedEventManager.GetPredefinedEvent((int)entity.pos.x, (int)entity.pos.y);
		}
		else {
			Placeable placeable = GlobalHook.currentConverser as Placeable;
			if (placeable != null) {
				predefinedEvent = world.predefinedEventManager.GetPredefinedEvent(placeable.area[0].x, placeable.area[0].y);
			}
		}

		if (predefinedEvent == null || predefinedEvent.data.guid != id) {
			return -1;
		}
		else {
			return predefinedEvent.GetStageIndex();
		}
	}

	#endregion

}
