using UnityEngine;
using LitJson;
using System;

[Factory("Tangibles", "consumable")]
public class ConsumableData : ToolData
{
	public ConsumableType MyConsumableType = ConsumableType.NONE;
	public KnowledgeCategory MyResearchType = KnowledgeCategory.MeleeWeapons;
	public float consumeTime = 3f;
	public string[] effectsApplied;
	public string[] pickOneTangibles = new string[0];
	public bool randomFromList;
	public string consumeSound = string.Empty;
	public string pickupSound = string.Empty;
	public string dropSound = string.Empty;
	public int researchPoints;
	public string worldName;
	public string targetTag;
	
	/// <summary>
	/// Missing JSON values fall back to: type NONE, research category BaseConstruction (not the
	/// field's MeleeWeapons initialiser), zero research points, a 3 s consume time and the "quaff"
	/// sound. behaviour is always set to "consumable" at the end.
	/// </summary>
	public ConsumableData(JsonData json) : base(json)
	{
		//special values!
		if(!TangibleData.getEnum<ConsumableType>(json, "MyConsumableType", out MyConsumableType))
		{
			MyConsumableType = ConsumableType.NONE;
		}
		if(!TangibleData.getEnum<KnowledgeCategory>(json, "MyResearchType", out MyResearchType))
		{
			MyResearchType = KnowledgeCategory.BaseConstruction;
		}
		if(!TangibleData.getInt(json, "researchPoints", out researchPoints))
		{
			researchPoints = 0;
		}
		if(!TangibleData.getFloat(json, "consumeTime", out consumeTime))
		{
			consumeTime = 3f;
		}
		TangibleData.getString(json, "worldName", out worldName);
		TangibleData.getString(json, "targetTag", out targetTag);
		if(!TangibleData.getString(json, "consumeSound", out consumeSound))
		{
			consumeSound = "quaff";
		}
		if(!TangibleData.getString(json, "pickupSound", out pickupSound))
		{
			pickupSound = string.Empty;
		}
		if(!TangibleData.getString(json, "dropSound", out dropSound))
		{
			dropSound = string.Empty;
		}
		//special lists!
		if(rootJson.Contains("effectsApplied"))
		{
			// effectsApplied stays null unless the key holds an array. EFFECT, WHOOPUS and
			// PUPPET_UI items iterate it, and the tooltip reads entry 0.
			if(rootJson["effectsApplied"].IsArray)
			{
				JsonData tempJson = rootJson["effectsApplied"];
				effectsApplied = new string[tempJson.Count];
				for(int i = 0; i < tempJson.Count; i++)
				{
					TangibleData.getString(tempJson, i, out effectsApplied[i]);
				}
			}
		}
		// pickOneTangibles stays an empty array when the key is absent or not an array.
		if(rootJson.Contains("pickOneTangibles"))
		{
			if(rootJson["pickOneTangibles"].IsArray)
			{
				JsonData tempJson = rootJson["pickOneTangibles"];
				pickOneTangibles = new string[tempJson.Count];
				for(int i = 0; i < tempJson.Count; i++)
				{
					TangibleData.getString(tempJson, i, out pickOneTangibles[i]);
				}
			}
		}
		if(!TangibleData.getBoolean(rootJson, "randomFromList", out randomFromList))
		{
			randomFromList = false;
		}
		//and defaults
		behaviour = "consumable";
	}

