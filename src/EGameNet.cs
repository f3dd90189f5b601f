/*
 * ENet is the game's network hub for both server and client. On a dedicated server, dedicatedSetup
 * reads the world name and port from the command-line options, creates the server, copies the web
 * panel files, starts WebPanel, and then loads or creates the world. The completion callback
 * builds the world's WorldNet, marks the game state WorldReady and sets up any clients already
 * waiting. Connecting clients each get a PlayerLink observer, and disconnecting ones are saved and
 * torn down. For subjects arriving over the network, CreateNetworkSubject builds empty instances
 * by type ID, and OnNetworkSubjectAdded and OnNetworkSubjectRemoved wire them into local fields
 * and world managers. Each world's WorldNet lives in a fixed array indexed by world ID, and warp
 * callbacks wait in readyWorldEvent until their target chunk exists.
 */
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;

using Lidgren.Network;

/// <summary>
/// Handles all multiplayer server logic
/// EVERY SINGLE GAME OBJECT THAT HAS TO BE SENT OVER THE INTERNET SHOULD BE SPAWNED HERE.
/// </summary>
public class ENet : Net
{
    public const ushort SERVER_VERSON = 1;
    /// <summary>
    /// Set by the constructor to the most recently created instance, so other code reaches the
    /// network through ENet.i.
    /// </summary>
    public static ENet i;

    public ChatNet chatNet;

    public PlayerLink localPlayerLink;

    public GameStateNet gameStateNet;

    public string serverWorldName = string.Empty;

    /// <summary>
    /// Pending warp callbacks keyed by world ID, so each world holds at most one pending warp;
    /// CheckWorldReady consumes them.
    /// </summary>
    private Dictionary<ushort, WarpEvent> readyWorldEvent = new Dictionary<ushort, WarpEvent>();

    /// <summary>
    /// One slot per world ID, so a world ID must be below 32 or every lookup through this array
    /// throws IndexOutOfRangeException.
    /// </summary>
    NetWorldSystem[] netWorlds = new NetWorldSystem[32];
    
    /// <summary>
    /// Server-side links for connected clients: added in onClientConnect, removed in
    /// onClientDisconnect, and walked by saveAvatars.
    /// </summary>
    public List<PlayerLink> playerLinks = new List<PlayerLink>();

    public ENet()
        : base()
    {
        i = this;
    }

    public override void init()
    {
        // Stamps each slot with its own index so that slot N always describes world N.
        for (int i = 0; i < netWorlds.Length; i++)
            netWorlds[i].worldID = (ushort)i;
    }

    public WorldNet getWorldNet(ushort worldID)
    {
        // Null until OnWorldReady (server) or an arriving WorldNet subject (client) fills the
        // slot.
        return netWorlds[worldID].worldNet;
    }

    /// <summary>
    /// Returns false with chunk left null when the world has no WorldNet yet; otherwise the result
    /// comes from the WorldNet's own chunk lookup at (x, y).
    /// </summary>
    public bool getWorldNetChunk(float x, float y, ushort worldID, out WorldNetChunk chunk)
    {
        chunk = null;

        WorldNet net = getWorldNet(worldID);

        if (net == null)
            return false;

        return net.getChunk(x, y, out chunk);
    }

    public void dedicatedSetup()
    {
        // Dedicated servers start with zoom 20 and go straight into server and world setup.
        gc.system.zoom = 20;
        OnLobbyCreated();  
    }

