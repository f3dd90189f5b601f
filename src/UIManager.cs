/*
 * Connects the game to the Coherent UI HTML view and passes messages both ways. Start hooks the
 * view's listener callbacks unless the process runs as a server. On the main frame,
 * ReadyForBindings stores the live view in the static v and binds page-callable handlers through
 * RegisterEvent, which records each handle so reload can unbind them before the page reloads.
 * Static helpers push game state to the page with TriggerEvent, mostly deferred through
 * ThreadEvents.Main. OnLocalPlayerReady fills UI slots from the player's containers and subscribes
 * to stat changes, and OnUpdate runs per frame for mouse hit-testing and panel hotkeys.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;
using Coherent.UI;
using Coherent.UI.Binding;
using System.Linq;

public class UIManager : MonoBehaviour
{
	/// <summary>
	/// The component whose View is the live page; RegisterEvent, UnregisterEvent, reload and
	/// OnUpdate all reach the page through it.
	/// </summary>
	private CoherentUIView m_View;
	private CoherentUISystem m_System;

	/// <summary>
	/// Singleton set in Awake; the static methods dereference it, so they need Awake to have run
	/// first.
	/// </summary>
	private static UIManager i;
	/// <summary>
	/// Live page, assigned in ReadyForBindings and null until the first main-frame binding. Some
	/// static senders skip work while it is null.
	/// </summary>
	public static Coherent.UI.View v;
	// the placeable message that closes a placeable's UI (as ItemProcessor sends it)
	public const string UI_CLOSE = "destroy_ui";

	private Dictionary<string, Action> game_events = new Dictionary<string, Action>();
	/// <summary>
	/// Every handle returned by RegisterEvent; reload walks this list to unbind them all, and
	/// UnregisterEvent removes one.
	/// </summary>
	private List<BoundEventHandle> boundHandles = new List<BoundEventHandle>();

	/// <summary>
	/// Set by the page's TEXT_FOCUS call; IsTextFieldFocused checks it so panel hotkeys are ignored
	/// while the player types.
	/// </summary>
	public static string FocusType;
	public static string FocusID;

	/// <summary>
	/// Target instant that GET_SECONDS_UNTIL_PATCH counts down to.
	/// </summary>
	private DateTime patchTime = new DateTime(2014, 11, 13, 0, 0, 0);

	// Use this for initialization
	void Awake()
	{
		i = this;
	}
	/// <summary>
	/// Becomes true on the first reload and is never cleared here. When set, UI_BINDINGS_READY
	/// replays OnLocalPlayerReady and the toolbar selection is not reset to slot 0.
	/// </summary>
	private static bool reloaded = false;
	/// <summary>
	/// Last offset passed to UpdateCamera, stored as soon as the call is made.
	/// </summary>
	public static Vector2 cameraOffset = Vector2.zero;


	void Start()
	{
		// A server process turns this component off before any view callbacks are attached, so it
		// never binds or drives the UI.
		if (Environment.CommandLine.Contains("server"))
		{
			this.enabled = false;
			return;
		}
		m_View = GetComponent<CoherentUIView>();

		m_View.ReceivesInput = true;
		m_View.Listener.ReadyForBindings += ReadyForBindings;
		m_View.Listener.Error += OnError;
		m_View.Listener.Draw+=Draw;
		m_View.Listener.FinishLoad += Listener_FinishLoad;
	}

	#region Breakpad Callbacks
	void Draw (CoherentHandle handle, bool usesSharedMemory, int width, int height)
	{
	}
	/// <summary>
	/// Uses v, which ReadyForBindings sets for the main frame, to tell the page that its main frame
	/// finished loading.
	/// </summary>
	void  Listener_FinishLoad (int frameId, string validatedPath, bool isMainFrame, int statusCode, HTTPHeader[] headers)
	{

		if(isMainFrame)
		{
			v.TriggerEvent("LOADED");

		}
	}
	void  OnError (ViewError error)
	{
		UnityEngine.Debug.LogError(error.Error);
	}
	#endregion

	/// <summary>
	/// Unbinds every recorded handle as both an event and a call, then clears the list and the
	/// registered item slots, and only then reloads the view. The reload makes ReadyForBindings run
	/// again and rebind everything; the reloaded flag tells that later pass to resend player state.
	/// </summary>
	public static void reload()
	{
		reloaded = true;

		foreach(BoundEventHandle handle in i.boundHandles)
		{
			v.UnregisterFromEvent(handle);
			v.UnbindCall(handle);
		}
		i.boundHandles.Clear();
		ItemSlot.UnregisterAllSlots();
		i.m_View.Reload(true);

	}
	void ReadyForBindings(int frameId, string path, bool isMainFrame)
	{

		if(isMainFrame)
		{
			// Sub-frames are skipped, so handlers are bound once per main-frame load. The handlers
			// below use v, while RegisterEvent binds through m_View.
			v = m_View.View;

			// Bind an event
			RegisterEvent("LOG", new Action<string, string, string, int>((type, msg, url, lineNumber) => {
				switch(type)
				{
					case "ERROR":
						UnityEngine.Debug.LogError("[JS] " + msg + " URL:" + url + " AT LINE:" + lineNumber);
						break;
					case "MESSAGE":
						UnityEngine.Debug.Log("[JS] " + msg);
						break;
				}
			}));

			// Replies to the page by triggering UI_BINDINGS_READY from a callback queued through
			// ThreadEvents.Main rather than inside this handler.
			RegisterEvent("READY",  new System.Action(()=>{
				ThreadEvents.Main(new onCallback (()=>{
					v.TriggerEvent("UI_BINDINGS_READY");
				}));
			}));

			RegisterEvent("UI_BINDINGS_READY",  new System.Action(()=>{
				EGame.i.OnUIReady();

				// After a reload the page has lost its player state, so the full local player
				// setup is pushed again.
				if(reloaded)
				{
					OnLocalPlayerReady(EGame.i.getLocalPlayer());
				}

			}));


			RegisterEvent("QUIT_GAME", new System.Action(()=>{
				UnityEngine.Debug.Log("Quitting game.");
				Application.Quit();
			}));


			RegisterEvent("NEW_CHAT_MESSAGE", new Action<string>((msg)=> {
				// When not a networked client, chat is handled locally: a leading "/" runs a slash
				// command and echoes its result, and any other text is spoken and echoed as "name
				// : msg". A client hands the text to chatNet and echoes nothing here.
				if(ENet.i.IsClient == false)
				{
					if(msg.StartsWith("/"))
					{
						string retMsg = SlashCommands.ProcessCommand( msg, EGame.i.getLocalPlayer() );

						v.TriggerEvent("NEW_CHAT_MESSAGE", retMsg);
					}
					else
					{
						EGame.i.getLocalPlayer().Chat.Speak(msg);
						v.TriggerEvent("NEW_CHAT_MESSAGE", EGame.i.getLocalPlayer().name + " : " + msg);
					}
				}
				else
				{
					ENet.i.chatNet.Speak(EGame.i.getLocalPlayer(), msg);
				}
			}));

			RegisterEvent("TEXT_FOCUS",  new Action<string, string>((type, id)=>{
				FocusType = type;
				FocusID = id;
			}));

			RegisterEvent("CONNECT_TO_LOCAL",  new Action<string>((host)=>{
				// Parses an optional port: "myhost:7777" gives host "myhost" and port 7777.
				// "myhost:abc" or no colon keeps 1337. Parts after a second colon are ignored.
				int port = 1337;
				if(host.Contains(":"))
				{
					string[] split = host.Split(':');
					host = split[0];
					if(!Int32.TryParse(split[1], out port))
					{
						port = 1337;
					}
				}
				ENet.i.ConnectServer(host, port);
				LoadingUI.Open();

			}));


			RegisterEvent("DISCONNECT",  new System.Action(()=>{
				ENet.i.stop();
			}));

			RegisterEvent("OPEN_URL",  new Action<string>((url)=>{
				Application.OpenURL(url);
			}));

			RegisterEvent("GET_CURRENT_SETTINGS",  new Func<SettingsInfo>(()=>{
				return EGame.i.getSettings().GetSettings();
			}));

			RegisterEvent("SAVE_SETTINGS",  new Action<SettingsInfo>((settings)=>{
				Settings curSettings = EGame.i.getSettings();

				// The old toolbar flag must be read before SetSettings overwrites it. The toolbar
				// is told only when the flag changed and a local player exists.
				bool toolbarSettingChanged = !(settings.toolbarInInventory == curSettings.toolbarInInventory);

				curSettings.SetSettings(settings);

				if(toolbarSettingChanged && EGame.i.getLocalPlayer() != null)
				{
					EGame.i.getLocalPlayer().Container.toolbar.ToolbarSettingsChanged(settings.toolbarInInventory);
				}

			}));

			RegisterEvent("SEND_TICKET",  new Action<string, string, string>((email, title, body)=>{
				SupportTicket ticket = new SupportTicket();
				ticket.email = email;
				ticket.title = title;
				ticket.body = body;

				// The send callback ignores the response.
				Logmister.SendTicket(ticket, new OnTicketSend((string response) => {
				}));
			}));

			RegisterEvent("EMPTY_TRASH",  new System.Action(()=>{
				EGame.i.getLocalPlayer().trashItem.Empty(true);

			}));


			RegisterEvent("EXIT_TO_MENU", new System.Action(()=>{
				// Passes true to ExitToMainMenu when not a networked client; a client also stops
				// networking afterwards.
				EGame.i.ExitToMainMenu(!ENet.i.IsClient);
				if(ENet.i.IsClient)
				{
					ENet.i.stop();
				}
			}));

			RegisterEvent("GET_SECONDS_UNTIL_PATCH",  new Func<float>(()=>{
				// Seconds from local now to patchTime; the value becomes negative once that time
				// has passed.
				return (float)(patchTime - DateTime.Now).TotalSeconds;
			}));

			// Pushes every stat category to the page. The kit count and toolbar refresh need a
			// local player and are skipped without one, while the remaining sends always run.
			RegisterEvent("GET_ALL_STATS", new System.Action(()=>{


				if(EGame.i.getLocalPlayer() != null)
				{
					StatsUIAPI.SendKitCount( (int)EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.Kits]);

					EGame.i.getLocalPlayer().Container.toolbar.RefreshSelected(EGame.i.getSettings().toolbarInInventory);
				}
				StatsUIAPI.SendAllCodexes();
				StatsUIAPI.SendAllAttributes();
				StatsUIAPI.SendAllUpgrades();
				StatsUIAPI.SendAllAmmo();
				StatsUIAPI.SendCryorods();
				StatsUIAPI.SendAllKnowledgeSetupInfos();
				StatsUIAPI.SendAllKnowledges();
				ItemClaimAPI.SendList();
            }));
			// Leaves the item in place when the slot is empty, when the slot is a toolbar slot,
			// when the item is marked noDrop, when the alternate world forbids drops, or when the
			// tile under the mouse has a visible foreground. Otherwise it asks for confirmation.
			RegisterEvent("DROP_ITEM", new Action<string>((itemSlotID) =>
            {

                ItemSlot itemSlot = ItemSlot.GetSlot(itemSlotID);

				// No point in dropping air in the game world!
				if( itemSlot.Item.isEmpty() )
				{
					return;
				}

				// Toolbar slots never drop into the world; the slot is only cleared when the
				// toolbar is not kept in the inventory.
				if(itemSlot.SlotType == SlotType.Toolbar)
				{
					if(EGame.i.getSettings().toolbarInInventory == false)
					{
						itemSlot.Item.Empty(true);
					}
					
					return;
				}
				if(itemSlot.Item.getTangibleData().noDrop == true)
				{
					return;
				}
				// The mouse position is captured now and used again when the dialog is answered
				// later.
				Vector2 pos = gc.system.WorldMousePosition;

				if(EGame.i.getLocalPlayer().EOSWorld != null && EGame.i.getLocalPlayer().EOSWorld is EdgeAlternateWorld && (EGame.i.getLocalPlayer().EOSWorld as EdgeAlternateWorld).allowDropItems == false)
				{
					return;
				}
				if(EGame.i.getLocalPlayer().EOSWorld != null)
				{
					// The (int) casts truncate toward zero, so 3.9 checks tile 3.
					TerrainType type = EGame.i.getLocalPlayer().EOSWorld.GetForeground( (int)pos.x, (int)pos.y );
					if(TileRules.IsVisible(type))
					{
						return;
					}
				}

                PopupDialogUI.Open(new PopupDialog()
                {
                    title = "Drop Item?",
                    body = "Are you sure you want to drop " + itemSlot.Item.Name + " and destroy " + itemSlot.Item.Charges,
                    buttons = new string[]{"yes", "no"},
                    onDialogEvent = (int buttonIndex) =>
                    {
                        // Index 0 is "yes": a copy of the item goes to the world through the
                        // network on a client, or is created directly otherwise, and then the slot
                        // is emptied. Any other answer just refreshes the slot icon.
                        if (buttonIndex == 0) // Yes
                        {
                            // Create new item at location
                            if (gc.net.IsClient)
                                EGame.i.getLocalPlayer().Network.DropItem(pos.x, pos.y, itemSlot.Item.Copy());
                            else
                                WorldItem.CreateWorldItem(pos.x, pos.y, EGame.i.getLocalPlayer().EOSWorld, itemSlot.Item.Copy());

                            // Empty out item
                            itemSlot.Item.Empty(true);
                        }
						else
						{
							itemSlot.RefreshIcon();
						}
                    }
                });
			}));
			RegisterEvent("GET_INVENTORY_SLOT_COUNT",  new Func<int>(()=>{
				return SlotInfo.inventorySlots.Length;
			}));

			RegisterEvent("GET_INVENTORY_SIZE_AMOUNT",  new Func<int>(()=>{
				if(EGame.i.getLocalPlayer() == null)
					return 0;

				return (int)EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.InventorySize];
			}));


			RegisterEvent("TOGGLE_HOVER_HELMET", new System.Action(()=>{
				if(EGame.i.getLocalPlayer() == null)
					return;

				EGame.i.getLocalPlayer().SetHelmetVisible(!EGame.i.getLocalPlayer().showHelmet);
			}));

			// The index argument is not used; every reward is claimed.
			RegisterEvent("CLAIM_ITEM_REWARD", new Action<int>((index)=>{
				if(EGame.i.getLocalPlayer() == null)
					return;
				EGame.i.getLocalPlayer().Container.ClaimAllRewards();
			}));

			RegisterEvent("OPEN_WORLD_STORAGE", new Action<string>((worldName)=>{
				if(Application.isEditor)
				{
					PopupDialogUI.QuickConfirm("ERROR", "To open world save files in Windows explorer, build the game for a standalone machine. If you'd like, you can manually open the save folders.", "OK", null);
					return;
				}

				// "worlds/" is appended directly, so this path must already end with a separator.
				string worldStorageFolder = gc.system.appDataPath;


				try
				{
					// Opens the worlds folder with arguments that ask the shell to select the
					// named world. Any failure is logged and no popup appears.
					System.Diagnostics.Process.Start(worldStorageFolder + "worlds/", "/root,/select," + worldName);
					PopupDialogUI.QuickConfirm("Success", "Opened World Folder in file explorer!", "OK", null);
				}catch(Exception e)
				{
					UnityEngine.Debug.LogError("Unable to open world folder " + worldStorageFolder + "worlds/: " +  e + " \nif there are any suggestions on this, please tell us.");
				}
			}));


			// Works as an upsert by nickname: the first entry with a matching nickname gets the
			// new address, otherwise a new entry is appended. Settings are saved in both cases.
			RegisterEvent("SAVE_SERVER_INFO", new Action<string, string>((ip, servername)=>{

				if(EGame.i == null || EGame.i.getSettings() == null || EGame.i.getSettings().serverSaves == null)
					return;

				bool addNew = true;
				for(int i = 0; i < EGame.i.getSettings().serverSaves.Count; i ++)
				{
					if(EGame.i.getSettings().serverSaves[i].nickname == servername)
					{
						EGame.i.getSettings().serverSaves[i].address = ip;
						addNew = false;
						break;
					}
				}
				if(addNew)
				{
					ServerSave save = new ServerSave();
					save.address = ip;
					save.nickname = servername;

					EGame.i.getSettings().serverSaves.Add(save);
				}

				EGame.i.saveSettings();
			}));


			// Matches are collected first and removed afterwards, so the list is not changed
			// during the indexed scan. Every entry with that nickname is removed.
			RegisterEvent("DELETE_SERVER_INFO", new Action<string>((servername)=>{

				if(EGame.i == null || EGame.i.getSettings() == null || EGame.i.getSettings().serverSaves == null)
					return;

				List<ServerSave> removeServers = new List<ServerSave>();

				for(int i = 0; i < EGame.i.getSettings().serverSaves.Count; i ++)
				{
					if(EGame.i.getSettings().serverSaves[i].nickname == servername)
					{
						removeServers.Add( EGame.i.getSettings().serverSaves[i] );
					}
				}

				for(int i = 0; i < removeServers.Count; i ++)
				{
					EGame.i.getSettings().serverSaves.Remove(removeServers[i]);
				}

				EGame.i.saveSettings();
			}));


			// Returns a copy of the saved servers, or null when the game or the list is missing.
			RegisterEvent("RETRIEVE_SERVER_INFO", new Func<ServerSave[]>(()=>{
				return EGame.i != null && EGame.i.getSettings().serverSaves != null ? EGame.i.getSettings().serverSaves.ToArray() : null;
			}));


			RegisterEvent("REVEAL_STEAM_BETA_INSTRUCTIONS", new System.Action(()=>{
				Application.OpenURL("http://www.studio.example");
			}));

			RegisterEvent("REVEAL_WEBSITE", new System.Action(()=>{
				Application.OpenURL("http://www.studio.example");
			}));

			RegisterEvent("QUEST_UI_MESSAGE", new Action<string>(OnQuestUIMessage));

			// After the core handlers, each feature module binds its own page interface.
			WorldSaveUIAPI.Bind();
			AvatarSaveUIAPI.Bind();
			VehicleUIAPI.Bind();
			CraftUIAPI.Bind();
			StatsUIAPI.Bind();
			TaskUIAPI.Bind();
			StatusEffectUIAPI.Bind();
			BannerTextUIAPI.Bind();
			ItemSlot.Bind();
			ChestUIAPI.Bind();
			BurstTextUIAPI.Bind();
			PlaceableUIAPI.Bind();
			KeyMapper.Bind();
			PopupDialogUI.Bind();
			PIOSAPI.Bind();
			ConversationUIAPI.Bind();
			MapUIAPI.Bind();
			ItemClaimAPI.Bind();
			SocialUIAPI.Bind();
			PartyUIAPI.Bind();
			HackingGameUIAPI.Bind();
			
		}

	}

	/// <summary>
	/// Deferred to ThreadEvents.Main and dropped if the page is not bound by then.
	/// </summary>
	public static void UpdateInventoryFull(bool full)
	{
		ThreadEvents.Main(new onCallback (()=>{
			if(v != null)
			{
				v.TriggerEvent("INVENTORY_FULL", full);
			}
			
		}));

	}
	
	public static void PopupVideo(string name)
	{
		ThreadEvents.Main(new onCallback(()=>{
			if(v != null)
			{
				v.TriggerEvent("POPUP_VIDEO", name);
			}
		}));
	}


	public static void Connected()
	{
		ThreadEvents.Main(new onCallback (()=>{
			if(v != null)
			{
				v.TriggerEvent("CONNECT_TO_LOCAL");
			}
		}));
	}

	/// <summary>
	/// Burst text is updated only outside the main menu world.
	/// </summary>
	public static void OnDraw()
	{
		if(EGame.i.getMainMenuWorld() != EGame.i.currentWorld)
			BurstTextUIAPI.UpdateBurstText();
	}
	
	/// <summary>
	/// Converts the mouse to normalized view coordinates, flipping y because Unity's mouse origin
	/// is bottom-left. Example: mouse.x 200 on a view 800 wide gives x 0.25 before the camera ratio
	/// scaling. The page is only queried when both values lie in [0,1].
	/// </summary>
	public static void OnUpdate()
	{
		Coherent.UI.View view = i.m_View.View;

		if(view != null)
		{
			float x = Input.mousePosition.x / i.m_View.Width;
			float y = 1.0f - (Input.mousePosition.y / i.m_View.Height);

			x *= i.m_View.WidthToCamWidthRatio( ((Component)i.m_View).GetComponent<Camera>().pixelWidth);
			y = (1 - (1-y) * i.m_View.HeightToCamHeightRatio( ((Component)i.m_View).GetComponent<Camera>().pixelHeight));

			if(x >= 0 && x <= 1 && y >= 0 && y <= 1)
			{
				view.IssueMouseOnUIQuery(x, y);
				view.FetchMouseOnUIQuery();
			}
		}




		MapUIAPI.UpdateView();


		// Hotkeys work only outside the main menu world and when no text field has focus. Several
		// can fire in one frame, each sending its own OPEN_PANEL.
		if(EGame.i.getMainMenuWorld() != EGame.i.currentWorld && !IsTextFieldFocused())
		{
			if (EGame.i.keyMapper.IsPressed(KeyActions.OPEN_TASK_LOG))
			{
				v.TriggerEvent("OPEN_PANEL", "tasks");
			}
			if (EGame.i.keyMapper.IsPressed(KeyActions.CLOSE_ALL_WINDOWS))
			{
				v.TriggerEvent("OPEN_PANEL", "menu");
			}
			if (EGame.i.keyMapper.IsPressed(KeyActions.OPEN_MAP))
			{
				v.TriggerEvent("OPEN_PANEL", "transport");
			}
			if (EGame.i.keyMapper.IsPressed(KeyActions.OPEN_CHARACTER_PANEL))
			{
				v.TriggerEvent("OPEN_PANEL", "upgrade");
			}
			if (EGame.i.keyMapper.IsPressed("social window"))
			{
				v.TriggerEvent("OPEN_PANEL", "social");
			}
			if (EGame.i.keyMapper.IsPressed(KeyActions.OPEN_ENHANCEMENTS))
			{
				v.TriggerEvent("OPEN_PANEL", "knowledge");
			}
			if (EGame.i.keyMapper.IsPressed(KeyActions.OPEN_CRAFT))
			{
				v.TriggerEvent("OPEN_PANEL", "craft");
			}
			if (EGame.i.keyMapper.IsPressed(KeyActions.OPEN_INVENTORY))
			{
				v.TriggerEvent("OPEN_PANEL", "inventory");
			}
			if (EGame.i.keyMapper.IsPressed(KeyActions.PIOS_MODE))
			{
				// These returns leave OnUpdate entirely, so the later key checks and the three
				// module updates are skipped for that frame.
				if(EGame.i.getLocalPlayer() == null)
					return;

				if(EGame.i.getLocalPlayer().currentWorld is EdgeAlternateWorld && !(EGame.i.getLocalPlayer().currentWorld as EdgeAlternateWorld).worldData.allowPIOS)
				{
					return;
				}

				// The kit panel opens only while the player's velocity is exactly zero.
				if(EGame.i.getLocalPlayer().vel == Vector2.zero)
				{
					v.TriggerEvent("OPEN_PANEL", "kit");
				}
			}
			if (EGame.i.keyMapper.IsPressed(KeyActions.OPEN_OPTIONS))
			{
				v.TriggerEvent("OPEN_PANEL", "pause");
			}
		}

		PIOSAPI.OnUpdate();
		StatsUIAPI.OnUpdate();
		HackingGameUIAPI.OnUpdate();
	}

	/// <summary>
	/// Binds on the current live view and records the handle so reload can remove it; the view must
	/// already exist.
	/// </summary>
	public static BoundEventHandle RegisterEvent(string evtName, Delegate action)
	{
		BoundEventHandle handle = i.m_View.View.BindCall(evtName, action);
		i.boundHandles.Add(handle);
		return handle;
	}

	/// <summary>
	/// Drops the handle from the reload list and unbinds it from the view.
	/// </summary>
	public static void UnregisterEvent(BoundEventHandle handle)
	{
		i.boundHandles.Remove(handle);
		i.m_View.View.UnbindCall(handle);
	}

	public static bool IsMouseInUI()
	{
		// Returns false rather than throwing when the manager, component or view is not set up
		// yet.
		if( i == null || i.m_View == null || i.m_View.View == null )
			return false;

		return i.m_View.View.IsMouseOnView();
	}

	public static bool IsTextFieldFocused()
	{
		// Exact, case-sensitive match against the focus types the page reports.
		return FocusType == "textarea" || FocusType == "input" || FocusType == "contenteditable";
	}

	/// <summary>
	/// Both values are captured by the queued callback and sent as one BossBarInfo.
	/// </summary>
	public static void UpdateBossBar(string name, int currentHealth, int maxHealth)
	{
		ThreadEvents.Main(new onCallback (()=>{
			v.TriggerEvent("BOSS_HEALTH_CHANGE", new BossBarInfo(){
				name = name,
				currentHealth = currentHealth,
				maxHealth = maxHealth
			});
		}));

	}

	public static void ClearBossBar()
	{
		ThreadEvents.Main(new onCallback (()=>{
			// An empty BossBarInfo is the signal that clears the bar.
			v.TriggerEvent("BOSS_HEALTH_CHANGE", new BossBarInfo(){ });
		}));
	}



	/// <summary>
	/// Nothing is sent while the page is unbound. The placeable is identified by hashing its first
	/// area tile, with coordinates cast to ushort. The hash is computed on the caller's thread and
	/// only the trigger is deferred.
	/// </summary>
	public static void SendPlaceableMessage(Placeable placeable, params object[] message)
	{
		if(v == null)
		{
			return;
		}

		int placeableID = EdgeWorld.GetPointHash( (ushort)placeable.area[0].x, (ushort)placeable.area[0].y);

		ThreadEvents.Main(new onCallback (()=>{
			v.TriggerEvent("NON_HARDCODED_MESSAGE", placeableID, message);
		}));
	}

	public static void ChatPrint(string message)
	{

		ThreadEvents.Main(new onCallback (()=>{
			v.TriggerEvent("NEW_CHAT_MESSAGE", message);
		}));
	}

	public static void UpdateCamera(float left, float top)
	{
		cameraOffset = new Vector2(left, top);

		ThreadEvents.Main(new onCallback (()=>{
			v.TriggerEvent("SET_OFFSET", left, top);
		}));
	}

	/// <summary>
	/// Pairs inventory index i with SlotInfo.inventorySlots[i] and stops at the shorter of the two;
	/// for example, 40 items and 30 slots fill only the first 30. Each game slot may map to several
	/// UI slots, and all of them get the same sack and item.
	/// </summary>
	public static void SetupLocalInventory(PlayerEntity player)
	{
		for(int i = 0; i < player.Container.inventory.Count; i ++)
		{
			if(i >= SlotInfo.inventorySlots.Length)
				break;

			GameSlot slot = SlotInfo.inventorySlots[i];
			List<ItemSlot> slots = ItemSlot.GetSlots( slot );
			if(slots == null)
				continue;

			Item item = player.Container.inventory[i];
			foreach(ItemSlot uiSlot in slots)
			{
				uiSlot.sack = player.Container.inventory;
				uiSlot.SetItem(item);
			}


		}
	}

	/// <summary>
	/// Unlike most senders here, this triggers directly on the calling thread with no deferral.
	/// </summary>
	public static void SendCurrentInventory(int amount)
	{
		if(v != null)
		{
			v.TriggerEvent("GET_INVENTORY_SIZE_AMOUNT", amount);
		}

	}

	/// <summary>
	/// Returns early on a server. Otherwise it fills the inventory, gear, toolbar, craft and trash
	/// slots, sends active effects, vitals, quests and billboard listings, then subscribes page
	/// updates to the player's change events. Each call adds another set of subscriptions.
	/// </summary>
	public static void OnLocalPlayerReady(PlayerEntity player)
	{
		if(Environment.CommandLine.Contains("server"))
		{
			return;
		}
		SocialUIAPI.AllPlayers();
		SetupLocalInventory(player);



		player.Container.rewards.UpdateUI();


		for(int i = 0; i < SlotInfo.gearSlots.Length; i ++)
		{
			GameSlot slot = SlotInfo.gearSlots[i];
			List<ItemSlot> slots = ItemSlot.GetSlots( slot );
			if(slots == null)
				continue;

			Item item = player.Container.gear[i];
			foreach(ItemSlot uiSlot in slots)
			{
				uiSlot.sack = player.Container.gear;
				uiSlot.SetItem(item);
			}


		}

		for(int i = 0; i < SlotInfo.toolbarSlots.Length; i ++)
		{
			GameSlot slot = SlotInfo.toolbarSlots[i];
			List<ItemSlot> slots = ItemSlot.GetSlots( slot );
			if(slots == null)
				continue;

			Item item = player.Container.toolbar[i];

			foreach(ItemSlot uiSlot in slots)
			{
				
				uiSlot.sack = player.Container.toolbar;
				uiSlot.SetItem(item);
				// An item with zero charges is drawn at half alpha.
				uiSlot.halfAlpha = item.Charges == 0;
				uiSlot.RefreshIcon();
				

			}
			// Runs once per toolbar slot inside the loop, always with the current settings flag.
			player.Container.toolbar.ToolbarSettingsChanged(EGame.i.getSettings().toolbarInInventory);

		}


		for(int i = 0; i < SlotInfo.craftSlots.Length; i ++)
		{
			GameSlot slot = SlotInfo.craftSlots[i];
			List<ItemSlot> slots = ItemSlot.GetSlots( slot );
			if(slots == null)
				continue;

			Item item = player.Container.craftHopper[i];
			foreach(ItemSlot uiSlot in slots)
			{
				uiSlot.sack = player.Container.craftHopper;
				uiSlot.SetItem(item);

				// Craft slots validate transfers through CraftUIAPI.ValidateSlot.
				uiSlot.validTransfer = new ValidTransfer(CraftUIAPI.ValidateSlot);
			}


		}

		List<ItemSlot> trashSlots = ItemSlot.GetSlots( GameSlot.Trash );
		if(trashSlots != null)
		{
			foreach(ItemSlot uiSlot in trashSlots)
			{
				uiSlot.SetItem(player.trashItem);
				
			}
		}
		List<StatusEffect> effects = player.statusEffects.getAllActiveEffects();
		foreach(StatusEffect effect in effects)
		{
			StatusEffectUIAPI.AddStatusEffect(effect);
		}
		
		
		StatsUIAPI.SendHealthChange(player.health, player.maxHealth);
		StatsUIAPI.SendEnergyChange(player.energy, player.maxEnergy);
		StatsUIAPI.SendShieldChange(player.shield, player.maxShield);

		foreach(Quest quest in player.Stats.quests.activeQuests)
		{
			TaskUIAPI.OnQuestEvent(QuestEventType.Added, quest);
		}

		QuestListingInfo[] listings = player.Container.billboard.GetQuestListings();
		foreach(QuestListingInfo listing in listings)
		{
			TaskUIAPI.OnBillboardEvent(BillboardEvent.Added, listing);
		}


		player.Stats.attributes.onChanged += (PlayerAttribute attribute, float oldValue, float newValue) => {
			StatsUIAPI.SendAttrChange(attribute, player.Stats.attributes.Get(attribute));
		};
		player.Stats.research.onChange += (KnowledgeCategory category, uint newXPAmount, bool rankChange) => {

			StatsUIAPI.SendKnowledgeChange(category);
		};
		player.Stats.upgradeSet.onUpgrade += (UpgradeSet upgrades, PlayerUpgrade changed) => {StatsUIAPI.SendUpgradeChange(changed);};
		player.Container.ammoCache.onAmmoChange += (AmmoType ammoType, int current, int max) => {StatsUIAPI.SendAmmoChange(ammoType);};


		player.statusEffects.onStatusEffectUpdated += StatusEffectUIAPI.onStatusEffectUpdated;
		// The selection is reset to slot 0 only on first setup, so a reload keeps the player's
		// choice.
		if(!reloaded)
		{
			player.Container.toolbar.SetSelectedSlot(0);
		}
		player.Stats.quests.onQuestEvent += TaskUIAPI.OnQuestEvent;
		player.Stats.codex.onChange += StatsUIAPI.OnCodexChange;
		player.Container.toolbar.RefreshSelected(true);

		// After a reload the page also gets START_GAME; GET_ALL_STATS is always queued at the end.
		if(reloaded)
		{
			ThreadEvents.Main(new onCallback (()=>{
				v.TriggerEvent("START_GAME");
			}));
		}
		ThreadEvents.Main(new onCallback (()=>{
			v.TriggerEvent("GET_ALL_STATS");
		}));
	}

	/// <summary>
	/// Builds "#RRGGBB" from uppercase two-digit hex values and drops alpha. Example: (255,128,0)
	/// gives "#FF8000".
	/// </summary>
	public static string HexConverter(Color32 c)
	{
		return "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
	}

	/// <summary>
	/// Maps a fixed set of page messages to quest events. ActivatedEntity serves as the no-match
	/// value, so unknown messages are ignored. A client forwards the event over the network;
	/// otherwise it goes straight to the local quest tracker.
	/// </summary>
	private static void OnQuestUIMessage(string msg)
	{
		if(EGame.i.getLocalPlayer() == null)
			return;

		QuestGameEvent eventType = QuestGameEvent.ActivatedEntity;
		switch (msg)
		{
			case "character window":
				eventType = QuestGameEvent.UIOpenCharacter;
				break;
			case "upgrade station":
				eventType = QuestGameEvent.UIOpenCrafting;
				break;
			case "show map":
				eventType = QuestGameEvent.UIOpenBuilboard;
				break;
			case "knowledge":
				eventType = QuestGameEvent.UIOpenKnowledges;
				break;
			case "ui_zoom":
				eventType = QuestGameEvent.UIZoomChanged;
				break;
		}
		if(eventType == QuestGameEvent.ActivatedEntity)
		{
			return;
		}

		if(gc.net.IsClient)
		{
			EGame.i.getLocalPlayer().Network.SendQuestUIEvent(eventType);
		}
		else
		{
			EGame.i.getLocalPlayer().Stats.quests.SendGameEvent(eventType, null);
		}
	}

}
