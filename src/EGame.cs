/*
 * Runs the game's top-level lifecycle as a singleton. init registers entity classes, creates the
 * save folders, loads settings, starts loading the tangible database and builds a stack of camera
 * layers that each render into their own screen-sized texture. When the tangibles are ready,
 * OnTangibleReady builds the script factories, then loads the limbo world, then the main menu
 * world, then runs the Steam checks, each step inside the previous step's callback. CreateWorld
 * and LoadWorld refill the shared overWorldTiles buffer, build the overworld (world id 3) on the
 * generation thread and finish in OnGameWorldReady, which spawns the local player at a cryopod.
 * SaveWorld, ExitToMainMenu and onQuit write the avatar and world saves, and draw composites every
 * camera texture onto the UI camera each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Jurassic;
using Jurassic.Library;
using LibNoise;

public partial class EGame : Game
{
	//world gen
	const int worldWidth  = 2000;
	/// <summary>
	/// Size of the overworld tile buffer: it is indexed [row, col], so the first dimension is the
	/// 8000-row height and the second is the 2000-column width, 16,000,000 tiles in all.
	/// </summary>
	const int worldHeight = 8000;
	/// <summary>
	/// Global access point, set in init and cleared at the end of onQuit.
	/// </summary>
	public static EGame i;
	/// <summary>
	/// Reused by every world create and load: each pass resets all its tiles before the overworld
	/// is built from it.
	/// </summary>
	private Tile[,] overWorldTiles;

	// worlds
	private World limbo;
	private World mainMenuWorld;
	private EdgeOverworld overWorld;

	// saves
	private Settings settings;
	/// <summary>
	/// Returns null both before a world has been created or loaded and after ExitToMainMenu clears
	/// worldSave.
	/// </summary>
	public string GameSaveName { get { if (worldSave == null) return null; else return worldSave.name; } }
	/// <summary>
	/// When null, SaveWorld, ExitToMainMenu and onQuit skip writing the world file.
	/// </summary>
	private WorldSave worldSave;
	/// <summary>
	/// Set by SetAvatarSave, CreateNewAvatar or LoadAvatarSave; a null value skips the avatar half
	/// of every save path.
	/// </summary>
	private AvatarSave avatarSave;

	// databases
	private TangibleDatabase tangibleDatabase;
	/// <summary>
	/// Built in OnTangibleReady, so every getter below returns null until the tangible database has
	/// finished loading.
	/// </summary>
	private Factory<string, Conversation>            dialogFactory;
	private Factory<string,StatusEffect>             effectFactory;
	private Factory<string,AlternateWorldGenerator>  worldGeneratorFactory;
	private Factory<string,Action>                   actionFactory;
	private Factory<string,Tool>					 toolFactory;
	private Factory<string,Pack> 			         packFactory;
	private Factory<string,RiftBehaviour>            riftFactory;
	private Factory<string,WorldEventScript>         worldEventFactory;
	private Factory<string, QuestScript> questScripts;
	private Factory<string, DungeonScript> dungeonScripts;
	private Factory<string, PredefinedEventStageScript> predefinedEventScripts;
	private Factory<string, PredefinedEventStageConditional> predefinedEventConditional;
	/// <summary>
	/// Entity-specific factories, also created in OnTangibleReady.
	/// </summary>
	private DeployableFactory deployableFactory;
	private DroneFactory      droneFactory;
	private PlaceableFactory  placeableFactory;
	private CreatureFactory   creatureFactory;
	private HolopetFactory    holopetFactory;
	private VehicleFactory    vehicleFactory;
	private NPCFactory        npcFactory;
	/// <summary>
	/// Replaced with a fresh instance on each world create or load when running offline or as
	/// server; GetPod and GetMasterPod search it.
	/// </summary>
	private UniversalPlaceables universalPlaceables;
	private ToolComponentFactory toolComponentFactory;

	// app scripts
	private AlternateWorldManager worldManager;

	// script engine
	public ScriptEngine javaEngine;

	// player
	public bool showSky;
	/// <summary>
	/// Toggled with F8 by developer-access users; gates the lighting passes in draw.
	/// </summary>
	public bool showLighting;
	/// <summary>
	/// Index into players of the slot owned by this machine; getLocalPlayer and setLocalPlayer both
	/// read and write only that slot.
	/// </summary>
	private int localPlayerID;
	private PlayerEntity[] players;

	// audio
	public PressureSound music;
	/// <summary>
	/// Set to loop fully in init and muted in update while the main menu world is current.
	/// </summary>
	public PressureSound ambience;

	// item defines
	public SingletonSet<string, ItemDefine> itemDefines;

	// session timer
	private Timer sessionValidateTimer;
	/// <summary>
	/// Copied from BuildSettings.settings in init, after BuildSettings.Load.
	/// </summary>
	public BuildSettings buildSettings;

	// puppet error
	public bool puppetError = false;

	// debug
	public bool showBaseGrid = false;
	/// <summary>
	/// Debug flags, exposed publicly for other code to read.
	/// </summary>
	public bool showPlaceableArea = false;
	/// <summary>
	/// Private debug flag kept with the ones above.
	/// </summary>
	private bool toggleDebug = false;

	// keep track of this positions between world transitions
	public Vector2 lastOverworldPosition;

	// team settings
	public ulong steamID;

	// pax workaround
	private bool paxWorkaround = false;

	// demo mode
	public bool demoDungeonRespawn = false;

	// master cryo pod
	private Cryopod masterPod;

	// keybinding storage
	public KeyMapper keyMapper;

	// auto save timer
	private Timer autoSaveTimer = new Timer(10f);

	// camera textures
	private RenderTexture lightingColorTexture;
	/// <summary>
	/// Each texture below is filled by one camera layer made in init and read back as a material
	/// texture in draw.
	/// </summary>
	private RenderTexture lightingTexture;
	private RenderTexture skyTexture;
	private RenderTexture defaultTexture;
	private RenderTexture overlayTexture;
	/// <summary>
	/// Post effect on the UI camera, set up in init with overlay blending at half intensity and no
	/// texture.
	/// </summary>
	public ScreenOverlay screenOverlay;

	// finale camera textures
	private RenderTexture backgroundTexture;
	/// <summary>
	/// Extra layers behind and in front of the default camera, composited in draw.
	/// </summary>
	private RenderTexture foregroundTexture;
	/// <summary>
	/// The materials below are created lazily on the first UICamera draw, not in init.
	/// </summary>
	private Material backgroundMat;
	private Material foregroundMat;
	private Material defaultLightMat;
	private Material backgroundLightMat;
	/// <summary>
	/// The three light materials get their red channel reset every Light Override draw: 0.2 for the
	/// background and 1 for default and foreground.
	/// </summary>
	private Material foregroundLightMat;

	// finale lighting
	private Material skyLighting;
	/// <summary>
	/// Copied into the sky lighting material on every Light Override draw.
	/// </summary>
	public Color skyColor = Color.white;

	// event markers
	public EventMarkerRenderer eventMarkerRenderer;

	// since not everything is loaded at once, random methods are broken
	private System.Random random = new System.Random(Guid.NewGuid().GetHashCode());

	// screen materials
	private Camera unityCameraOverlay;
	/// <summary>
	/// Lazily created in draw; lightingMat blends the lighting, colour and layer textures and is
	/// drawn only while showLighting is set.
	/// </summary>
	private Material lightingMat;
	private Material skyMat;
	private Material defaultMat;
	private Material overlayMat;

	/////////////////
	// game object //
	/////////////////
	public override void init ()
	{
		// console
		if (gc.system.HasCommandLineArgument("console") && !gc.system.HasCommandLineArgument("#dedserver"))
		{
			// Opens the console only when "console" is on the command line and "#dedserver" is
			// not.
			ConsoleHandler.Setup();
		}

		// map renderer
		MiniMapRenderer.Setup();

		// words
		SynonymGenerator.Setup();

		// max graphics
		QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1, true);

		//  setup constant views
		TileRules.Setup();

		// The singleton is assigned only here, after the static setups above, so those setups
		// cannot reach EGame.i yet.
		i = this;

		// load build settings
		BuildSettings.Load();

		// Created before OnTangibleReady runs, because Settings.Load there takes the key mapper.
		keyMapper = new KeyMapper();
		buildSettings = BuildSettings.settings;

		// Ensures the saves, avatars and worlds folders exist under the app data path before
		// anything writes to them.
		if(!Directory.Exists(gc.system.appDataPath + "saves"))
			Directory.CreateDirectory(gc.system.appDataPath + "saves");

		if(!Directory.Exists(gc.system.appDataPath + "avatars"))
			Directory.CreateDirectory(gc.system.appDataPath + "avatars");

		if(!Directory.Exists(gc.system.appDataPath + "worlds"))
			Directory.CreateDirectory(gc.system.appDataPath + "worlds");

		// now setup network poperties....
		UnityEngine.Debug.Log("Registering Entity");
		// Maps each entity type id to its class so the entity factory can build the right object
		// when an entity of that type is spawned or arrives from the network.
		entityFactory.RegisterClass(EntityType.Drone,    typeof(Drone));
		entityFactory.RegisterClass(EntityType.Deployable,    typeof(Deployable));
		entityFactory.RegisterClass(EntityType.StasisPlayer,    typeof(StasisPlayer));
		entityFactory.RegisterClass(EntityType.Player,    typeof(PlayerEntity));
		entityFactory.RegisterClass(EntityType.WorldItem, typeof(WorldItem));
		entityFactory.RegisterClass(EntityType.Creature,  typeof(Creature));
		entityFactory.RegisterClass(EntityType.Holopet,   typeof(Holopet));
		entityFactory.RegisterClass(EntityType.NPC,       typeof(NPC));
		entityFactory.RegisterClass(EntityType.Vehicle,   typeof(Vehicle));
		entityFactory.RegisterClass(EntityType.Pawn,	  typeof(Pawn));
		entityFactory.RegisterClass(EntityType.Portal, 	  typeof(Portal));

		UnityEngine.Debug.Log("java setup");
		GlobalHook.Setup (javaEngine);
		UnityEngine.Debug.Log("java scripts");
		// Evaluates a trivial expression and logs the result, as a quick check that the script
		// engine runs.
		UnityEngine.Debug.Log("js eval: " + javaEngine.Evaluate("1+1"));

		// audio
		music = new PressureSound("music");
		ambience = new PressureSound("ambience");
		// Ambience loops fully; music keeps the default loop behaviour.
		ambience.fullLoop = true;

		// load settings
		Settings loadedSettings;
		// Falls back to default settings when settings.dat is missing or fails to load.
		if(!Settings.LoadFromFile(gc.system.appDataPath + "settings.dat", out loadedSettings))
			loadedSettings = new Settings();
		// Reapplies the loaded values through SetSettings; the settings field itself is filled
		// later in OnTangibleReady.
		loadedSettings.SetSettings(loadedSettings.GetSettings());

		UnityEngine.Debug.Log ("Begin game loading (blocking UI)");
		// load tangibles
		itemDefines = new SingletonSet<string, ItemDefine>("ItemDefines");
		tangibleDatabase = new TangibleDatabase();
		// Loading continues in OnTangibleReady once the database calls back; the world and factory
		// setup all waits on that callback.
		tangibleDatabase.loadTangibles(BuildSettings.Tangibles, OnTangibleReady);

		UnityEngine.Debug.Log ("Started network on port: ");

		// server setup
		if(SettingsInitializer.server)
		{
			// Dedicated server setup runs only when the settings initializer marks this process as
			// a server.
			ENet.i.dedicatedSetup();
		}

		// extend the game to support a layered world
		GameObject uiCamera = gc.system.createCameraLayer ("UICamera", 2, typeof(Camera),typeof(FastBloom),typeof(cameraCallback), typeof(ScreenOverlay));
		screenOverlay = uiCamera.GetComponent<ScreenOverlay>();
		screenOverlay.blendMode = ScreenOverlay.OverlayBlendMode.Overlay;
		screenOverlay.texture = null;
		screenOverlay.intensity = 0.5f;

		// default (main)
		GameObject mainCamera = ((Component)gc.system.cameraLayers["Default Camera"]).gameObject;
		// The existing default camera is redirected into a texture too, so nothing renders
		// straight to the screen except what draw composites.
		defaultTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
		mainCamera.GetComponent<Camera>().targetTexture = defaultTexture;
		mainCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		mainCamera.GetComponent<Camera>().backgroundColor = Color.clear;

		// altered
		GameObject backCamera = gc.system.createCameraLayer ("BackCamera", 0, typeof(Camera), typeof(cameraCallback));
		backgroundTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
		backCamera.GetComponent<Camera>().targetTexture = backgroundTexture;
		backCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		backCamera.GetComponent<Camera>().backgroundColor = Color.clear;

		GameObject frontCamera = gc.system.createCameraLayer ("FrontCamera", 1, typeof(Camera), typeof(cameraCallback));
		foregroundTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
		frontCamera.GetComponent<Camera>().targetTexture = foregroundTexture;
		frontCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		frontCamera.GetComponent<Camera>().backgroundColor = Color.clear;

		// lighting
		GameObject lightCamera = gc.system.createCameraLayer ("Light Override", 2, typeof(Camera), typeof(cameraCallback), typeof(Blur));
		lightingTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
		lightCamera.GetComponent<Camera>().targetTexture = lightingTexture;
		lightCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		lightCamera.GetComponent<Camera>().backgroundColor = Color.clear;

		GameObject lightColorCamera = gc.system.createCameraLayer ("Light Color", 2, typeof(Camera), typeof(cameraCallback), typeof(Blur));
		lightingColorTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
		lightColorCamera.GetComponent<Camera>().targetTexture = lightingColorTexture;
		lightColorCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		lightColorCamera.GetComponent<Camera>().backgroundColor = Color.clear;

		GameObject skyCamera = gc.system.createCameraLayer ("SkyCamera", 0, typeof(Camera), typeof(cameraCallback));
		skyTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
		skyCamera.GetComponent<Camera>().targetTexture = skyTexture;
		skyCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		skyCamera.GetComponent<Camera>().backgroundColor = Color.clear;

		GameObject overlayCamera = gc.system.createCameraLayer ("OverlayCamera", 3, typeof(Camera), typeof(cameraCallback));
		overlayTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
		overlayCamera.GetComponent<Camera>().targetTexture = overlayTexture;
		overlayCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		overlayCamera.GetComponent<Camera>().backgroundColor = Color.clear;

		// minimap
		GameObject miniMapCameraLayer = gc.system.createCameraLayer ("MinimapLayer", 4, typeof(Camera));
		// Culling mask 1 << 9 is 512, so the minimap camera renders only objects on layer 9.
		miniMapCameraLayer.GetComponent<Camera>().cullingMask = 1 << 9;
	}

	public void RecordEvent(string eventName)
	{

	}

	public void SetAvatarSave(AvatarSave save)
	{
		avatarSave = save;
	}

	public AvatarSave GetAvatarSave()
	{
		return avatarSave;
	}

	public bool WarpEntity(string placeableTag, Entity entity, EdgeDynamicWorld targetWorld, bool doSlow = true)
	{
		// Looks the tag up in the target world's placeables and warps to that placeable's middle,
		// returning true.
		Placeable placeable = targetWorld.placeableLayer.getPlaceableByTag(placeableTag);
		if (placeable != null)
		{
			WarpEntity(placeable.Middle, entity, targetWorld, false, doSlow);
			return true;
		}
		// pick default spawn point then
		UnityEngine.Debug.LogError("Warp Placeable not found: " + placeableTag);
		// Fallback when the tag is missing: the overworld uses the master cryopod; any other world
		// uses its integer centre, for example a 400 by 200 world gives (200, 100). Returns false
		// in both cases.
		if (targetWorld == overWorld)
			WarpEntity(GetMasterPod().placeable.Middle, entity, targetWorld, false, doSlow);
		else
			WarpEntity(new Vector2(targetWorld.width/2, targetWorld.height/2), entity, targetWorld, doSlow);
		return false;
	}

	public bool WarpEntity(int portalID, Entity entity, EdgeDynamicWorld targetWorld, bool doSlow = true)
	{
		Portal portal = null;
		// Portals are looked up in the overworld's table whatever world is the target.
		if (EGame.i.getOverworld().portals.TryGetValue(portalID, out portal))
		{
			// The player lands 2 units right and 1 up from the portal position.
			WarpEntity(portal.pos + new Vector2(2f, 1f), entity, targetWorld, false, doSlow);
			return true;
		}
		UnityEngine.Debug.LogError("Warp Portal not found: " + portalID);
		if (targetWorld == overWorld)
			WarpEntity(GetMasterPod().placeable.Middle, entity, targetWorld, false, doSlow);
		else
			WarpEntity(new Vector2(targetWorld.width/2, targetWorld.height/2), entity, targetWorld, doSlow);
		return false;
	}

	/// <summary>
	/// Entry point for moving an entity to a position, possibly in another world. Only an
	/// unconnected game moving a player to a different world takes the fade path; every other case
	/// calls _WarpEntity at once.
	/// </summary>
	public void WarpEntity(Vector2 position, Entity entity, World targetWorld, bool doLoading = false, bool doSlow = true) 
	{
		// fade and load the world onscreen if a client receives an advance packet
		if (!gc.net.IsConnected && entity.entityTypeID == EntityType.Player && targetWorld != entity.currentWorld)
		{
			PlayerEntity player = entity as PlayerEntity;

			// If the player's controls are locked, the loading screen opens straight away.
			if (player.Control.IsLocked())
			{
				LoadingUI.Open();
			}

			// Returning to the overworld closes any open dungeon map first.
			if (targetWorld == EGame.i.getOverworld())
			{
				DungeonMapUIAPI.CloseDungeonMap((PlayerEntity)entity);
			}

			// With doSlow, ChangeWorldSlowly runs the warp later from its callback, so the move
			// happens only after the transition finishes.
			if (doSlow)
				player.ChangeWorldSlowly(()=>
				                         {
											 if(doLoading && !gc.net.IsConnected)
											 {
												 LoadingUI.Open();
												 LoadingUI.InfoText = "Loading...";
											 }
					                         _WarpEntity(position, entity, targetWorld, doSlow);
				                         });
			else
				_WarpEntity(position, entity, targetWorld, doSlow);
		}
		else
		{
			_WarpEntity(position, entity, targetWorld, doSlow);
		}
	}


	/// <summary>
	/// Performs the move itself. A null target world does nothing; a null entity sends the game to
	/// the main menu without saving.
	/// </summary>
	public void _WarpEntity(Vector2 position, Entity entity, World targetWorld, bool doSlow = true)
	{
		if (targetWorld == null)
		{
			return;
		}

		if (entity == null)
		{
			ExitToMainMenu(true);
			return;
		}

		// Captured before pos is overwritten, so the overworld position recorded below is where
		// the player stood, not where they are going.
		Vector2 oldPosition = entity.pos;

		// last position of previous time in world
		// set last to position as you may need this for positioning when sent into world
		entity.last = position;
		// Both last and pos are set to the target before ChangeWorld, so the entity enters the new
		// world already at its new position.
		entity.pos = position;

		// The achievement and the overworld position must be read before ChangeWorld, while
		// currentWorld still refers to the world being left.
		if (entity == getLocalPlayer())
		{
			// getting new world achivement
			if (entity.currentWorld is EdgeAlternateWorld && entity.currentWorld != targetWorld)
			{
				string systemName = (entity.currentWorld as EdgeAlternateWorld).systemName;
				CompleteAchivement("GO_TO_" + systemName);
			}

			if (entity.currentWorld == EGame.i.getOverworld())
				this.lastOverworldPosition = oldPosition;
		}

		// move entity to new world if necesary
		if (entity.currentWorld != targetWorld)
		{
			// Players change worlds through PlayerEntity.ChangeWorld, which also takes doSlow;
			// other entities use the base call.
			if (entity.entityTypeID == EntityType.Player)
			{
				((PlayerEntity) entity).ChangeWorld(targetWorld, doSlow);
			}
			else
			{
				entity.ChangeWorld(targetWorld);
			}
		}

		// if this is the local player
		if (entity == getLocalPlayer())
		{
			// update the terrain
			if (targetWorld is EdgeWorld)
			{
				(targetWorld as EdgeWorld).SetTilesDirty();
			}

			// set the current world
			EGame.i.currentWorld = targetWorld;
		}

		if (entity.entityTypeID == EntityType.Player)
		{
			PlayerEntity player = (PlayerEntity) entity;

			// end the grapple
			if (player.grappleState != GrapplingStates.Off)
			{
				player.StopGrapple(false);
				player.grappleState = GrapplingStates.Off;
			}

			// A server pushes the warp through the player's link with the target world id; a
			// client writes position and world id into the player info and sends the update.
			if (gc.net.IsServer)
			{
				player.playerLink.WarpPlayer(position, targetWorld.worldID);
			}
			else if (gc.net.IsClient)
			{
				player.info.position = position;
				player.info.worldID = targetWorld.worldID;
				player.info.SendSubjectUpdated(player);
			} 
			else if (targetWorld.worldID != 1)
			{
				LoadingUI.Close();
			}

		}
	}

	/// <summary>
	/// Checks that every crafting requirement type matches a resource combination some tangible
	/// provides, and logs every mismatch as one error.
	/// </summary>
	private void VerifyCraftingSchems()
	{
		// validation step
		List<TangibleData> tangibles = tangibleDatabase.getTangibles<TangibleData>();
		HashSet<string> toolResources = new HashSet<string>();
		string msg = string.Empty;
		foreach (TangibleData data in tangibles)
		{
			if (data.resourceTypes == null)
				continue;

			try
			{
				// Joins the resource types with commas and adds the full list and each shorter
				// prefix: ["metal","blade","sharp"] adds "metal,blade,sharp", "metal,blade" and
				// "metal".
				string working = string.Empty;

				foreach (string r in data.resourceTypes)
				{
					working = working + r + ",";
				}
				// An empty resourceTypes list leaves working empty, so LastIndexOf returns -1 and
				// Substring throws; the catch reports that tangible.
				working = working.Substring(0, working.LastIndexOf(','));
				
				if (!toolResources.Contains(working)) 
					toolResources.Add(working);
				
				while (working.Contains(","))
				{
					working = working.Substring(0, working.LastIndexOf(','));
					if (!toolResources.Contains(working)) 
						toolResources.Add(working);
				}
			}
			catch(Exception)
			{
				UnityEngine.Debug.LogError("Tangible does not have valid resources set: " + data.guid);
			}
		}

		List<SchematicData> schematics = tangibleDatabase.getTangibles<SchematicData>();
		foreach (SchematicData schem in schematics)
		{
			foreach (CraftRequirement cr in schem.requirements)
			{
				// A requirement is valid only if its type exactly equals one of the collected
				// prefixes.
				if (!toolResources.Contains(cr.type))
					msg +=  "\n" + schem.guid + " requires " + cr.type + " to craft which does not have a known combination tool";
			}
		}

		if (msg != string.Empty)
			UnityEngine.Debug.LogError(msg);
	}

	//////////////////////////
	// tangible ready       //
	//////////////////////////
	private void OnTangibleReady()
	{
		// settings
		settings = Settings.Load(keyMapper);

		// setup factories
		dialogFactory       = new Factory<string, Conversation>(             "Dialog");
		effectFactory       = new Factory<string, StatusEffect>(             "StatusEffects");
		worldGeneratorFactory      = new Factory<string, AlternateWorldGenerator> (     "WorldGenerators");
		actionFactory       = new Factory<string, Action>(                   "Actions");
		toolFactory         = new Factory<string, Tool>(                     "Tools");
		packFactory         = new Factory<string, Pack>(                     "Packs");
		riftFactory 	    = new Factory<string, RiftBehaviour>(              "Rifts");
		worldEventFactory   = new Factory<string, WorldEventScript>(         "WorldEvents");
		questScripts        = new Factory<string, QuestScript>(              "Quests");
		dungeonScripts		= new Factory<string, DungeonScript>(			 "Dungeons");
		predefinedEventScripts = new Factory<string, PredefinedEventStageScript>   ("PredefinedEvents");
		predefinedEventConditional = new Factory<string, PredefinedEventStageConditional>   ("PredefinedEventConditionals");
		
		deployableFactory   = new DeployableFactory();
		droneFactory        = new DroneFactory();
		placeableFactory    = new PlaceableFactory();
		creatureFactory     = new CreatureFactory();
		holopetFactory      = new HolopetFactory();
		vehicleFactory      = new VehicleFactory();
		npcFactory          = new NPCFactory();
		toolComponentFactory=new ToolComponentFactory();

		// Research knowledge is loaded once the database exists.
		Research.LoadKnowledges(getDatabase());

		// create event marker renderer manually
		eventMarkerRenderer = new EventMarkerRenderer();

		////////////////////////
		// now setup the game //
		////////////////////////
		limbo = new World();
		// Fixed world ids: limbo is 1, the main menu 2 and the overworld 3; other code checks
		// these numbers.
		limbo.worldID = 1;
		limbo.name = "Limbo";
		addWorld(limbo);

		// Limbo must finish loading before the main menu world is created, and the main menu
		// before the Steam checks run, so each step sits in the previous step's callback.
		limbo.loadLevel(new WorldSettings(){name="Limbo"}, (World limboWorld, bool successLimbo) =>
		{
			mainMenuWorld = new World();
			mainMenuWorld.worldID = 2;
			mainMenuWorld.name = "MainMenu";
			addWorld(mainMenuWorld);
			
			// The main menu becomes current before its level has loaded.
			currentWorld = mainMenuWorld;
			
			mainMenuWorld.loadLevel(new WorldSettings(){name="MainMenu"}, (World menuWorld, bool successMenu) => {				
				// The rest runs as a message on the main thread rather than inside the load
				// callback.
				ThreadEvents.AddThreadMessage(Threads.Main, (ThreadMessage m)=>{
					
					// setup the manager
					worldManager = new AlternateWorldManager(this);
					
					// load all the game scripts
					try
					{
						// A failure in Customizations.init is logged and loading carries on.
						Customizations.init();
					}
					catch (System.Exception e)
					{
						UnityEngine.Debug.LogError("Customization Load Error: " + e + Environment.StackTrace);
					}


					if (!paxWorkaround)
					{
						LoadingUI.Open();
					}

					// Stays 0 on a server or with the workaround flag, which skips the Steam steps
					// below.
					ulong id = 0;
					if (!SettingsInitializer.server && !paxWorkaround)
					{
						// pupetering check
						if (pupetCheck() != "glxpxtc!pxo!qvao")
							puppetError = true;
						
						// If Steam fails to start, a popup quits the application when confirmed
						// and the rest of this step is skipped.
						if (!SteamAPI.Initialize())
						{
							UnityEngine.Debug.Log("Steam init failed");
							PopupDialogUI.QuickConfirm("Big Error",
							                           "Steam init failed",
							                           "OK",
							                           (int index) => {
								Application.Quit();
							});
							return;
						} 
						id = SteamAPI.CSteam_GetUserSteamID();
						UnityEngine.Debug.Log(id + " " + SteamAPI.CSteam_GetHasDLC(403630)); // defender Id
					}
					// A zero user id on a client shows an error popup and stops here, so the
					// loading screen is not closed and the main menu music is never raised.
					if (id == 0 && !paxWorkaround)
					{
						if (!SettingsInitializer.server && !paxWorkaround)
						{
							UnityEngine.Debug.Log("Steam not running");
							PopupDialogUI.QuickConfirm("Big Error",
							                           "Steam not running",
							                           "OK",
							                           (int index) => {
							});
							return;
						}
					}
					else
					{
						// On success the loading screen closes, a lobby connect on the command
						// line is started, and main menu music pressure is added.
						LoadingUI.Close();

						// steam will joín on use their own thread
						if (gc.system.commandLineOptions.ContainsKey("+connect_lobby"))
						{
							ENet.i.CommandLineJoin();
						}
						UnityEngine.Debug.Log("Build #" + buildSettings.versionNumber + ", " + buildSettings.displayVersion);
						music.AddPressure("main_menu", 10f);
					}
				});
			});
		});
	}

	//////////////////////////
	// UI ready                //
	//////////////////////////
	public void OnUIReady()
	{
		// Applies the settings loaded in OnTangibleReady, so this must run after that callback.
		settings.Apply();

		// if version has changed, reset password/port to default
		if (settings.lastVersionLoaded != BuildSettings.settings.versionNumber)
		{
			if (settings.password == string.Empty || settings.password == null)
			{
				settings.password = "root";
			}
			if (settings.port == 0)
			{
				settings.port = 1337;
			}
			saveSettings();
		}

		// hide preload panel
		UnityEngine.Debug.Log ("Closing unity load panel");
		// The preload panel object is destroyed after a one second delay.
		UnityEngine.Object.Destroy(GameObject.Find("__Load"), 1f);
	}

	// wipe saves
	private void PurgeSaveFolder()
	{
		// deleting all files
		DirectoryInfo directoryInfo = new DirectoryInfo(gc.system.appDataPath);
		foreach(FileInfo file in directoryInfo.GetFiles()) 
		{
			file.Delete(); 
		}
		foreach(DirectoryInfo directory in directoryInfo.GetDirectories()) 
		{
			directory.Delete(true);
		}
	}

	public override void onGUI() 
	{
		// Key releases report their key code; otherwise a held left or right shift is reported on
		// every GUI event.
		if (Event.current.type == EventType.KeyUp) 
		{
			keyMapper.CaptureKey(Event.current.keyCode);
		} 
		else if(UnityEngine.Input.GetKey(KeyCode.LeftShift))
		{
			keyMapper.CaptureKey(KeyCode.LeftShift);
		}
		else if(UnityEngine.Input.GetKey(KeyCode.RightShift))
		{
			keyMapper.CaptureKey(KeyCode.RightShift);
		}
		
		// Developer-only overlays: F9 shows the thread debug GUI, and Y inside a dungeon world
		// lists the dungeon's players and rooms.
		if (SteamAPI.HasDeveloperAccess()) 
		{
			if (Input.GetKey (KeyCode.F9)) 
			{
				ThreadEvents.doDebugGUI();
			}
			else if(Input.GetKey (KeyCode.Y) && currentWorld is EdgeAlternateWorld)
			{
				EdgeAlternateWorld ecw = (currentWorld as EdgeAlternateWorld); 
				
				// A dungeon id of 0 means the world is not a dungeon, so nothing is shown.
				if (ecw.dungeonID != 0)
				{
					Dungeon d = i.getOverworld().dungeonManager.GetDungeon(ecw.dungeonID);
					
					GUILayout.Space(200f);
					
					if (d != null)
					{
						DungeonRoom r = d.getRoom(ecw.roomID);
						
						GUILayout.Label("Dungeon Players: " + d.occupyingPlayers.Count);
						
						// Dumps rooms from room 0, passing the current room along.
						GUILayout.Label(d.DumpRooms(d.getRoom(0), 0, 0, r));
					}
					else
					{
						GUILayout.Label("Dungeon does not exist: " + ecw.dungeonID);
					}
				}
			}
		}

		base.onGUI ();
	}

	// threading for createing ticket so it doesn't block UI responses
	SupportTicket submitTicket;
	/// <summary>
	/// A single pending ticket: CreateTicket stores it and lateUpdate sends it, so the send never
	/// runs inside the caller's UI event.
	/// </summary>
	bool doTicket;
	public void CreateTicket(SupportTicket ticket)
	{
		// While a ticket is pending, further tickets are dropped rather than queued.
		if(doTicket)
		{
			// processing ticket
			return;
		}

		submitTicket = ticket;
		doTicket = true;
	}
	
	// late updatee
	public override void lateUpdate()
	{
		base.lateUpdate();
		
		if (doTicket)
		{
			UnityEngine.Debug.Log("Creating ticket...");
			Logmister.SendTicket(submitTicket, (string result)=>{
				PopupDialogUI.QuickConfirm("Support", result, "OK", null);
			});
			// The flag is cleared as soon as the send starts, so a new ticket can be queued before
			// the result popup appears.
			doTicket = false;
		}
	}
	
	// updates
	public override void update()
	{
		// key mapping input
		keyMapper.Update();

		// steam callbacks
		SteamAPI.RunSteamCallback();
		
		// update ui
		if(!SettingsInitializer.server)
			UIManager.OnUpdate();
		
		// toggle lighting
		if(SteamAPI.HasDeveloperAccess() && Input.GetKeyUp(KeyCode.F8))
		{
			// Toggled on key release, so holding F8 flips it once.
			showLighting = !showLighting;
		}
		
		// update the world manager
		if(worldManager != null)
			worldManager.Update();
		
		// ambient mute out of world
		if(ambience != null)
			ambience.mute = currentWorld == mainMenuWorld;
		
		// music in main menu
		if(currentWorld == mainMenuWorld)
		{
			// Main menu music pressure is topped up every frame the menu world is current.
			if(music != null)
				music.AddPressure("main_menu", 10f);
		}
		
		// world camera update
		if(currentWorld is EdgeWorld)
		{
			// The camera bounds follow the size of the current edge world.
			gc.system.cameraRect.width = (currentWorld as EdgeWorld).width;
			gc.system.cameraRect.height = (currentWorld as EdgeWorld).height;
		}
		
		// world auto save update
		if(autoSaveTimer.expired() && getOverworld() != null && !gc.net.IsClient)
		{
			SaveWorld(false);
			autoSaveTimer.reset();
		}
		
		// audio updates
		if(music != null)
			music.Update();
		if(ambience != null)
			ambience.Update();

		// map renderer
		if (getOverworld() != null)
		{
			// The minimap texture and dungeon manager update only while an overworld exists.
			MiniMapRenderer.ApplyTexture();
			getOverworld().dungeonManager.Update();
		}
		
		base.update();
	}
	
	///////////////////
	// world loading //
	///////////////////
	public void CreateWorld(string name, onCallback onComplete = null)
	{
		// unload everything!
		gc.system.UnloadResources();
		
		// Offline or as server, a fresh universal placeable set is made before generation fills
		// it.
		if (!gc.net.IsConnected || gc.net.IsServer)
		{
			// SetUniversalPlaceables
			EGame.i.SetUniversalPlaceables(new UniversalPlaceables());
		}


		// this is the static overworld tiles
		// is used to store terrain to later give to overworld.
		for (int row = 0; row < worldHeight; row ++)
		{
			for (int col = 0; col < worldWidth; col ++)
			{
				overWorldTiles[row,col].foreground = TerrainType.Empty;
				overWorldTiles[row,col].background = TerrainType.Empty;
				overWorldTiles[row,col].state = TileState.None;
				overWorldTiles[row,col].disabled = false;
			}
		}
		
		// The loading screen stays open until OnGameWorldReady closes it.
		LoadingUI.Open();
		
		// generate terrain
		OverworldGenerator worldGenerator = new OverworldGenerator(tangibleDatabase);
		
		// outposts are generated with a spline algorithm, generate once at load
		worldGenerator.LoadOutposts();
		
		// now start the generation thread
		ThreadEvents.AddThreadMessage(Threads.GENERATION, (ThreadMessage m)=> {	
			
			try
			{			
				// generate the actual world
				worldGenerator.Generate(EGame.i.getDatabase(), -1, "overworld", "world_tileset.png", overWorldTiles, worldWidth, worldHeight, (EdgeDynamicWorldSettings settings) => {
					
					// store an instance of the overworld
					overWorld = new EdgeOverworld("overworld", gc.system.scale, EGame.i.getDatabase());
					// The overworld always takes id 3, which GetMasterPod and GetPod search for.
					overWorld.worldID = 3;
					addWorld(overWorld);
					
					// load the world finish
					overWorld.loadLevel(settings, (World world, bool success) => {				
						// save the world data as the local one
						worldSave = new WorldSave(){name = name, width = worldWidth, height = worldHeight, seed = worldGenerator.RandomSeed};
						
						// store cryo pod
						Placeable pod = overWorld.placeableLayer.GetPlaceables("SimpleCryopod")[0];
						(pod.script as Cryopod).Rods = 0;
						
						// save out world to file
						WorldSave.SaveToFile(worldSave, overWorld);
						
						// spawn main player
						OnGameWorldReady();
						
						if (onComplete != null)
							onComplete();
					});
				}, null);
			}
			catch (System.Exception e)
			{
				PopupDialogUI.QuickConfirm("Load Error",
				                           (e.ToString() + this.ToString()),
				                           "OK",
				                           (int index) => {
					ExitToMainMenu(false);
				});
			}
		});
	}
	
	/// <summary>
	/// Sets up an overworld with cleared terrain and no generation, save load or player spawn, then
	/// calls complete. All of it runs as one main-thread message.
	/// </summary>
	public void CreateEmptyWorld(onCallback complete)
	{
		ThreadEvents.AddThreadMessage(Threads.Main, (ThreadMessage m)=>{	
			
			// unload everything!
			gc.system.UnloadResources();
			
			// this is the static overworld tiles
			// is used to store terrain to later give to overworld.
			for (int row = 0; row < worldHeight; row ++)
			{
				for (int col = 0; col < worldWidth; col ++)
				{
					overWorldTiles[row,col].foreground = TerrainType.Empty;
					overWorldTiles[row,col].background = TerrainType.Empty;
					overWorldTiles[row,col].state = TileState.None;
				}
			}
			
			// store an instance of the overworld
			overWorld = new EdgeOverworld("overworld", gc.system.scale, EGame.i.getDatabase());
			overWorld.worldID = 3;
			
			LoadingUI.Open();
			LoadingUI.InfoText = "Loading Overworld...";
			
			overWorld.loadLevel(new EdgeOverworldSettings() {
				name="overworld", 
				tilesetSheet = "world_tileset.png",
				terrain = overWorldTiles,
				width = worldWidth,
				height = worldHeight
			}, (World world, bool success) => {
				// Terrain is attached and the world registered only after loadLevel reports back.
				overWorld.SetTerrain(overWorldTiles);
				addWorld(overWorld);
				
				complete();
			});
		});
	}
	
	/// <summary>
	/// Rebuilds the overworld from a save file. The world object is made on the calling thread, the
	/// file is read on the generation thread and the level is loaded on the main thread.
	/// </summary>
	public void LoadWorld(string name, onCallback complete = null)
	{
		// unload everything!
		gc.system.UnloadResources();
		
		if (!gc.net.IsConnected || gc.net.IsServer)
		{
			// SetUniversalPlaceables
			EGame.i.SetUniversalPlaceables(new UniversalPlaceables());
		}

		// this is the static overworld tiles
		// is used to store terrain to later give to overworld.
		for (int row = 0; row < worldHeight; row ++)
		{
			for (int col = 0; col < worldWidth; col ++)
			{
				overWorldTiles[row,col].foreground = TerrainType.Empty;
				overWorldTiles[row,col].background = TerrainType.Empty;
				overWorldTiles[row,col].state = TileState.None;
			}
		}

		LoadingUI.Open();

		// store an instance of the overworld
		overWorld = new EdgeOverworld("overworld", gc.system.scale, EGame.i.getDatabase());
		overWorld.worldID = 3;
		
		ThreadEvents.AddThreadMessage(Threads.GENERATION, (ThreadMessage m)=>{	
			
			try
			{
				// The overworld is registered before the file is read, so a failed read still
				// leaves it registered.
				overWorld.SetTerrain(overWorldTiles);
				addWorld(overWorld);
				UnityEngine.Debug.Log("Loading save file...");

				// load world file
				if (!WorldSave.LoadFromFile(name, overWorld, out worldSave))
				{
					LoadingUI.Close();
					
					UnityEngine.Debug.LogError("Existing world load failure: " + name);
					
					PopupDialogUI.QuickConfirm("Load Error",
					                           "Existing world load failure: " + name,
					                           "OK",
					                           null);
					
					return;
				}
				
				UnityEngine.Debug.Log("Loading finished...");
				
				// load the generation
				ThreadEvents.AddThreadMessage(Threads.Main, (ThreadMessage mx)=>{
					
					overWorld.loadLevel(new EdgeOverworldSettings() {
						name = "overworld", 
						tilesetSheet = "world_tileset.png",
						terrain = overWorldTiles,
						width = worldSave.width,
						height = worldSave.height,
						seed = worldSave.seed
					}, (World world, bool success) => {
						UnityEngine.Debug.Log("Correcting terrain for to place game ready...");
						OnGameWorldReady();
						
						if (complete != null)
							complete();
					});
				});
			}
			catch (Exception e)
			{
				PopupDialogUI.QuickConfirm("Load Error",
				                           (e.ToString() + string.Empty),
				                           "OK",
				                           (int index) => {
					ExitToMainMenu(false);
				});
			}
		});
	}

	/// <summary>
	/// Writes the avatar, world, server avatars and alternate worlds on the generation thread. With
	/// loadingUI the player's controls are locked and the loading screen shown until the avatar and
	/// world are written.
	/// </summary>
	public void SaveWorld(bool loadingUI = true)
	{
		if (loadingUI)
			LoadingUI.Open();

		ThreadEvents.AddThreadMessage (Threads.GENERATION, (ThreadMessage msg) => {
			PlayerEntity player = getLocalPlayer ();
			if (player != null) {
				if (loadingUI)
					player.Control.Lock ();

				if (avatarSave != null) {
					// The player copies its state into the save through OnPreSave before the save
					// is written.
					player.OnPreSave (avatarSave);
					AvatarSave.SaveToFile (avatarSave);
				}
			}

			if (worldSave != null)
				WorldSave.SaveToFile (worldSave, overWorld);

			if (loadingUI) {
				LoadingUI.Close ();
				if (player != null)
					player.Control.Unlock ();
			}

			// save server avatars too
			if (gc.net.IsServer) {
				ENet.i.saveAvatars ();
			}

			// save the alternate world
			worldManager.SaveWorlds ();
		});
	}

	/// <summary>
	/// Tears down the current game and returns to the main menu world; with save set, a non-client
	/// writes the avatar and world saves.
	/// </summary>
	public void ExitToMainMenu(bool save = true)
	{
		// if your in the options menu, move out
		if (UIManager.v != null)
		{
			// UI events are raised through the main thread queue.
			ThreadEvents.Main(() => {
				UIManager.v.TriggerEvent ("OnOptionsClose");
            });
		}

		// reset aspect ratio hooking
		gc.system.aspectZoom = true;


		// stop all objects from rendering
		gc.system.UnloadResources();

		// clear curor
		ItemSlot.heldItem.Set (Item.ItemEmpty, false);

		// Clears the cached master pod so the next world searches for its own.
		masterPod = null;
		
		// first take player out of overworld
		PlayerEntity player = getLocalPlayer();
		if (player != null)
		{
			// The player leaves the overworld before the world is removed.
			if (player.Container != null)
				player.OnExit();
		}

		// remove the overworld
		if (EGame.i.getOverworld() != null)
			removeWorld("overworld");

		// set all players
		gc.system.follow = null;
		// Detaches the camera and moves it to a fixed spot away from the world.
		gc.system.transform.position = new Vector3(100,100,10);
		
		if(overWorld != null)
			overWorld.entities.Clear();
		
		// Only the local player slot is cleared; other slots are left as they are.
		players[localPlayerID] = null;
		
		// destroy all alt system worlds and put all players in the overworld
		worldManager.Shutdown();
		
		// move us back to the main menu world
		currentWorld = mainMenuWorld;

		// display loading screen immediately
		LoadingUI.Open();

		// Saving happens afterwards on the generation thread, using the player reference taken
		// above since the slot has just been cleared.
		ThreadEvents.AddThreadMessage(Threads.GENERATION, (ThreadMessage msg)=>{
			// save
			if(!gc.net.IsClient && save)
			{
				if (avatarSave != null && player != null)
				{
					player.OnPreSave(avatarSave);
					AvatarSave.SaveToFile(avatarSave);
				}	
				
				if (worldSave != null)
				{
					WorldSave.SaveToFile(worldSave, overWorld);
					// worldSave is cleared only after a successful write path, so later autosaves
					// and onQuit skip it; GameSaveName then returns null.
					worldSave = null;
				}
			}
			
			LoadingUI.Close();
			
			// main menu switch
			if(UIManager.v != null)
			{
				ThreadEvents.Main(()=>{
					UIManager.v.TriggerEvent("OnMainMenu");
				});
			}
			
			music.AddPressure("main_menu", 10f);
		});
	}

	/// <summary>
	/// Final step of CreateWorld and LoadWorld: spawns and binds the local player and starts the
	/// overworld.
	/// </summary>
	private void OnGameWorldReady()
	{
		// setup projectile so it has a placeable link
		nProjectile.Setup();

		// reset aspect ratio hooking
		gc.system.aspectZoom = false;

		// A server returns after projectile setup and aspect reset, so it never spawns a local
		// player or closes the loading screen here.
		if (gc.net.IsServer)
		{
			return;
		}

		// spawn player in the overworld at a cryopod
		Cryopod boundPod = GetBoundPod(avatarSave);
		
		// The player is spawned at (0, 0) with the avatar save and then moved to the middle of its
		// bound cryopod.
		players[localPlayerID] = (PlayerEntity) overWorld.spawnEntity(EntityType.Player, 0, 0, new PlayerEntitySettings() {save = avatarSave});
		players[localPlayerID].pos = boundPod.placeable.Middle;
		players[localPlayerID].showHelmet = false;
		
		// reset current world as overworld and switch to overworld UI
		currentWorld = overWorld;

		CompleteAchivement("GO_OVERWORLD");

		LoadingUI.Close();

		if (UIManager.v != null)
		{
			ThreadEvents.Main(()=>{
				UIManager.v.TriggerEvent("OnMessage");
			});
		}
		
		overWorld.Ready();
		
		// Binding happens after overWorld.Ready; the held item is then reset from the selected
		// toolbar slot.
		boundPod.Bind(players[localPlayerID]);
		players[localPlayerID].Container.SetHeldItem(players[localPlayerID].Container.toolbar.GetRealItemSelected()); // reset weapon
		
		// Forces a garbage collection after the large load.
		GC.Collect();
		
		// trigger UI init here
		if(getLocalPlayer() != null)
		{
			UIManager.OnLocalPlayerReady(getLocalPlayer());
		}
		
		// give schematics
		if (!gc.net.IsConnected)
		{
			foreach(SchematicData d in i.getOverworld().globalSchematics)
			{
				players[localPlayerID].Container.schematicList.Learn(d.guid, false);
			}
		}	
	}

	/// <summary>
	/// Only logs the achievement name.
	/// </summary>
	public void CompleteAchivement(string name)
	{
		UnityEngine.Debug.Log ("COMPLETING ACH: "+name);
	}
	
	// do this after the world has started
	public Cryopod GetBoundPod(AvatarSave save)
	{
		// A pod position of (0, 0) means no pod is bound, so the master pod is used.
		if (save.cryoPod.x == 0 && save.cryoPod.y == 0)
		{
			return (EGame.i.GetMasterPod());
		}
		
		Placeable placeable = EGame.i.getOverworld().placeableLayer.GetPlaceableHome(save.cryoPod);

		if (placeable != null && placeable.script is Cryopod)
		{
			return (Cryopod)placeable.script;
		}
		
		// if at any point this is false, find any cryo pod
		save.cryoPod = new Point(0,0);

		return (EGame.i.GetMasterPod());
	}


	public Cryopod GetPod(Point cryoPod)
	{
		// Unlike GetBoundPod, an unbound position gives null on a client, because clients do not
		// search for the master pod.
		if (cryoPod.x == 0 && cryoPod.y == 0)
		{
			if (gc.net.IsClient)
			{
				return null;
			}
			else
			{
				return EGame.i.GetMasterPod();
			}
		}
	
		// Looks up a SimpleCryopod in world 3 by the point's hash; anything missing or not a
		// cryopod falls back to the master pod.
		Placeable placeable = GetUniversalPlaceables().GetPlaceable("SimpleCryopod", 3, cryoPod.GetHash());
		
		if (placeable != null && placeable.script is Cryopod)
		{
			return (Cryopod)placeable.script;
		}

		return (EGame.i.GetMasterPod());
	}


	/// <summary>
	/// Returns the cached master pod, or finds the first SimpleCryopod in world 3 whose cryopod has
	/// masterPod set and caches it. Returns null when none exists; the error is logged only off a
	/// client.
	/// </summary>
	public Cryopod GetMasterPod()
	{
		if (masterPod != null)
			return masterPod;

		List<Placeable> pods = GetUniversalPlaceables().GetPlaceables("SimpleCryopod");

		foreach (Placeable pod in pods)
		{
			Cryopod cryopod = pod.script as Cryopod;

			if (cryopod == null)
				continue;

			if (pod.uniWorldID != 3)
				continue;

			if (!cryopod.masterPod)
				continue;

			// found a valid new one
			masterPod = cryopod;

			return cryopod;
		}

		if (!gc.net.IsClient)
		{
			UnityEngine.Debug.LogError("EGame: No working Cryopod found");
		}
		return null;
	}

	/////////////////////////////////////////
	// things to clean up on system close  //
	/////////////////////////////////////////

	public override void onQuit()
	{
		// kill web browser
		WebPanel.Shutdown();
		
		// Settings are saved on every quit, before the game saves.
		Settings.Save(settings);

		MiniMapRenderer.running = false;
		// save
		if(!gc.net.IsClient)
		{
			// save out player
			if (avatarSave != null && i.getLocalPlayer() != null)
			{
				i.getLocalPlayer().OnPreSave(avatarSave);
				AvatarSave.SaveToFile(avatarSave);
			}
			
			// save out world data
			if (worldSave != null)
			{
				WorldSave.SaveToFile(worldSave, overWorld);
			}
			
			// save stuff
			if (gc.net.IsServer)
			{
				// save out player data on quit (if server)
				ENet.i.saveAvatars();
			}
		}
		
		// alt worlds
		worldManager.Shutdown();
		
		// Cleared last, after the shutdowns above that may still use it.
		i = null;
	}

	/// <summary>
	/// Fills a new avatar save with the start quest, ammo and starter tangibles, and writes it when
	/// doSave is set.
	/// </summary>
	public void CreateNewAvatar(AvatarSave save, bool doSave = true)
	{
		avatarSave = save;

		// Schematics are learned, kits fill gear slots from index 9 up, and other items go into
		// the inventory; tools are also placed on the toolbar.
		int itemSlot = 0;
		int gearSlot = 0;
		int itemIndex = 0;

		// starting gear
		save.quests.AddQuest("Q_START01", 0);
		save.ammoCache.AddAmmo(AmmoType.Phase, 1);
		save.ammoCache.AddAmmo(AmmoType.Bullet, 20);

		List<TangibleData> items = getDatabase().getStarter();

		foreach (TangibleData data in items)
		{
			if (data is SchematicData)
			{
				avatarSave.schematicList.Learn(data.guid);
			}
			else if (data is KitData)
			{
				// Two kits go to gear[9] and gear[10].
				avatarSave.gear[9 + gearSlot] = new Item(){TangibleGUID=data.guid, Charges=1};
				gearSlot++;
			}
			else
			{
				avatarSave.inventory.Insert(new Item(){TangibleGUID=data.guid, Charges=1});

				// equip tool
				if (data is ToolData)
				{
					// itemIndex counts inventory inserts so far and is used as the index of the
					// item just inserted; with starters [schematic, pickaxe tool, food, gun tool],
					// the pickaxe is inventory[0] on toolbar slot 0 and the gun is inventory[2] on
					// toolbar slot 1.
					avatarSave.toolbar.SetToolbarSlot(avatarSave.inventory[itemIndex], itemSlot);
					itemSlot++;
				}

				itemIndex++;
			}
		}
		
		if (doSave)
		{
			AvatarSave.SaveToFile(avatarSave);
		}
	}

	public void LoadAvatarSave(string name)
	{
		// On a failed load the method returns without the schematic pass.
		if (!AvatarSave.LoadFromFile(name, out avatarSave))
		{
			return;
		}

		// on load fixup the avatar save for missed schem updates
		List<TangibleData> items = getDatabase().getStarter();

		// fix missing schematics
		foreach (TangibleData data in items)
		{
			if (data is SchematicData)
			{
				avatarSave.schematicList.Learn(data.guid);
			}
		}
	}
	
	public List<TangibleData> GetStarterItems()
	{
		return (getDatabase().getStarter());
	}

	public List<TangibleData> GetProductItems()
	{
		List<TangibleData> items = new List<TangibleData>();
		
		// get a hashset
		HashSet<string> steamProducts = new HashSet<string>(SteamAPI.GetOwnedProducts());
		// Owned product ids are put in a set for quick lookup; tangibles with an empty product are
		// skipped.
		List<TangibleData> datas = getDatabase().getTangibles<TangibleData>();
		
		foreach (TangibleData data in datas)
		{
			if (data.product == string.Empty)
				continue;
			
			if (steamProducts.Contains(data.product))
				items.Add(data);
		}

		// inject DLC items
		if (SteamAPI.CSteam_GetHasDLC(403630))
		{
			items.Add (getDatabase().getTangible<TangibleData>("BLUEBERRY_HORN_SCHEMATIC"));
			items.Add (getDatabase().getTangible<TangibleData>("BLUEBERRY_HORN"));
			items.Add (getDatabase().getTangible<TangibleData>("TEQUILABOROS_PET"));
			items.Add (getDatabase().getTangible<TangibleData>("PET_LAUNCHER_TEQUILABOROS"));
			items.Add (getDatabase().getTangible<TangibleData>("ARCADE_BURMIT_SCHEMATIC"));
			items.Add (getDatabase().getTangible<TangibleData>("ARCADE_MACHINE"));
			items.Add (getDatabase().getTangible<TangibleData>("DEFENDERS_INCON_SCHEMATIC"));
			items.Add (getDatabase().getTangible<TangibleData>("DEFENDERS_ICON"));
			items.Add (getDatabase().getTangible<TangibleData>("DEFENDERS_DEFENDERS_ICON_PACK"));
		}
		
		return items;
	}
	
	public List<TangibleData> GetClaimableItems()
	{
		// Returns a fresh list, so callers can change it without touching the database's starter
		// list.
		List<TangibleData> items = new List<TangibleData>();
		items.AddRange(GetStarterItems());
		return items;
	}

	/// <summary>
	/// Called once per camera layer; the UICamera pass composites the other layers' textures onto
	/// the screen.
	/// </summary>
	public override void draw(string camera, int xstart, int ystart, int xrange, int yrange)
	{
		// render gui
		if (UIManager.v != null)
		{
			UIManager.OnDraw();
		}

		// render sky separately to lighting
		if (camera == "UICamera")
		{
			// preloads sky panel to get rid of initial lag
			if (skyMat == null) 
			{
				skyMat = new Material(Shader.Find ("Custom/UnlitShader"));
				skyMat.mainTexture = skyTexture;
			}
			DrawScreenMaterial (skyMat);
		}

		// event markers on the overlay
		if(camera == "OverlayCamera" && eventMarkerRenderer != null)
		{
			eventMarkerRenderer.draw(xstart, ystart, xrange, yrange);
			// Markers are drawn and then reset, so each frame's markers are drawn once.
			eventMarkerRenderer.reset();
		}

		// skyLighting is created only after the three light materials in the UICamera block, so a
		// non-null skyLighting means they all exist.
		if (camera == "Light Override" && skyLighting != null)
		{
			skyLighting.color = skyColor;

			// lighting level shifting
			backgroundLightMat.color = new Color (0.2f, 0f, 0f, 0f);
			defaultLightMat.color = new Color(1f, 0f, 0f, 0f);
			foregroundLightMat.color = new Color(1f, 0f, 0f, 0f);

			if(showLighting)
			{
				DrawScreenMaterial(skyLighting);
				DrawScreenMaterial(backgroundLightMat);
				DrawScreenMaterial(defaultLightMat);
				DrawScreenMaterial(foregroundLightMat);
			}
		}

		// draw generic meshes and data
		base.draw (camera, xstart, ystart, xrange, yrange);

		if (camera == "OverlayCamera") 
		{
			// render minimap last
			MiniMapRenderer.Draw();
		}
		
		// render world
		if (camera == "UICamera") 
		{
			if (backgroundMat == null) 
			{
				backgroundMat = new Material (Shader.Find ("Custom/UnlitShader"));
				backgroundMat.mainTexture = backgroundTexture;

				backgroundLightMat = new Material (Shader.Find ("Custom/LightingShader"));
				backgroundLightMat.mainTexture = backgroundTexture;
				// Background lighting starts at 0.2 red, matching the value reset on each Light
				// Override draw.
				backgroundLightMat.color = new Color(0.2f, 0f, 0f, 0f);
			}
			DrawScreenMaterial (backgroundMat);
			
			//renderers
			if (defaultMat == null) 
			{
				defaultMat = new Material (Shader.Find ("Custom/UnlitShader"));
				defaultMat.mainTexture = defaultTexture;

				defaultLightMat = new Material (Shader.Find ("Custom/LightingShader"));
				defaultLightMat.mainTexture = defaultTexture;
				defaultLightMat.color = new Color(1f, 0f, 0f, 0f);
			}
			DrawScreenMaterial (defaultMat);

			if (getLocalPlayer() != null)
			{
				getLocalPlayer().draw ();
			}

			if (foregroundMat == null) 
			{
				foregroundMat = new Material (Shader.Find ("Custom/UnlitShader"));
				foregroundMat.mainTexture = foregroundTexture;

				foregroundLightMat = new Material (Shader.Find ("Custom/LightingShader"));
				foregroundLightMat.mainTexture = foregroundTexture;
				foregroundLightMat.color = new Color(1f, 0f, 0f, 0f);
			}
			DrawScreenMaterial (foregroundMat);

			// sky lighting material
			if (skyLighting == null)
			{
				skyLighting = new Material(Shader.Find ("Custom/LightingShader"));
			}

			// lighting
			if(lightingMat == null)
			{
				// The blend shader receives the lighting texture as its main texture and the layer
				// and light colour textures as named inputs.
				lightingMat = new Material (Shader.Find ("Custom/LightingBlend"));
				
				lightingMat.mainTexture = lightingTexture;
				lightingMat.SetTexture("_BackgroundTexture", foregroundTexture);
				lightingMat.SetTexture("_ForegroundTexture", backgroundTexture);
				lightingMat.SetTexture("_DefaultTexture", defaultTexture);
				lightingMat.SetTexture("_LightingColorTexture", lightingColorTexture);
			}
			if(showLighting)
				DrawScreenMaterial(lightingMat);
			
			// last but not least the overlay
			if (overlayMat == null) 
			{
				overlayMat = new Material (Shader.Find ("Custom/UnlitShader"));
				overlayMat.mainTexture = overlayTexture;
			}
			DrawScreenMaterial (overlayMat);	
		}
	}
	
	// draw material to screen
	private void DrawScreenMaterial(Material mat)
	{
		GL.PushMatrix();
		for (int i=0; i < mat.passCount; ++i) 
		{
			mat.SetPass(i);
			GL.LoadOrtho();
			GL.Viewport(new Rect(0,0,Screen.width,Screen.height));
			GL.Begin(GL.QUADS);
			
			GL.TexCoord2(0, 0); GL.Vertex3(0, 0, 0);
			GL.TexCoord2(0, 1); GL.Vertex3(0, 1, 0);
			GL.TexCoord2(1, 1); GL.Vertex3(1, 1, 0);
			GL.TexCoord2(1, 0); GL.Vertex3(1, 0, 0);
			
			GL.End();
		}
		GL.PopMatrix();
	}

	public void SetUniversalPlaceables ( UniversalPlaceables uplaceables)
	{
		universalPlaceables = uplaceables;
	}
	
	public UniversalPlaceables GetUniversalPlaceables()
	{
		return (universalPlaceables);
	}

	public TangibleDatabase getDatabase(){ return tangibleDatabase;}
	
	/// <summary>
	/// Each getter returns null until OnTangibleReady has created its factory.
	/// </summary>
	public Factory<string, PredefinedEventStageScript> getPredefinedEventFactory() { return predefinedEventScripts;}
	public Factory<string, PredefinedEventStageConditional> getPredefinedEventConditionalFactory() { return predefinedEventConditional;}
	public Factory<string, DungeonScript> getDungeonFactory() { return dungeonScripts;}
	public Factory<string, QuestScript> getQuestFactory() { return questScripts;}
	public Factory<string, WorldEventScript> getWorldEventFactory() { return worldEventFactory;}
	public Factory<string, Conversation> getDialogFactory(){ return dialogFactory;}
	public Factory<string, StatusEffect> getStatusEffectFactory(){ return effectFactory;}
	public Factory<string, AlternateWorldGenerator> getWorldGenerators(){ return worldGeneratorFactory;}
	public Factory<string, Action> getActionFactory() { return actionFactory;}
	public Factory<string, Tool> getToolFactory() { return toolFactory;}
	public Factory<string, Pack> getPackFactory() { return packFactory;}
	public Factory<string, RiftBehaviour> getRiftFactory() { return riftFactory;}
	public DeployableFactory getDeployableFactory(){ return deployableFactory;}
	public DroneFactory getDroneFactory()     { return droneFactory; }
	public ToolComponentFactory getToolComponentFactory(){ return toolComponentFactory;}
	public PlaceableFactory getPlaceableFactory(){ return placeableFactory;}
	public VehicleFactory getVehicleFactory() { return vehicleFactory;}
	public CreatureFactory getCreatureFactory(){ return creatureFactory;}
	public HolopetFactory getHolopetFactory() { return holopetFactory;}
	public NPCFactory getNPCFactory() { return npcFactory; }

	// settings
	public Settings getSettings(){ return settings;}
	public void saveSettings()
	{
		Settings.Save(settings);
	}
	
	// world updating
	public World getMainMenuWorld() { return mainMenuWorld;}
	public EdgeOverworld getOverworld() { return overWorld;}
	/// <summary>
	/// Returns null when the current world is not a dynamic edge world, as with the plain limbo and
	/// main menu worlds.
	/// </summary>
	public EdgeDynamicWorld getCurrentWorld() { return currentWorld as EdgeDynamicWorld; }

	// players
	public PlayerEntity[] getPlayers(){ return players;}
	/// <summary>
	/// Reads only the local slot; null before OnGameWorldReady and after ExitToMainMenu.
	/// </summary>
	public PlayerEntity getLocalPlayer() { return players[localPlayerID];}
	public void setLocalPlayer(PlayerEntity playerEntity)
	{
		players[localPlayerID] = playerEntity;
	}

	public AlternateWorldManager getWorldManager() { return (worldManager);}
}