    private void OnLobbyCreated()
    {
        
        serverWorldName = string.Empty;
        
        // A missing worldFile option falls back to the world "TheLab".
        if(!gc.system.commandLineOptions.TryGetValue("worldFile", out serverWorldName))
        {
             serverWorldName = "TheLab";
        }
               

        Debug.Log("EGAMENET: setup world: " + serverWorldName);
        //Dedicated stuff
        int port = 0;
        string sport = string.Empty;
        // The port is 1337 when the option is missing or not a number; for example, a value of
        // "abc" fails int.TryParse and gives 1337.
        if (gc.system.commandLineOptions.TryGetValue("port", out sport))
        {
            if (!int.TryParse(sport, out port))
                port = 1337;
        }
        else
        {
            port = 1337;
        }

        // The server is up before the world exists; clients that get ahead of it are set up from
        // gameStateNet.readyClients in the load callback below.
        CreateServer(port);
        ServerReady();

        // Copies every bundled web file into the app-data web folder, overwriting older copies,
        // before WebPanel starts serving them.
        System.IO.Directory.CreateDirectory(gc.system.appDataPath + "web");
        foreach (string file in System.IO.Directory.GetFiles(Application.dataPath + SystemConfiguration.dataSlash + "web"))
            System.IO.File.Copy(file, gc.system.appDataPath + "web" + SystemConfiguration.dataSlash + System.IO.Path.GetFileName(file), true);
        WebPanel.Start();
       

        // Both branches share one callback: build the overworld's WorldNet, make the overworld
        // current, switch the game state to WorldReady, close the loading screen, then set up
        // every client that was waiting.
        if(WorldSave.IsWorldSave(serverWorldName))
            EGame.i.LoadWorld(serverWorldName, () => { OnWorldReady(EGame.i.getOverworld()); EGame.i.currentWorld = EGame.i.getOverworld(); gameStateNet.gameState = GameState.WorldReady; LoadingUI.Close(); foreach (ClientConnect p in gameStateNet.readyClients) gameStateNet.SetupClient(p.info, p.worldID); });
        else
            EGame.i.CreateWorld(serverWorldName, () => { OnWorldReady(EGame.i.getOverworld()); EGame.i.currentWorld = EGame.i.getOverworld(); gameStateNet.gameState = GameState.WorldReady; LoadingUI.Close(); foreach (ClientConnect p in gameStateNet.readyClients) gameStateNet.SetupClient(p.info, p.worldID); });
    }

    public void OnWorldReady(EdgeDynamicWorld world)
    {
        // A fresh WorldNet replaces whatever the slot held and is set up before world.Ready() is
        // called.
        netWorlds[world.worldID].worldNet = new WorldNet();
        netWorlds[world.worldID].worldNet.Setup(world);

        world.Ready();

        Debug.Log("Network World is READY");
    }

    public void ShutdownWorld(EdgeDynamicWorld world)
    {
        // Only the WorldNet is shut down; the slot keeps its reference.
        if (netWorlds[world.worldID].worldNet != null)
            netWorlds[world.worldID].worldNet.Shutdown();
    }

    protected override void OnServerReady()
    {
        // Runs once the server is ready, so the game state and chat subjects exist before any
        // client is set up.
        gameStateNet = new GameStateNet();
        RegisterSubject(gameStateNet);

        chatNet = new ChatNet();
        RegisterSubject(chatNet);
    }

    public override void start()
    {
    }

    protected override void onClientConnect(ClientInfo client)
    {
        // Refuses the connection when the observer count is greater than the configured
        // maxPlayers, and registers nothing for it.
        if (getObservers().Count > EGame.i.getSettings().maxPlayers)
        {
            client.connection.Disconnect("Server has reached the configured maximum player count limit.");
            return;
        }

        PlayerLink playerLink = new PlayerLink();
        playerLink.client = client;

        playerLink.info.networkScope = NetworkScope.Observer;
        playerLink.info.targetObserver = client.observer;

        // The channel is registered before the link is attached to the observer;
        // onClientDisconnect later finds this link through client.observer.hostSubjectID.
        netManager.RegisterObserverChannel(client.observer, 0);

        netManager.RegisterObserver(client.observer, playerLink);

        playerLinks.Add(playerLink);
    }

