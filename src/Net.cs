/*
 * The networking base over Lidgren. It holds either a Server or a Client, and the same object is
 * also stored in connection. IsServer and IsClient simply test which one is non-null, and a second
 * create call is ignored while a connection exists. update runs the client connect timeout, the
 * debug statistics and a fixed net tick that calls onNetTick. Incoming events arrive at
 * onNetworkPacket. It handles connect, disconnect and shutdown itself, forwards subject and
 * observer packets to NetManager, and passes custom events to virtual hooks that subclasses
 * override. Outgoing events are built by CreatePacket, which writes the type byte first, and sent
 * with SendEvent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lidgren.Network;

public class Net
{
    /// <summary>
    /// The interval in seconds between onNetTick calls.
    /// </summary>
    private const float netTickRate=0.01f;

    /// <summary>
    /// Tracks network subjects and observer channels. The wrapper methods at the end forward to it.
    /// </summary>
    protected NetManager netManager=new NetManager();
    private bool connecting;
    public NetDebug netDebug=new NetDebug();
    /// <summary>
    /// Refers to the same object as server or client. A null value means no connection has been set
    /// up.
    /// </summary>
    public Peer connection;
    public Server server;
    public Client client;
    public string lastConnectedIP=string.Empty;


    protected ClientInfo localClientInfo;
    /// <summary>
    /// Set after a client's connect has been handled by onServerConnect.
    /// </summary>
    public bool localReady;
    /// <summary>
    /// An 8-second window that is restarted only by ConnectServer.
    /// </summary>
    private Timer connectTimeout=new Timer(8.0);

    public delegate void onCallback();

    private Timer netTickTimer=new Timer(netTickRate);

    public event onCallback ConnectedToServer;

    public bool IsServer
    {
        get
        {
            return server!=null;
        }
    }
    public bool IsClient
    {
        get
        {
            return client!=null;
        }
    }
    public bool IsConnecting
    {
        get
        {
            // connecting is set when a connection starts and is cleared only by a client timeout,
            // so the !IsConnected test is what ends this state.
            return connecting&&!IsConnected;
        }
    }
    public bool IsConnected
    {
        get
        {
            if(connection==null)
            {
                return false;
            }
            if(IsServer)
            {
                // A server counts as connected while its peer is running, even with no clients.
                return server.server.Status==NetPeerStatus.Running;
            }
            else if (IsClient)
            {
                return client.client.ConnectionStatus==NetConnectionStatus.Connected;
            }
            return false;
        }
    }
    public ClientInfo[] connectedClients
    {
        get
        {
            if(IsServer)
            {
                return server.connectedClients;
            }
            // Returns null on a client or when idle.
            return null;
        }
    }
    public void ServerReady()
    {
        // Has no effect unless this peer is a running server.
        if(IsConnected&&IsServer)
        {
            server.readyForClients=true;
            OnServerReady();
        }
    }
    protected virtual void OnServerReady()
    {

    }
    /*
     * NETWORK FUNCTIONS
     */

    public float Ping()
    {
        if(IsClient)
        {
            // Client latency is in seconds, which is why NetDebug multiplies it by 1000. A server
            // always reports 0.
            return client.latency;
        }
        return 0;
    }

    public NetPeerStatistics GetStatistics()
    {
        if(connection!=null)
        {
            return connection.peer.Statistics;
        }
        // Null while idle; NetDebug.update skips sampling in that case.
        return null;
    }
    public void CreateServer(int port)
    {
        // Ignored while any connection exists. stop() clears connection so a new one can be
        // created.
        if(connection!=null)
        {
            return;
        }
        connecting=true;
        // Incoming events reach onNetworkPacket through this callback.
        server=new Server(port,onNetworkPacket);
        connection=server;
        start ();
    }

    public void ConnectServer(string ipAddress, int port)
    {
        if(connection!=null)
        {
            return;
        }
        connecting=true;
        client=new Client(ipAddress,port,onNetworkPacket);
        connection=client;
        // The timeout is restarted only for clients, and update checks it only while client is
        // set.
        connectTimeout.reset();
        lastConnectedIP=ipAddress;
        start ();
    }
    public virtual NetPeerConfiguration CreateNetPeerConfiguration(){
        // gameClass is passed as the Lidgren application identifier, which must match on server
        // and client for them to connect.
        NetPeerConfiguration netPeerConfig=new NetPeerConfiguration(gc.system.gameClass);
        return netPeerConfig;
    }
    /*
     * ON EVENT FUNCTIONS
     */
    public virtual void start()
    {
    }
    public virtual void stop()
    {
        if(connection!=null)
        {
            // Clearing all three references makes IsServer, IsClient and IsConnected false again.
            connection.stop();
            connection=null;
            client=null;
            server=null;
        }
    }
    public virtual void init()
    {

    }
    public virtual void fixedUpdate()
    {

    }
    public virtual void update()
    {
        // A client that is still not connected 8 seconds after ConnectServer is dropped. The
        // references are cleared and the failure dialog is shown.
        if(connectTimeout.expired()&&client!=null&&!IsConnected)
        {
            Debug.Log("Client Connect Timeout");
            PopupDialogUI.QuickConfirm("Connection Failed","Failed to connect to the server","Okay",null);
            LoadingUI.Close();
            client=null;
            connection=null;
            connecting=false;
        }
        netDebug.update();
        if(netTickTimer.expired())
        {
            // The tick fires at most once per update call, so the tick rate is also limited by how
            // often update runs.
            onNetTick();
            netTickTimer.reset();
        }
    }
    public void draw()
    {
        if(gc.system.networkDebug)
        {
            netDebug.onDraw();
        }
    }
    public virtual void drawGizmos()
    {

    }
    public virtual void onGUI()
    {
        if(gc.system.networkDebug)
        {
            netDebug.OnGUI();
        }
    }
    public virtual void onNetTick()
    {

    }
    public void onNetworkPacket(NetworkEvent evt)
    {
        // Packets are dropped when no game instance exists.
        if(EGame.i==null)
            return;
        try
        {
            // The cast happens before the switch, so a message of another type lands in the catch
            // block.
            NetIncomingMessage msg=(NetIncomingMessage)evt.message;
            switch(evt.type)
            {
                case NetworkPacketType.Connect:
                    if(IsServer)
                    {
                        onClientConnect(evt.client);
                    }
                    if(IsClient)
                    {
                        // A fresh ClientInfo is created on every connect, before the subclass hook
                        // runs and before localReady is set.
                        localClientInfo=new ClientInfo();
                        onServerConnect();
                        localReady=true;
                    }
                    break;
                case NetworkPacketType.Disconnect:
                    if(IsServer)
                    {
                        onClientDisconnect(evt.client);
                    }
                    if(IsClient)
                    {
                        netManager.Shutdown();
                        // connection is cleared before the hook, so IsConnected is false inside
                        // onServerDisconnect. client is cleared only afterwards, so IsClient is
                        // still true there. The reason is read as a string from the message.
                        connection=null;
                        onServerDisconnect(evt.message.ReadString());
                        client=null;
                    }
                    break;
                case NetworkPacketType.Shutdown:
                    connection=null;
                    netManager.Shutdown();
                break;
                // All subject and observer packet types are handled by NetManager.
                case NetworkPacketType.Subject_Add:
                case NetworkPacketType.Subject_Remove:
                case NetworkPacketType.Subject_Update:
                case NetworkPacketType.Subject_Message:
                case NetworkPacketType.Observer_SubjectID:
                case NetworkPacketType.Observer_Loading:
                case NetworkPacketType.Observer_Ready:
                netManager.ReceiveSubjectPacket(evt);
                break;
                case NetworkPacketType.Event:
                if(IsServer)
                {
                    onReceiveServerEvent(evt.client,msg);
                }
                else if(IsClient)
                {
                    onReceiveClientEvent(msg);
                }
                break;
            }
        }catch(Exception e)
        {
            Debug.LogError(e);
            // The UI work is queued to the main thread. The dialog's button exits to the main
            // menu, and a report containing the exception and the stack trace is sent through
            // Logmister.
            ThreadEvents.AddThreadMessage(Threads.Main,(ThreadMessage msg)=>{
                PopupDialogUI.Open(new PopupDialog(){title="Network Error",body="Your current spell was fubar.\nReport this to Support!",buttons=new string[]{"Okay"},onDialogEvent=delegate(int btnIndex) { EGame.i.ExitToMainMenu(true); }});
                SupportTicket ticket=new SupportTicket(){title="Network Error: "+SteamAPI.GetPersonaName(),body="There was an error in::\n"+e+"\nDetails\n"+Environment.StackTrace,email="disabled"};
                Logmister.SendTicket(ticket,delegate(string data){});
            });
        }
    }
    protected virtual void onReceiveServerEvent(ClientInfo client,NetIncomingMessage msg){
    }
    protected virtual void onReceiveClientEvent(NetIncomingMessage msg)
    {
    }
    public NetOutgoingMessage CreateMessage(int bufferSize=0)
    {
        if(connection!=null)
        {
            return connection.peer.CreateMessage(bufferSize);
        }
        // Null while idle, like CreatePacket's false result.
        return null;
    }
    public bool CreatePacket(NetworkPacketType eventType, out NetworkEvent evt,int bufferSize=0){
        if (connection != null) {
            evt = new NetworkEvent ();
            evt.type = eventType;
            // Packets default to reliable ordered delivery on sequence channel 0.
            evt.deliveryMethod = NetDeliveryMethod.ReliableOrdered;
            evt.sequienceID = 0;
            //lets try to allocate a probable size while creating the message to save a few resize-send steps
            if (bufferSize == 0) {
                evt.message = connection.peer.CreateMessage (1);
            } else {
                // One extra byte is reserved for the type byte written below: a bufferSize of 16
                // allocates 17.
                evt.message = connection.peer.CreateMessage (bufferSize+1);
            }
            // The type byte goes first so the receiver can read the packet type before the
            // payload.
            evt.message.Write((byte)eventType);
            return true;
        }
        // With no connection, evt has no message and false is returned; callers should check the
        // result before sending.
        evt=new NetworkEvent();
        return false;
    }
    /// <summary>
    /// Both receiver overloads send through the server peer, so only the host can call them.
    /// </summary>
    public void SendEvent(List<NetConnection> receivers,NetworkEvent evt)
    {
        if(evt.type==NetworkPacketType.Undefined){
            Debug.LogError("Unknown Network Packet");
            return;
        }

        server.server.SendMessage(evt.message,receivers,evt.deliveryMethod,evt.sequienceID);
    }
    public void SendEvent(NetConnection receiver,NetworkEvent evt)
    {
        if(evt.type==NetworkPacketType.Undefined){
            Debug.LogError("Unknown Network Packet");
            return;
        }

        NetSendResult sendResult=server.server.SendMessage(evt.message,receiver,evt.deliveryMethod,evt.sequienceID);
    }
    public void SendEvent(NetworkEvent evt)
    {
        if(evt.type==NetworkPacketType.Undefined){
            Debug.LogError("Unknown Network Packet");
            return;
        }
        else if(IsServer){
            Debug.LogError("You're a server, so you can't send yourself a client event");
            return;
        }
        client.client.SendMessage(evt.message,evt.deliveryMethod,evt.sequienceID);
    }
    /*
     * ON CONNECT FUNCTIONS
     */
    protected virtual void onClientConnect(ClientInfo client){}
    protected virtual void onClientDisconnect(ClientInfo client){}
    protected virtual void onServerConnect(){}
    protected virtual void onServerDisconnect(string reason){}
    /*
     * NETWORK WORLD FUNCTIONS
     */
    public void RegisterSubject(INetworkSubject subject)
    {
        netManager.RegisterSubject(subject);
    }
    public void UnregisterSubject(INetworkSubject subject)
    {
        netManager.UnregisterSubject(subject);
    }
    public List<NetworkObserver> getObservers()
    {
        return netManager.observers;
    }
    public List<INetworkSubject> GetAllSubjects()
    {
        return netManager.GetAllSubjects();
    }
    public INetworkSubject GetNetworkSubject(ushort uniqueID)
    {
        return netManager.GetSubject(uniqueID);
    }
    /// <summary>
    /// The base returns null; subclasses map a subject type id to a new subject.
    /// </summary>
    public virtual INetworkSubject CreateNetworkSubject(byte subjectTypeID)
    {
        return null;
    }
    public virtual void OnNetworkSubjectAdded(INetworkSubject networkSubject)
    {
    }
    public virtual void OnNetworkSubjectRemoved(INetworkSubject subject)
    {

    }
    public void RegisterObserverChannel(NetworkObserver networkObserver, int p)
    {
        netManager.RegisterObserverChannel(networkObserver,p);
    }

    public void UnregisterObserverChannel(NetworkObserver networkObserver, int p)
    {
        netManager.UnregisterObserverChannel(networkObserver,p);
    }
    public virtual void OnClientObserverLoading(ushort worldID)
    {
        
    }

    public virtual void OnClientObserverReady(ushort worldID)
    {
        
    }
    public virtual void OnClientReceiveObserverHost(ushort hostSubjectID)
    {

    }
}
