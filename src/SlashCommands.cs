/*
 * Parses a chat line that starts with a slash and runs the matching developer or admin action
 * against the calling player, the worlds or the game database, returning the text to show in
 * reply. ProcessCommand answers two commands before any permission check. It then requires an
 * admin-listed identity on the server, or developer access or a particular held item on a client.
 * Past that point it flags the player as a developer and walks one long if/else chain, where
 * command prefixes and token counts pick the branch. The toggle fields are static, so their state
 * is shared across every call and player.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public partial class SlashCommands
{
	static NPC lastNPC;
	static onCallback aex;

	public SlashCommands()
	{

	}

	/// <summary>
	/// One flag for the whole process, not per player: the next /ubermode call by anyone flips it
	/// and decides whether the attribute bonus is added or taken away.
	/// </summary>
	static bool ubermode = false;

	/// <summary>
	/// Tokens come from the raw text and keep their case, while matching uses a lowercased copy.
	/// Each branch either returns its own reply or falls through to the final "Invalid Command."
	/// return. Example: "/cc Wolf 2" matches the lowercased "/cc" prefix, but the lookup receives
	/// "Wolf" exactly as typed.
	/// </summary>
	public static string ProcessCommand(string command, PlayerEntity player)
	{
		// These two exact matches run before the permission checks, so any player can use them.
		if (command == "/version")
			return "v" + EGame.i.buildSettings.versionNumber + " " + EGame.i.buildSettings.displayVersion;
		else if( command == "/shop")
			return string.Empty;

		// On the server the caller's Steam ID, as a string, must appear in the settings admin
		// list.
		if(gc.net.IsServer && !EGame.i.getSettings().adminList.Contains(player.playerLink.steamID.ToString())){
			return "You do not have permission to use this command, your identity was reported to tech support.";
		}
		// On a client the command needs developer access from the Steam API or a held item whose
		// TangibleGUID is the keycard string. Failing both gives the same reply as an unknown
		// command.
		if(!gc.net.IsServer && !SteamAPI.HasDeveloperAccess() && player.Container.GetHeldItem().TangibleGUID != "BHT_SilverKeycard")
		{
			return "Invalid Command.";
		}


		// Splitting happens before lowercasing, so GUIDs and names in the tokens keep their case.
		// Repeated spaces produce empty tokens, which change the token counts that the branches
		// test.
		string[] tokens = command.Split(' ');
		command = command.ToLower();

		// This runs for every command that passes the checks, before any branch, including ones
		// that end as "Invalid Command.".
		player.CustomData.set(GUID.DEVELOPER_MODE, true);
		
		#region SlashCommands

		if(command.StartsWith("/realms"))
		{
			// One hopper is shared by every schematic token in this command.
			CraftHopper hopper = new CraftHopper();
			// Each token is either "guid" or "guid*count". Example: "/realms a*3 b" gives a with 3
			// and b with 1.
			for(int i = 1; i < tokens.Length; i++)
			{
				int num = 1;
				string guid = string.Empty;
				if(tokens[i].Contains("*"))
				{
					string[] fuckedup = tokens[i].Split(new char[]{'*'});
					guid = fuckedup[0];
					// A count that does not parse resets to 1 rather than failing, so "a*x" gives
					// one.
					if(!int.TryParse(fuckedup[1], out num))
						num = 1;
				
				}
				else
				{
					guid = tokens[i];
				}
				
				TangibleData data = EGame.i.getDatabase().getTangible<TangibleData>(guid);
				// An unknown GUID returns at once. Items from earlier tokens have already been
				// given.
				if(data == null)
					return "Invalid schematic/tangible: "+ guid;

				// Schematics are crafted through the hopper. Any other tangible becomes a raw item
				// whose Charges hold the count.
				if(data is SchematicData)
					player.Container.AddReward(hopper.CraftItem(num, (SchematicData)data));
				else
					player.Container.AddReward(new Item{TangibleGUID = guid, Charges = num});
			}
			return "Created...";
		}
		else if(command.StartsWith("/matrix") && tokens.Length == 2)
		{
			string id = tokens[1];
			PredefinedEventData data = EGame.i.getDatabase().getTangible<PredefinedEventData>(id);
			if(data == null)
				return "Invalid predefined event: "+ id;

			// The event needs an alternate world. An event already present at (0,0) counts as an
			// existing site, and the new one is created there, spanning the whole world width and
			// height.
			if(player.EOSWorld == EGame.i.getOverworld())
				return "Can't create the matrix in the overworld.";

			PredefinedEvent existing = player.EOSWorld.predefinedEventManager.GetPredefinedEvent(0,0);
			if(existing != null)
				return "This world already has an extraction site.";

            player.EOSWorld.predefinedEventManager.CreatePredefinedEvent(player.EOSWorld, data, 0, 0, player.EOSWorld.width, player.EOSWorld.height);
		}
		else if(command == "/server")
		{
			SteamAPI.CGameServer_Init(1337, "http://master.example:1337/ " + BuildSettings.settings.versionNumber);
			SteamAPI.StartServer();
		}
		else if(command.StartsWith("/i") && (tokens.Length == 2 || tokens.Length == 3))
		{
			string key = tokens[1];
			TangibleData data = EGame.i.getDatabase().getTangible<TangibleData>(key);
			if(data != null)
			{
				ushort num = 1;
				if(tokens.Length == 3)
					num = ushort.Parse(tokens[2]);
				
				player.Container.AddReward(new Item{TangibleGUID = key, Charges = num});
				
				return "Item created.";
			}
			return "Invalid schematic/tangible: "+ key;
		}
		else if(command == "/data")
		{
			// Flips a static switch that affects every world spawner, not just the caller's world.
			WorldCreatureSpawner.global_enable = !WorldCreatureSpawner.global_enable;
			if(WorldCreatureSpawner.global_enable)
				return "Global spawning ENABLED";
			return "Global spawning DISABLED";
		}
		else if(command == "/uir")
		{
			UIManager.reload();
			return "All UI assets reloaded.";
		}
		else if(command == "/cd")
		{
			player.CustomData.empty();
			return "Custom data/variables cleared.";
		}
		else if(command == "/cdlist")
		{
			UIManager.ChatPrint("Custom Data: start");
			// Reads the backing dictionary directly and prints each key with its value's ToString.
			foreach(string key in player.CustomData._data.Keys)
			{
				object value = player.CustomData._data[key];
				UIManager.ChatPrint("               " + key + " = " + value + " (" + ")" );
			}
			// The output goes to chat line by line, so the reply itself is empty.
			return string.Empty;
		}
		else if(command == "/partycreate")
		{
			Party party = EGame.i.getOverworld().partyManager.CreateParty(player.info.uniqueID);
			if(party != null)
			{
				return "Party created";
			}
			return "Party not created";
		}
		else if(command.StartsWith("/partyadd") && tokens.Length == 2)
		{
			PlayerEntity member = null;
			// The first entity in this list whose name matches ignoring case is taken. The "as"
			// cast leaves member null when the match is not a PlayerEntity.
			List<Entity> list = player.EOSWorld.GetAllEntityByID(2);
			foreach(Entity e in list)
			{
				if(e.name.ToLower() == tokens[1].ToLower())
				{
					member = e as PlayerEntity;
					break;
				}
			}
			// When the first add is refused, a party is created with the caller as the key and the
			// add is tried once more. The second result picks the reply.
			if(member != null && !EGame.i.getOverworld().partyManager.AddMemberToParty(player.info.uniqueID, member.info.uniqueID))
			{
				EGame.i.getOverworld().partyManager.CreateParty(player.info.uniqueID);
				if(!EGame.i.getOverworld().partyManager.AddMemberToParty(player.info.uniqueID, member.info.uniqueID))
				{
					return "You do not have permission to add players to your party.";
				}
				else
				{
					return "You have created a party and added the player to it.";
				}
			}
			return "Player not found";
		}
		else if(command.StartsWith("/partyleader") && tokens.Length == 2)
		{
			PlayerEntity member = null;
			List<Entity> list = player.EOSWorld.GetAllEntityByID(2);
			foreach(Entity e in list)
			{
				if(e.name.ToLower() == tokens[1].ToLower())
				{
					member = e as PlayerEntity;
					break;
				}
			}
			if(member != null)
			{
				// SetPartyLeader reports whether the caller was allowed to promote the member.
				if(EGame.i.getOverworld().partyManager.SetPartyLeader(player.info.uniqueID, member.info.uniqueID))
					return "You have promoted to the party leader: " + member.name;
				else
					return "You do not have permission to change the party leader.";
			}
			return "Player not found";
		}
		else if(command == "/partiesleader")
		{
			// Removing the caller is treated as disbanding. A false result is reported as not
			// being the leader.
			if(EGame.i.getOverworld().partyManager.RemoveMemberFromParty(player.info.uniqueID))
			{
				return "Your party has been disbanded.";
			}
			else
			{
				return "You can only disband a party you are a leader of.";
			}
		}
		else if(command.StartsWith("/bann") && tokens.Length == 2)
		{
			string str1 = tokens[1];
			BannerTextUIAPI.AddBannerPopup(str1);
		}
		else if (command.StartsWith("/vid") && tokens.Length == 2)
		{
			string url = tokens[1];
			UIManager.PopupVideo(url);
		}
		else if(command == "/dump")
		{
			// Resets every placeable in the caller's world locally first.
			List<Placeable> objects = player.EOSWorld.placeableLayer.GetPlaceableValues();
			foreach(Placeable p in objects)
			{
				p.Reset();
			}
			// Only the server also resets the network copy of the world, and only when a WorldNet
			// exists for this world ID.
			if(gc.net.IsServer)
			{
				WorldNet worldNet = ENet.i.getWorldNet(player.EOSWorld.worldID);
				if(worldNet != null)
					worldNet.ResetPlaceables();
			}
			return "All placeables (w/o resources) destroyed, taxidermy drops, fences and other items will destroy themselves over time.";
		}
		else if(command.StartsWith("/gsch") && tokens.Length == 2)
		{
			string guid = tokens[1];
			// The GUID must name a SchematicData before it is added to the overworld's global
			// list.
			SchematicData data = EGame.i.getDatabase().getTangible<SchematicData>(guid);
			if(data == null)
				return "Invalid schematic: "+guid;

			EGame.i.getOverworld().AddGlobalSchematic(guid);

			return "Global schematic learned (reset): " + guid;
		}
		else if(command.StartsWith("/npcreset ") && tokens.Length == 2)
		{
			string custom = tokens[1];
			NPC npc = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(custom);
			if(npc == null)
				return "NPC Not Active: " + custom;
			
			// Clears the NPC's custom data dictionary in place and leaves its state index alone.
			npc.customData._data.Clear();
			
			return "NPC Custom Data Reset: " + custom;
		}
		else if(command.StartsWith("/npcresetstate") && tokens.Length == 2)
		{
			string custom = tokens[1];
			NPC npc = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(custom);
			if(npc == null)
				return "NPC Not Active: " + custom;
			// Index 0 is the state this command treats as the reset state.
			npc.SetStateIndex(0);
			return "NPC State Reset: " + custom;
		}
		else if(command.StartsWith("/npcstate") && tokens.Length == 3)
		{
			string custom = tokens[1];
			string state = tokens[2];
			NPC npc = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(custom);
			if(npc == null)
				return "NPC Not Active: " + custom;
			
			// The state name is passed with its original case.
			npc.SetState(state);
			return "NPC State Changed: " + custom;
		}
		else if(command.StartsWith("/npcgrab") && tokens.Length == 2)
		{
			string custom = tokens[1];
			NPC npc = null;
			// An NPC is built and registered, at (0,0) in the overworld, only when no registered
			// NPC has this GUID.
			if(EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(custom) == null)
			{
				npc = EGame.i.getNPCFactory().Create(EGame.i.getDatabase().getTangible<NPCData>(custom), EGame.i.getOverworld(), 0, 0);
				EGame.i.getOverworld().npcManager.RegisterNPC(npc);
			}
			if(npc == null)
				return "Failed to grab the NPC: " + custom;
		}
		else if(command.StartsWith("/levelup") && tokens.Length == 2)
		{
			// TryParse allows negative amounts, which are passed straight to AddScienceXP.
			int num = 0;
			if(!int.TryParse(tokens[1], out num))
				return "Failed to parse AMOUNT.";
			
			player.Stats.AddScienceXP(num);
			return "Science XP increased by " + num + " points";
		}
		else if(command.StartsWith("/levelcap") && tokens.Length == 2)
		{
			int num = 0;
			if(!int.TryParse(tokens[1], out num))
				return "Failed to parse AMOUNT.";
			
			// Sets the cap attribute directly. It does not change the XP the player already has.
			player.Stats.attributes[PlayerAttribute.MaxScienceXP] = num;
			return "Science XP max set to " + num;
		}
		else if(command.StartsWith("/warp"))
		{
			if(tokens.Length == 3 || tokens.Length == 2)
			{
				// The server sends the loading notice to the remote player, while a client opens
				// its own loading screen. This happens before the target is parsed.
				if(gc.net.IsServer)
					player.playerLink.SendLoading("Warping");
				else
					LoadingUI.Open();
				// "main" is compared case-sensitively on the original token and warps to the
				// middle of the master pod's placeable in the overworld.
				if(tokens[1] == "main")
				{
					EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, (Entity)player, (World)EGame.i.getOverworld(), false, true);
					return "Going Home...";
				}
				try
				{
					// The world type is parsed ignoring case. tokens[2] is the map name. A
					// two-token call that is not "main" fails on that index, so it lands in the
					// catch like a bad enum name.
					EGame.i.getWorldManager().MoveToWorld(player, (AlternateWorldType)Enum.Parse(typeof(AlternateWorldType), tokens[1], true), tokens[2], "DevCommand", 0, null, false);
				}
				catch
				{
					return "Failed to warp, check the name and resources.";
				}
				return "Sent to map: " + tokens[2];
			}
		}
		else if(command.StartsWith("/makeportal"))
		{
			// The portal is placed 2 units below-left of the player on both axes. Example: a
			// player at (50, 30) puts it at (48, 28).
			Portal.CreateNewPortal(player.EOSWorld, player.pos - new Vector2(2, 2), (AlternateWorldType)Enum.Parse(typeof(AlternateWorldType), tokens[1], true), tokens[2]);
			return "Okay.";
		}
		else if(command == "/flush")
		{
			// The true argument is passed to SaveWorld, and the reply describes the result as a
			// flush.
			EGame.i.SaveWorld(true);
			return "World flushed.";
		}
		else if(command == "/depth")
		{
			// Reports the depth ratio of the player's position on the parent planetoid.
			return "Ratio: " + player.parentPlanetoid.GetPointDepthRatio(player.pos);
		}
		else if(command == "/dummy")
		{
			return string.Empty;
		}
		else if(command.StartsWith("/createdeployable") && tokens.Length == 2)
		{
			string guid = tokens[1];
			Vector2 from = player.GetMuzzlePosition();
			Vector2 to = player.GetMuzzleForward() * 20f;
			// The deployable spawns at the muzzle position in the player's current world.
			Deployable depl = EGame.i.getDeployableFactory().Create(EGame.i.getDatabase().getTangible<DeployableData>(guid), player.currentWorld, from.x, from.y);
			if(depl == null)
				return "Failed to created deployable.";
			// Its direction is the unit vector from the player's position to the muzzle.
			depl.deployVector = (player.GetMuzzlePosition() - player.pos).normalized;
			return "Created deployable successfully.";
		}
		else if(command.StartsWith("/cnpc") && tokens.Length == 2)
		{
			NPCData data = EGame.i.getDatabase().getTangible<NPCData>(tokens[1]);
			int num = 1;
			// The branch condition requires exactly two tokens, so num stays 1 here.
			if(tokens.Length == 3)
				num = int.Parse(tokens[2]);
			if(data == null)
				return "Invalid NPC GUID";
			// NPCs are placed one unit apart along x, 10 units off the player's y. No custom data
			// is attached, which the reply says.
			for(int i = 0; i < num; i++)
				EGame.i.getNPCFactory().Create(data, player.currentWorld, player.pos.x + i, player.pos.y - 10);
			
			return "Created NPC without custom data.";
		}
		else if(command == "/createshop")
		{
			return "Invalid Command.";
		}
		else if(command == "/createsidequest")
		{
			return "Invalid Command.";
		}
		else if(command.StartsWith("/learn") && tokens.Length == 2)
		{
			string guid = tokens[1];
			// Learn reports success. A failure uses the same wording as an unknown tangible.
			if(player.Container.getSchematics().Learn(guid, true))
				return "Schematic Learned: " + guid;
			return "Invalid schematic/tangible: "+ guid;
		}
		else if(command.StartsWith("/conv") && tokens.Length == 2)
		{
			ConversationData data = EGame.i.getDatabase().getTangible<ConversationData>(tokens[1]);
			if(data == null)
				return "Invalid schematic/tangible: " + tokens[1];

			// Only a non-client starts the conversation, with the player on both sides. A client
			// still gets the "Started" reply.
			if(!gc.net.IsClient)
				Conversation.Start(data, player, player, null);

			return "Started conversation: " + data.guid;
		}
		else if(command.StartsWith("/creature") && tokens.Length == 2)
		{
			string guid = tokens[1];
			// Despite the command name, the GUID is applied to the player as an effect, with the
			// player as its source.
			if(player.ApplyEffect(guid, player))
				return "Okay";
			return "Nah";
		}
		else if(command.StartsWith("/cc"))
		{
			if(tokens.Length == 3 || tokens.Length == 2)
			{
				CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(tokens[1]);
				int num = 1;
				// The optional count goes through int.Parse, which throws on a non-number.
				if(tokens.Length == 3)
					num = int.Parse(tokens[2]);
				int spawned = 0;
				if(data == null)
					return "Invalid creature GUID";
				for(int i = 0; i < num; i++)
				{
					Vector2 newPos = new Vector2(player.pos.x + i, player.pos.y - 5);
					// GetValidSpawn may move newPos by ref. Only positions it accepts count as
					// spawned. Example: "/cc wolf 3" tries x, x+1 and x+2 at y-5. If one fails,
					// the reply is "Created 2 = wolf (Invalid Positions: 1)".
					if(player.EOSWorld.GetValidSpawn(ref newPos, data.size, false))
					{
						spawned++;
						EGame.i.getCreatureFactory().Create(data, player.currentWorld, newPos.x, newPos.y, false);
					}
				} 
				// The GUID in the reply comes from the database entry, not from the typed token.
				return "Created " + spawned + 
					" = " + 
						data.guid +
					(num == spawned? string.Empty : 
					        " (Invalid Positions: " + (num - spawned)+ ")");
			}
		}
		else if(command.StartsWith("/create ") && tokens.Length >= 2)
		{
			SchematicData data = EGame.i.getDatabase().getTangible<SchematicData>(tokens[1]);
			if(data == null)
				return "Invalid schematic GUID";
			
			int amount = 1;
			if(tokens.Length > 2)
				amount = int.Parse(tokens[2]);
			
			// Crafts through the player's own hopper and inserts the result into the inventory,
			// unlike /realms, which adds it as a reward.
			Item item = player.Container.getCraftHopper().CraftItem(amount, data);
			player.Container.getInventory().Insert(item, true, true);
			return "Item given to player.";
		}
		else if(command.StartsWith("/sky") && tokens.Length == 1)
		{
			// The sky and lighting switches are game-wide toggles. The reply reports the new
			// state.
			EGame.i.showSky = !EGame.i.showSky;
			if(EGame.i.showSky)
				return "Skybox: ON";
			return "Skybox: OFF";
		}
		else if(command.StartsWith("/lighting") && tokens.Length == 1)
		{
			EGame.i.showLighting = !EGame.i.showLighting;
			if(EGame.i.showLighting)
				return "Lighting: ON";
			return "Lighting: OFF";
		}
		else if(command.StartsWith("/setpos") && tokens.Length == 3)
		{
			int x = 0;
			int y = 0;
			// Both coordinates must be integers. Either failure returns before any warp.
			if(!int.TryParse(tokens[1], out x))
				return "Not a valid integer coordinate.";
			if(!int.TryParse(tokens[2], out y))
				return "Not a valid integer coordinate.";

			EGame.i.WarpEntity(new Vector2(x,y), player, player.currentWorld, false, true);
		}
		else if(command.StartsWith("/setworld") && tokens.Length == 2)
		{
			// The target is passed as a string straight to this WarpEntity overload.
			EGame.i.WarpEntity(tokens[1], player, player.EOSWorld, true);
		}
		else if(command.StartsWith("/reload") && tokens.Length == 2)
		{
			// Only "db" is handled, matched ignoring case. Its completion callback is empty, so
			// the reply only means the reload was started.
			if(tokens[1].ToLower() == "db")
			{
				EGame.i.getDatabase().Reload(delegate()
				                             {
				
				});
				return "Database reloading.";
			}
		}
		else if(command == "/kill")
		{
			player.kill();
		}
		else if(command.StartsWith("/setattribute") && tokens.Length == 2)
		{
			// The name is parsed ignoring case and narrowed through byte to the attribute enum.
			// With two tokens the value is only read.
			PlayerAttribute att = (PlayerAttribute)(byte)Enum.Parse(typeof( PlayerAttribute ), tokens[1], true);
			return att + " = " + player.Stats.attributes[att];
		}
		else if(command.StartsWith("/setattribute") && tokens.Length == 3)
		{
			PlayerAttribute att = (PlayerAttribute)(byte)Enum.Parse(typeof( PlayerAttribute ), tokens[1], true);
			// float.Parse uses the current culture and throws on bad input. The value written is
			// then read back for the reply.
			float value = float.Parse(tokens[2]);
			player.Stats.attributes[att] = value;
			return "Attribute " + att + " = " + player.Stats.attributes[att];
		}
		else if(command == "/edge")
		{
			if(player.currentWorld != EGame.i.getOverworld())
			{
				// The direct cast expects any non-overworld current world to be an
				// EdgeAlternateWorld. Another type throws instead of replying.
				EdgeAlternateWorld world = (EdgeAlternateWorld)player.currentWorld;
				world.startCollapse(10f);
			}
			return "Edge event started!";
		}
		else if(command == "/getpos")
		{
			return player.pos.ToString();
		}
		else if(command == "/ubermode")
		{
			// Each toggle adds fixed amounts to five attributes, and the next one subtracts the
			// same amounts. The bonus therefore stacks on top of whatever values exist, rather
			// than being stored and restored.
			ubermode = !ubermode;
			if(ubermode)
			{
				player.Stats.attributes[0] = player.Stats.attributes[0] + 10000f;
				player.Stats.attributes[(PlayerAttribute)1] = player.Stats.attributes[(PlayerAttribute)1] + 1000f;
				player.Stats.attributes[(PlayerAttribute)2] = player.Stats.attributes[(PlayerAttribute)2] + 1000f;
				player.Stats.attributes[(PlayerAttribute)3] = player.Stats.attributes[(PlayerAttribute)3] + 1000f;
				player.Stats.attributes[(PlayerAttribute)33] = player.Stats.attributes[(PlayerAttribute)33] + 200f;
				return "OK up boys who needs armour array?";
			}
			else
			{
				player.Stats.attributes[0] = player.Stats.attributes[0] - 10000f;
				player.Stats.attributes[(PlayerAttribute)1] = player.Stats.attributes[(PlayerAttribute)1] - 1000f;
				player.Stats.attributes[(PlayerAttribute)2] = player.Stats.attributes[(PlayerAttribute)2] - 1000f;
				player.Stats.attributes[(PlayerAttribute)3] = player.Stats.attributes[(PlayerAttribute)3] - 1000f;
				player.Stats.attributes[(PlayerAttribute)33] = player.Stats.attributes[(PlayerAttribute)33] - 200f;
				return "what Ubermode? pffshhh (2)";
			}

		}
		else if(command == "/creaturecount")
		{
			// Concatenating string.Empty turns the static count into the reply string.
			return Creature.CreatureCount + string.Empty;
		}
		else if(command == "/unlock")
		{
			// Only EdgeAlternateWorld instances have these permission flags. Any other world type
			// is refused.
			EdgeAlternateWorld world = player.EOSWorld as EdgeAlternateWorld;
			if(world == null)
				return "You are not in an editable world.";
			world.allowDropItems = true;
			world.allowPlaceablePlacement = true;
			world.allowPlaceableRemove = true;
			world.allowPlantPlacement = true;
			world.allowPlantRemove = true;
			world.allowPowergridView = true;
			world.allowTilePlacement = true;
			world.allowTileRemove = true;
			return "You can now edit the world.";
		}
		else if(command == "/makeday")
		{
			EGame.i.getOverworld().SetDay(true, false);
			return "It's day time!";
		}
		else if(command == "/makenight")
		{
			EGame.i.getOverworld().SetNight(true, false);
			return "It's night time!";
		}
		else if(command.StartsWith("/unlockupgrade") && tokens.Length == 2)
		{
			// "all" is matched case-sensitively. Any other token is parsed ignoring case as one
			// upgrade.
			if(tokens[1] != "all")
			{
				try
				{
					PlayerUpgrade upgrade = (PlayerUpgrade)Enum.Parse(typeof(PlayerUpgrade), tokens[1], true);
					player.Stats.upgradeSet.ApplyUpgrade(0, upgrade, null, false);
					return "Unlocked upgrade " + upgrade;
				}
				catch(Exception e)
				{
					// A failed parse returns the exception text, including its type, so the caller
					// can see why.
					return "Invalid upgrade: " + e;
				}
			}
			// The "all" path calls Reset on the upgrade set rather than applying each upgrade.
			player.Stats.upgradeSet.Reset();
			return "All upgrades unlocked!";
		}
		else if(command == "/cleanrifts")
		{
			foreach(Rift rift in player.EOSWorld.riftManager.GetRifts())
			{
				player.EOSWorld.riftManager.RemoveRift(rift);
			}
			return "All rifts removed from world.";
		}
		else if(command.StartsWith("/createrift") && tokens.Length == 2)
		{
			string guid = tokens[1];
			// The position is truncated to ushort tiles. Example: (12.7, 40.2) becomes (12, 40).
			Rift rift = player.EOSWorld.riftManager.CreateRift(guid, (ushort)player.pos.x, (ushort)player.pos.y);
			if(rift == null)
				return "Rift Failed: " + guid;
			return "Rift Created: " + guid;
		}
		else if(command.StartsWith("/createraid") && tokens.Length == 2)
		{
			string guid = tokens[1];
			// The raid starts at the player's position and targets the middle of the master pod
			// with the base-assault job.
			Raid raid = player.EOSWorld.raidManager.CreateRaid(guid, RaidJob.AssultBase, player.pos, EGame.i.GetMasterPod().placeable.Middle);
			if(raid == null)
				return "Creating Raid Failed: " + guid;
			return "Creating Raid Success: " + guid;
		}
		else if(command == "/cancelevent")
		{
			// Only the current overworld event is removed. The reply is the same when there is
			// none.
			WorldEvent evt = EGame.i.getOverworld().worldEventManager.GetCurrentWorldEvent();
			if(evt != null)
				EGame.i.getOverworld().worldEventManager.Remove(evt);
			return "World event stopped.";
		}
		else if(command.StartsWith("/addresearch") && tokens.Length == 3)
		{
			string category = tokens[1];
			string amountString = tokens[2];
			int amount = 0;
			if(!int.TryParse(amountString, out amount))
				return "Failed to parse the amount.";
			// The category name is parsed ignoring case through byte. The amount is passed on as
			// uint.
			KnowledgeCategory cat = (KnowledgeCategory)(byte) Enum.Parse(typeof(KnowledgeCategory), category, true);
			player.Stats.research.AddXP(cat, (uint)amount, true, null);
			return "Added " + cat + " " + amount;
		}
		else if(command.StartsWith("/addquest") && tokens.Length == 2)
		{
			string guid = tokens[1];
			// The GUID is checked against the database before the quest is added at index 0.
			QuestData data = EGame.i.getDatabase().getTangible<QuestData>(guid);
			if(data == null)
				return "Invalid quest.";
			player.Stats.quests.AddQuest(guid, 0);
			return "Added quest " + guid;
		}
		else if(command.StartsWith("/removequest") && tokens.Length == 2)
		{
			string guid = tokens[1];
			QuestData data = EGame.i.getDatabase().getTangible<QuestData>(guid);
			if(data == null)
				return "Invalid quest.";
			// The quest must be active as well as defined, so a completed quest cannot be aborted
			// here.
			Quest quest = player.Stats.quests.GetActiveQuest(guid);
			if(quest == null)
				return "Quest is not currently active: " + guid;
			player.Stats.quests.AbortQuest(quest, true);
			return "Aborted quest " + guid;
		}
		else if(command.StartsWith("/showcompleted"))
		{
			string complete = string.Empty;
			// Completed GUIDs are joined with a trailing comma. With no completed quests the reply
			// is empty.
			foreach(QuestData data in player.Stats.quests.completedQuests)
			{
				complete += data.guid + ",";
			}
			return complete;
		}
		else if(command == "/clearquests")
		{
			// Completed history is cleared first. Active quests are then aborted from a copy, so
			// AbortQuest can change activeQuests without disturbing the loop.
			player.Stats.quests.completedQuests.Clear();
			List<Quest> actives = new List<Quest>(player.Stats.quests.activeQuests);
			foreach(Quest quest in actives)
			{
				player.Stats.quests.AbortQuest(quest, true);
			}
			return "All quests have been erased.";
		}
		else if(command == "/showactive")
		{
			// A copy of the active list is listed the same way as completed quests, with a
			// trailing comma.
			List<Quest> actives = new List<Quest>(player.Stats.quests.activeQuests);
			string output = string.Empty;
			foreach(Quest quest in actives)
			{
				output += quest.data.guid + ",";
			}
			return output;
		}
		else if(command.StartsWith("/unlocklore") && tokens.Length == 3)
		{
			string guid = tokens[1];
			string pos = tokens[2];
			int page = 0;
			if(!int.TryParse(pos, out page))
				return "Failed to parse the page number.";
			
			LoreData data = EGame.i.getDatabase().getTangible<LoreData>(guid);
			if(data == null)
				return "Invalid LoreGUID!";
			
			// The page is narrowed to byte for the unlock, but pages is indexed with the int, so
			// the page must lie within the lore's pages.
			player.Stats.codex.UnlockLore(data, (byte)page);
			return "Unlocked Lore: " + data.guid + " = " + data.pages[page].title;
		}
		else if(command.StartsWith("/vehicle"))
		{
			if(tokens.Length < 2)
				return "Tool Usage: /vehicle GUID";
			// With two tokens the keywords act on the mounted vehicle. With nothing mounted, the
			// keyword is looked up as a vehicle GUID instead.
			if(tokens.Length == 2)
			{
				string guid = tokens[1];
				if(tokens[1] == "fuel" && player.mounted != null)
				{
					player.mounted.sendChargeEnergy(player.mounted.maxEnergy, player.mounted);
					return "charged";
				}
				else if(tokens[1] == "kill" && player.mounted != null)
				{
					player.mounted.kill();
					return "Sent kill CMD";
				}
				else if(tokens[1] == "damage" && player.mounted != null)
				{
					// Deals a fixed 500 kinetic damage from the vehicle to itself.
					player.mounted.receiveDamage(DamageType.Kinetic, 500, player.mounted, DamageInfo.None, gc.net.IsConnected);
					return "Sent damage CMD";
				}
				else if(tokens[1] == "repair" && player.mounted != null)
				{
					player.mounted.sendReceiveHeal(player.mounted.maxHealth, player.mounted);
					return "Sent damage CMD";
				}
				VehicleData data = EGame.i.getDatabase().getTangible<VehicleData>(guid);
				if(data == null)
					return "Failed to find vehicle guid";
				// Unknown keywords are treated as a vehicle GUID, spawned 3 units off in x and 5
				// in y from the player.
				EGame.i.getVehicleFactory().Create(data, player.EOSWorld, player.pos.x - 3, player.pos.y - 5);
				return "Created vehicle.";
			}
			if(tokens.Length == 3)
			{
				string guid = tokens[1];
				int amount = 0;
				// A failed parse leaves amount at 0, so "fuel x" charges by zero.
				int.TryParse(tokens[2], out amount);
				if(tokens[1] == "fuel" && player.mounted != null)
				{
					player.mounted.sendChargeEnergy(amount, player.mounted);
					return "charged";
				}
				else if(tokens[1] == "damage" && player.mounted != null)
				{
					player.mounted.receiveDamage(DamageType.Kinetic, amount, player.mounted, DamageInfo.None, gc.net.IsConnected);
					return "Sent damage CMD";
				}
				else if(tokens[1] == "repair" && player.mounted != null)
				{
					player.mounted.sendReceiveHeal(amount, player.mounted);
					return "Sent damage CMD";
				}
				// "clean" destroys every vehicle in the world without a reply of its own.
				if(tokens[1] == "clean")
				{
					player.EOSWorld.vehicleManager.DestoryAll();
				}
			}
			if(tokens.Length == 4)
			{
				float f1 = 0;
				float f2 = 0;
				// Offset and size are written to the mounted vehicle instance. A failed parse
				// leaves that axis at 0.
				if(tokens[1] == "offset" && player.mounted != null)
				{
					float.TryParse(tokens[2], out f1);
					float.TryParse(tokens[3], out f2);
					player.mounted.offset = new Vector2(f1, f2);
					return "Set offset to: " + f1 + "," + f2;
				}
				else if(tokens[1] == "size" && player.mounted != null)
				{
					float.TryParse(tokens[2], out f1);
					float.TryParse(tokens[3], out f2);
					player.mounted.size = new Vector2(f1, f2);
					return "Set Size to: " + f1 + "," + f2;
				}
				else if(tokens[1] == "pilot" && player.mounted != null)
				{
					float.TryParse(tokens[2], out f1);
					float.TryParse(tokens[3], out f2);
					((VehicleData)player.mounted.data).pilotOffset = new Vector2(f1, f2);
					return "Set Pilot Offset to " + f1 + "," + f2;
				}
				else if(tokens[1] == "passenger" && player.mounted != null && ((VehicleData)player.mounted.data).passengerSlots.Length > 0)
				{
					float.TryParse(tokens[2], out f1);
					float.TryParse(tokens[3], out f2);
					((VehicleData)player.mounted.data).passengerSlots[0].offset = new Vector2(f1, f2);
					return "Set Passenger (SLOT 0) Offset to " + f1 + "," + f2;
				}
				else if(tokens[1] == "turret" && player.mounted != null)
				{
					// Only these four script types expose SetTurret. Other mounts get no turret
					// change.
					if(player.mounted.script is Hoverminer)
					{
						float.TryParse(tokens[2], out f1);
						float.TryParse(tokens[3], out f2);
						((Hoverminer)player.mounted.script).SetTurret(new Vector2(f1, f2));
						return "Set Turret Offset to " + f1 + "," + f2;
					}
					if(player.mounted.script is Hoverdefense)
					{
						float.TryParse(tokens[2], out f1);
						float.TryParse(tokens[3], out f2);
						((Hoverdefense)player.mounted.script).SetTurret(new Vector2(f1, f2));
						return "Set Turret Offset to " + f1 + "," + f2;
					}
					if(player.mounted.script is Fineousmount)
					{
						float.TryParse(tokens[2], out f1);
						float.TryParse(tokens[3], out f2);
						((Fineousmount)player.mounted.script).SetTurret(new Vector2(f1, f2));
						return "Set Turret Offset to " + f1 + "," + f2;
					}
					if(player.mounted.script is ChickenMech)
					{
						float.TryParse(tokens[2], out f1);
						float.TryParse(tokens[3], out f2);
						((ChickenMech)player.mounted.script).SetTurret(new Vector2(f1, f2));
						return "Set Turret Offset to " + f1 + "," + f2;
					}
				}
			}
		}
		else if(command.StartsWith("/dungeon") && tokens.Length == 2)
		{
			string dungeonGUID = tokens[1];
			// The callback receives the new dungeon ID. An ID of 0 means nothing was created, and
			// the callback stops there.
			EGame.i.getOverworld().dungeonManager.CreateDungeon(dungeonGUID, delegate(ushort dungeonID) {
				
				if(dungeonID == 0){
					return;
				}
				// The message needs a network link. Entering the dungeon does not.
				if(player.playerLink != null)
					player.playerLink.SendPrivateMessage("Created Dungeon: " + dungeonID);
				
				EGame.i.getOverworld().dungeonManager.EnterDungeon(dungeonID, player);
			}, null);
			// This reply is returned as soon as creation is requested, independent of the
			// callback.
			return "Dungeon creation requested.";
		}
		else if(command.StartsWith("/enterdungeon") && tokens.Length == 2)
		{
			ushort dungeonID = 0;
			// ID 0 is rejected the same way as an unparseable one.
			if(ushort.TryParse(tokens[1], out dungeonID) && dungeonID != 0)
			{
				EGame.i.getOverworld().dungeonManager.EnterDungeon(dungeonID, player);
				return "Warped to dungeon";
			}
			else
			{
				return "Error parsing dungeon ID.";
			}
		}
		else if(command.StartsWith("/destroydungeon") && tokens.Length == 2)
		{
			ushort dungeonID = 0;
			if(ushort.TryParse(tokens[1], out dungeonID) && dungeonID != 0)
			{
				EGame.i.getOverworld().dungeonManager.DestroyDungeon(dungeonID);
				return "Dungeon Destroyed: " + dungeonID;
			}
			else
			{
				return "Error parsing dungeon ID.";
			}
		}
		else if(command.StartsWith("/spawninfo"))
		{
			// Reports the mouse position in screen and world space, not the player's position.
			return "Screen: " + gc.system.ScreenMousePosition + "\n World: " + gc.system.WorldMousePosition;
		}
		else if(command.StartsWith("/debugspawnchance"))
		{
			player.EOSWorld.DebugSpawnChances(player.pos);
			return "output debug information to console log";
		}
		else if(command.StartsWith("/getnested") && tokens.Length > 1)
		{
			string nestedGUID = tokens[1];
			// Level defaults to 1, but a failed TryParse writes 0. For example, "/getnested x abc"
			// rolls at level 0.
			int level = 1;
			if(tokens.Length > 2)
				int.TryParse(tokens[2], out level);
			NestedLootTableData data = EGame.i.getDatabase().getTangible<NestedLootTableData>(nestedGUID);
			if(data == null)
				return "Invalid NestedLootTable";
			List<Item> items = data.getLoot(level, 0);
			string res = string.Empty;
			// Each rolled item is listed as GUID:charges followed by a comma.
			for(int i = 0; i < items.Count; i++)
			{
				res = res + items[i].TangibleGUID + ":" + items[i].Charges + ",";
			}
			return res;
		}
		else if(command.StartsWith("/debuglootchance") && tokens.Length > 1)
		{
			string tableGUID = tokens[1];
			List<Item> gatherLoot = new List<Item>();
			List<Item> newLoot = new List<Item>();
			
			
			LootTableData data = EGame.i.getDatabase().getTangible<LootTableData>(tableGUID);
			if(data == null)
				return "Invalid LootTable";
			// The table is rolled 1000 times with fixed arguments. Each roll's items are merged
			// into gatherLoot by GUID.
			for(int t = 0; t < 1000; t++)
			{
				newLoot = data.getLoot(200, 200);
				for(int i = 0; i < newLoot.Count; i++)
				{
					// A matching GUID takes the new charges and the new item is zeroed. The
					// Charges test stops the scan once merged.
					for(int g = 0; g < gatherLoot.Count && newLoot[i].Charges > 0; g++)
					{
						if(newLoot[i].TangibleGUID == gatherLoot[g].TangibleGUID)
						{
							gatherLoot[g].Charges += newLoot[i].Charges;
							newLoot[i].Charges = 0;
						}
					}
					// Only unmerged items with charges join the list, so every gathered entry has
					// positive charges. This keeps total above zero whenever there is something to
					// divide.
					if(newLoot[i].Charges > 0)
						gatherLoot.Add(newLoot[i]);
				}
			}
			int total = 0;
			for(int i = 0; i < gatherLoot.Count; i++)
			{
				total += gatherLoot[i].Charges;
			}
			string res = string.Empty;
			for(int i = 0; i < gatherLoot.Count; i++)
			{
				// The share uses integer division and truncates. Example: 333 of 1000 charges
				// gives 33%, so the shares can sum to less than 100.
				res = res + gatherLoot[i].TangibleGUID + ":" + (gatherLoot[i].Charges * 100 / total) + "%,";
			}
			Debug.Log(res);
			return res;
		}
		else if(command.StartsWith("/hack"))
		{
			// Defaults are 6 and 90. A token that fails TryParse sets its value to 0 rather than
			// keeping the default.
			int percent = 6;
			if(tokens.Length > 1)
				int.TryParse(tokens[1], out percent);

			int time = 90;
			if(tokens.Length > 2)
				int.TryParse(tokens[2], out time);

			HackingGameUIAPI.StartGame(percent, time, new OnGameComplete(HackingGameUIAPI.TestDelegate));

			return "HAxX0r Time";
		}
		else if(command.StartsWith("/cloak"))
		{
			// A missing token, an explicit 0 or a failed parse all end with 50 damage.
			int dmg = 0;
			if(tokens.Length > 1)
				int.TryParse(tokens[1], out dmg);
			if(dmg == 0)
				dmg = 50;
			// Damages each placeable the player currently occupies, with the player as the source.
			for(int i = 0; i < player.occupyingPlaceables.Count; i++)
			{
				player.occupyingPlaceables[i].receiveDamage(DamageType.Kinetic, dmg, player, true);
			}
			return "Damaged placeables: " + player.occupyingPlaceables.Count;
		}
		#endregion SlashCommands

		// Reached by unknown commands, by branches whose token counts did not match, and by
		// branches that acted without a reply of their own.
		return "Invalid Command.";
	}
}