    protected override void onClientDisconnect(ClientInfo client)
    {
        // Teardown order: unregister the link, save the player, notify quests, clear the held
        // tool, unregister the entity, remove it from its world, then break the two-way
        // link/entity reference. The observer is unregistered even when no link is found.
        PlayerLink playerLink = (PlayerLink)netManager.GetSubject(client.observer.hostSubjectID);

        if (playerLink != null)
        {
            UnregisterSubject(playerLink);

            if (playerLink.playerEntity != null)
            {
                playerLink.SavePlayer();

                playerLink.playerEntity.Stats.quests.OnDisconnected();

                playerLink.playerEntity.Network.SendTool(0, Item.ItemEmpty);
                UnregisterSubject(playerLink.playerEntity);

                playerLink.playerEntity.currentWorld.removeEntity(playerLink.playerEntity);
                playerLink.playerEntity.playerLink = null;
                playerLink.playerEntity = null;
            }

            playerLinks.Remove(playerLink);
        }

        netManager.UnregisterObserver(client.observer);       
    }

    public void saveAvatars()
    {
        // Saves only links that have an avatarSave, and logs their names in one line.
        string names = "PlayerNames for saving: ";
        foreach (PlayerLink p in playerLinks)
        {
            if (p.avatarSave != null)
            {
                names += p.avatarSave.name;
                p.SavePlayer();
            }
        }
        Debug.Log(names);
    }

    public void CommandLineJoin()
    {
        //Join command line stuff
        string joinIp = string.Empty;
        if (!gc.system.commandLineOptions.TryGetValue("joinIp", out joinIp))
        {
            joinIp = "127.0.0.1";       
        }
    }

    protected override void onServerConnect()
    {
        // Only updates the loading text; world setup happens separately in SetupWorld.
        LoadingUI.InfoText = "Successfully connected to game server!";
    }

    public void SetupWorld()
    {
        // Client-side world setup: an empty world is created, and once it exists the overworld
        // becomes current, the server is told the overworld is ready (if the game state subject
        // has arrived), the world is readied, zoom is set to 18 and the loading screen closes.
        EGame.i.CreateEmptyWorld(() => { EGame.i.currentWorld = EGame.i.getOverworld(); Debug.Log("Client world loaded: " + (EGame.i.currentWorld != null)); if (gameStateNet != null) gameStateNet.SendWorldReady(Worlds.Overworld); EGame.i.getOverworld().Ready(); gc.system.zoom = 18f; LoadingUI.Close(); });
    }

    public override void update()
    {
        base.update();

        // While a client is in the overworld without a local player, the loading screen is
        // reopened on every update.
        if (gc.net.IsClient && EGame.i.getLocalPlayer() == null && EGame.i.currentWorld.worldID == Worlds.Overworld)
            LoadingUI.Open();
    }

    protected override void onServerDisconnect(string reason)
    {
        // Queued to the main-thread message queue so the menu exit and popup run on Unity's main
        // thread.
        ThreadEvents.AddThreadMessage(Threads.Main, delegate(ThreadMessage msg) 
        {
            if (EGame.i.currentWorld.worldID != Worlds.MainMenu)
            {
                EGame.i.ExitToMainMenu(false);
            }

            LoadingUI.Close();
            // An empty or null reason is shown as "Unknown".
            if (string.IsNullOrEmpty(reason)) reason = "Unknown";
            PopupDialogUI.QuickConfirm("Lost connection to server!", reason, "OK");
        });
    }