	protected override void _OnActivateItem(Item item, PlayerEntity player)
	{
		TangibleData data = item.getTangibleData();

		// Nothing happens unless the inventory still has charges for this item's tangible.
		if(!player.Container.inventory.HasCharges(item.TangibleGUID))
		{
			return;
		}

		//should we remove any items? only if this is not the client
		//do this later, if a dialog is spawned process won't be finished
		bool shouldRemove = true;

		ConsumableData cd = data as ConsumableData;

		if(cd == null)
		{
			return;
		}

		switch(cd.MyConsumableType)
		{
			case ConsumableType.NONE:
				break;
			case ConsumableType.EFFECT:
			case ConsumableType.WHOOPUS:
				if(!gc.net.IsClient)
				{
					foreach(string s in cd.effectsApplied)
					{
						player.statusEffects.ApplyEffect(s, player, null);
					}
				}
				else
				{
					// Clients forward the activation to the server instead of applying effects.
					// The achievement stat and the sound run on both sides.
					player.Network.ActivateItem(item);
				}
				SteamAPI.CSteamAchievements_ProgressStat("PUT_ON_IDIOTS");
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(cd.consumeSound), player.pos);
				break;
			case ConsumableType.SCHEM:
				break;
			case ConsumableType.RESEARCH:
				break;
			case ConsumableType.PORTAL:
				if(cd.worldName == "overworld")
				{
					//get master pod postion and warp entity to that
					EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.GetPosition(), player, EGame.i.getOverworld(),
					                   false, true);
				}
				break;
			case ConsumableType.MAP:
				//if the item stack is above one, pop up a dialog asking how many you wanna consume
				if(item.Charges > 1)
				{
					// With more than one charge, the choice is deferred to a dialog: button 0
					// consumes one, 1 consumes the whole stack, 2 cancels. The callback runs after
					// this method has returned.
					PopupDialog dial = new PopupDialog();
					dial.title = "Consume a bunch?";
					dial.body = "BLAH";

					dial.buttons = new string[]{"One", "All", "Nah, none!"};
					
					dial.width = 480;
					dial.height = 240;
					
					dial.onDialogEvent = (int doAll) => 
					{
						if(doAll == 2) //cancel!
						{
							return;
						}
						
						ActivateStack(item, player, doAll == 1);
					};
					PopupDialogUI.Open(dial);
					shouldRemove = false;
				}
				else
				{
					ActivateStack(item, player, false);
				}
				break;
			case ConsumableType.BUFF:
				break;
			case ConsumableType.VEHICLE_MAKER:
				string vehicleGUID = cd.targetTag;
				if(!gc.net.IsClient) //on server or in single player
				{
					VehicleData testDat = EGame.i.getDatabase().getTangible<VehicleData>(vehicleGUID);
					// The vehicle spawns offset by (-3, -5) from the player.
					EGame.i.getVehicleFactory().Create(testDat, player.EOSWorld, player.pos.x - 3, player.pos.y - 5);
				}
				else //on client, deal with requesting this from the server
				{
					player.Network.ActivateItem(item);
				}
				break;
			case ConsumableType.DEPLOYABLE_MAKER:
				string deployableTag = cd.targetTag;
				