    public override INetworkSubject CreateNetworkSubject(byte subjectTypeID)
    {
        // Maps a received type ID to a blank instance; entity types get null and zero constructor
        // arguments, and their state is filled in later from the network. Unknown IDs yield null.
        switch ((NetSubjects)subjectTypeID)
        {
            case NetSubjects.PlayerLink:
                return new PlayerLink();
            case NetSubjects.WorldNetChunk:
                return new WorldNetChunk();
            case NetSubjects.GameState:
                return new GameStateNet();
            case NetSubjects.PlayerEntity:
                return new PlayerEntity(null, 0f, 0f, null);
            case NetSubjects.Chat:
                return new ChatNet();
            case NetSubjects.Inventory:
                return new ItemDatabase();
            case NetSubjects.DroppedSack:
                return new SackNet();
            case NetSubjects.UpgradeNet:
                return new UpgradeNet();
            case NetSubjects.WorldNet:
                return new WorldNet();
            case NetSubjects.WorldItem:
                return new WorldItem(null, 0f, 0f, null);
            case NetSubjects.Creature:
                return new Creature(null, 0f, 0f, null);
            case NetSubjects.Rift:
                return new Rift();
            case NetSubjects.Raid:
                return new Raid();
            case NetSubjects.Drone:
                return new Drone(null, 0f, 0f, null);
            case NetSubjects.WorldEventSubject:
                return new WorldEvent();
            case NetSubjects.Quest:
                return new Quest();
            case NetSubjects.Vehicle:
                return new Vehicle(null, 0f, 0f, null);
            case NetSubjects.Deployable:
                return new Deployable(null, 0f, 0f, null);
            case NetSubjects.UPlaceablesNet:
                return new UniversalPlaceables();
            case NetSubjects.PIOSManager:
                //MANAGES THE PLAYERSCRIPTS ON CLIENT AND SERVER
                PIOSManager pios = new PIOSManager();
                // The PIOS manager is attached to the overworld when it is created, so the Added
                // handler has nothing more to do for it.
                EGame.i.getOverworld().piosManager = pios;
                return pios;
            case NetSubjects.Billboard:
                return new Billboard();
            case NetSubjects.Conversation:
                return new Conversation();
            case NetSubjects.NPC:
                return new NPC(null, 0f, 0f, null);
            case NetSubjects.Portal:
                return new Portal((World)null);
            case NetSubjects.NPCManager:
                return new NPCManager();
            case NetSubjects.Party:
                return new Party();
            case NetSubjects.PredefinedEvent:
                return new PredefinedEvent(null, null, new Point(), new Point());
            default:
                return null;
        }
    }

    public override void OnNetworkSubjectAdded(INetworkSubject networkSubject)
    {
        // Stores each arriving subject where the game expects it. Inventory, DroppedSack and
        // UpgradeNet write into localPlayerLink, so the PlayerLink subject must have been added
        // first; Billboard likewise needs a local player.
        switch ((NetSubjects)networkSubject.SubjectTypeID)
        {
            case NetSubjects.WorldNetChunk:
                break;
            case NetSubjects.GameState:
                gameStateNet = (GameStateNet)networkSubject;
                break;
            case NetSubjects.PlayerLink:
                localPlayerLink = (PlayerLink)networkSubject;
                break;
            case NetSubjects.Chat:
                chatNet = (ChatNet)networkSubject;
                break;
            case NetSubjects.Inventory:
                localPlayerLink.itemDatabase = (ItemDatabase)networkSubject;
                break;
            case NetSubjects.DroppedSack:
                localPlayerLink.sackNet = (SackNet)networkSubject;
                break;
            case NetSubjects.UpgradeNet:
                localPlayerLink.upgradeNet = (UpgradeNet)networkSubject;
                break;
            case NetSubjects.WorldNet:
                WorldNet world = (WorldNet)networkSubject;
                // The received WorldNet takes the slot for its world ID and is set up against the
                // matching world.
                netWorlds[world.worldID].worldNet = world;
                world.Setup((EdgeDynamicWorld)EGame.i.getWorldByID(world.worldID));
                break;
            case NetSubjects.Rift:
                Rift rift = (Rift)networkSubject;
                // Rifts and raids are handed to their world's manager only when that world
                // resolves to an EdgeDynamicWorld.
                if(rift.world != null)
                {
                    EdgeDynamicWorld dworld = EGame.i.getWorldByID(rift.world.worldID) as EdgeDynamicWorld;
                    if (dworld != null)
                        dworld.riftManager.ForceAdd(rift);
                }
                break;
            case NetSubjects.Raid:
                Raid raid = (Raid)networkSubject;
                if (raid.world != null)
                {
                    EdgeDynamicWorld dworld = EGame.i.getWorldByID(raid.world.worldID) as EdgeDynamicWorld;
                    if (dworld != null)
                        dworld.raidManager.ForceAdd(raid);
                }
                break;
            case NetSubjects.WorldEventSubject:
                WorldEvent worldEvent = (WorldEvent)networkSubject;
                EGame.i.getOverworld().worldEventManager.ForceAdd(worldEvent);
                break;
            case NetSubjects.UPlaceablesNet:
                EGame.i.SetUniversalPlaceables((UniversalPlaceables)networkSubject);
                break;

            case NetSubjects.PIOSManager:
                break;
            case NetSubjects.Billboard:
                EGame.i.getLocalPlayer().Container.billboard = (Billboard)networkSubject;
                break;

            case NetSubjects.NPCManager:
                EGame.i.getOverworld().npcManager = (NPCManager)networkSubject;
                break;
        }
    }