				if(!gc.net.IsClient) //on server or in single player
				{
					DeployableData deployableDat = EGame.i.getDatabase().getTangible<DeployableData>(deployableTag);
					if(deployableDat == null)
					{
						// A missing or failed deployable keeps the charge.
						shouldRemove = false;
						Debug.Log("No such deployable!");
						break;
					}
					
					Vector2 position = player.pos;
					position.y -= 1.75f;//for testing - copied from game master lol
					Deployable temp = EGame.i.getDeployableFactory().Create(deployableDat, player.currentWorld, position.x, position.y);
					
					if(temp == null)
					{
						Debug.Log("Factory Failed to Create Deployable!");
						shouldRemove = false;
						break;
					}
					
					// The deployable is launched along the player's facing: -1 when flipped, +1
					// otherwise.
					temp.deployVector.x = (player.Flipped) ? -1 : 1;
				}
				else //on client, deal with requesting this from the server
				{
					player.Network.ActivateItem(item);
				}
				break;
			case ConsumableType.EMOTE:
				// This runs on clients and in unconnected single player; a connected server skips
				// it.
				if(gc.net.IsClient || !gc.net.IsConnected)
				{
					//get the emote's name
					string emoteTag = string.Empty;
					item.customData.get<string>("emoteTag", out emoteTag);
					MapUIAPI.LoadMap(item.name, emoteTag);
				}
				break;
			case ConsumableType.CONVERSATION:
				if(cd.targetTag != string.Empty)
				{
					if(!gc.net.IsClient)
					{
						ConversationData convoData = EGame.i.getDatabase().getTangible<ConversationData>(cd.targetTag);
						if(convoData != null)
						{
							Conversation.Start(convoData, player, player, null);
						}
					}
				}
				// Conversation items are never used up, whether or not the conversation starts.
				shouldRemove = false;
				break;
			case ConsumableType.PUPPET_UI:
				if(!gc.net.IsClient)//on server or in single player
				{
					//see what the closest puppet master are
					NPC master = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID("We_Own_This_Base");
					//if they are less than 150 m away, say something
					if(master != null && Vector2.Distance(master.pos, player.pos) < 150)
					{
						master.ActivateSpecial("OPENED_OFFICE", player);
					}

					foreach(string s in cd.effectsApplied)
					{
						player.statusEffects.ApplyEffect(s, player, null);
					}

					//drop a puppetshow wobbler
					DeployableData deployableDat = EGame.i.getDatabase().getTangible<DeployableData>("pShowDude");
					if(deployableDat == null)
					{
						shouldRemove = false;
						Debug.Log("No such deployable!");
						// This break leaves the whole switch, so the sounds below are skipped when
						// the deployable is missing or fails.
						break;
					}
					
					Vector2 position = player.pos;
					position.y -= 1.75f;//for testing - copied from game master lol
					Deployable temp = EGame.i.getDeployableFactory().Create(deployableDat, player.currentWorld, position.x, position.y);
					
					if(temp == null)
					{
						Debug.Log("Factory Failed to Create Deployable!");
						shouldRemove = false;
						break;
					}
					
					temp.deployVector = (player.GetMuzzlePosition() - player.pos).normalized;
					
				}
				else //on client, deal with requesting this from the server
				{
					player.Network.ActivateItem(item);
				}

				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("quaff"), player.pos);
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("yell10_2"), player.pos);
			break;
		}
		
		// Only the server or single player removes a charge, and never for MAP, because
		// ActivateStack removes MAP charges itself.
		if(shouldRemove && !gc.net.IsClient && cd.MyConsumableType != ConsumableType.MAP)
		{
			player.Container.inventory.RemoveCharge(item.TangibleGUID, 1);
		}
	}
	
	//call this to activate an item stack, for instance when you want to read a dozen manuals at once
	public static void ActivateStack(Item item, PlayerEntity player, bool doAll)
	{
		TangibleData data = item.getTangibleData();
		
		if(!player.Container.inventory.HasCharges(item.TangibleGUID))
		{
			return;
		}
		
		//valid case, work it out
		//should we remove any items? only if this is not the client
		//do this later, if a dialog is spawned process won't be finished
		ConsumableData cd = data as ConsumableData;
		
		if(!gc.net.IsClient)//on server or in single player
		{		
			// Consuming all grants researchPoints times the stack size and removes every charge at
			// once. For example, 50 points with 12 charges grants 600.
			if(doAll)
			{
				//add research top player in amounts of 100, with special case for counts of 1
				player.Stats.research.AddXP(cd.MyResearchType, (uint)(cd.researchPoints * item.Charges));
				player.Container.inventory.RemoveCharge(item.TangibleGUID, item.Charges);
			}
			else
			{//add here, might need to add research for this
				player.Stats.research.AddXP(cd.MyResearchType, (uint)(cd.researchPoints));
				player.Container.inventory.RemoveCharge(item.TangibleGUID, 1);
			}
		}
		else
		{
			// Clients ask the server to consume the stack; nothing is granted or removed locally.
			player.Network.ConsumeStack(item, doAll);
		}
	}
	
	protected override ElementLayout _GetToolTip(Item item, bool addIcon)
	{
		ConsumableData cd = item.getTangibleData() as ConsumableData;
		ElementLayout layout = base._GetToolTip(item, addIcon);
		
		layout.AddParagraph("Use to consume.",
		                    "ItemText");
		
		// Without ConsumableData, only the generic hint is shown.
		if(cd == null)
		{
			return layout;
		}
		
		switch(cd.MyConsumableType)
		{
			case ConsumableType.EFFECT:
			case ConsumableType.WHOOPUS:
				StatusEffectData sd = EGame.i.getDatabase().getTangible<StatusEffectData>(cd.effectsApplied[0]);
				if(sd != null)
				{
				layout.AddParagraph("Applies: " + sd.desc,
				                    "ItemText");
				}
				else
				{
				layout.AddParagraph("Applies: " + cd.effectsApplied[0] + " - NOT FOUND",
				                    null);
				}
				break;
			case ConsumableType.SCHEM:
				layout.AddParagraph("Gives you the schematic for the item within.",
				                    "ItemText");
				break;
			case ConsumableType.RESEARCH:
				KnowledgeCategory tempCat = cd.MyResearchType;
				layout.AddParagraph("Gives " + cd.researchPoints + " research points in " + tempCat 
				                    + ".", "ItemText");
				break;
			case ConsumableType.PORTAL:
				layout.AddParagraph("Takes you to another world! v v v", "ItemText");
				break;
			case ConsumableType.VEHICLE_MAKER:
				layout.AddParagraph("Makes a Vehicle!!! ",
				                    "ItemText");
				break;
		}				
		
		return layout;
	}
}