    public void CheckWorldReady(ushort worldID)
    {
        // Fires the pending warp for worldID only when its WorldNet exists, a warp is pending, and
        // the chunk at the warp position is loaded; otherwise it returns and waits for a later
        // check.
        WorldNet net = getWorldNet(worldID);

        if (net == null)
            return;

        WarpEvent ev;
        if (!readyWorldEvent.TryGetValue(worldID, out ev))
            return;

        WorldNetChunk chunk;
        if (!getWorldNetChunk(ev.position.x, ev.position.y, worldID, out chunk))
            return;
        
        // The entry is removed before the callback runs, so the callback can register a new warp
        // for the same world without hitting a duplicate key.
        readyWorldEvent.Remove(worldID);
        ev.callback();
    }

    public override void OnNetworkSubjectRemoved(INetworkSubject networkSubject)
    {
        switch ((NetSubjects)networkSubject.SubjectTypeID)
        {
            case NetSubjects.GameState:
                gameStateNet = null;
                break;
            case NetSubjects.PlayerEntity:
                PlayerEntity playerEntity = (PlayerEntity)networkSubject;
                if (playerEntity.currentWorld != null)
                {
                    // Player entities use deferredRemove rather than an immediate removal.
                    playerEntity.currentWorld.deferredRemove(playerEntity);
                }
                break;
            case NetSubjects.PlayerLink:
                localPlayerLink = null;
                break;
            case NetSubjects.WorldNetChunk:
                WorldNetChunk chunk = (WorldNetChunk)networkSubject;
                // The chunk is dropped from its world's WorldNet only if that world still has one.
                if(netWorlds[chunk.worldID].worldNet != null) netWorlds[chunk.worldID].worldNet.RemoveChunk(chunk);
                break;
            case NetSubjects.Rift:
                Rift rift = (Rift)networkSubject;
                if (rift.world != null)
                {
                    rift.world.riftManager.RemoveRift(rift);
                }
                break;
            case NetSubjects.Raid:
                Raid raid = (Raid)networkSubject;
                if (raid.world != null)
                {
                    raid.world.raidManager.Remove(raid);
                }
                break;
        }
    }

    public void ReadyWorldEvent(ushort worldID, Vector2 pos, onCallback callback)
    {
        // Dictionary.Add throws ArgumentException if a warp for this world is already pending.
        readyWorldEvent.Add(worldID, new WarpEvent() { worldID = worldID, position = pos, callback = callback });
    }
}

/// <summary>
/// A pending warp: the world and position whose chunk must be loaded before the callback runs.
/// </summary>
class WarpEvent
{
    public ushort worldID;
    public Vector2 position;
    public Net.onCallback callback;
}
