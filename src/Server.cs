/*
 * Runs a Lidgren NetServer that admits clients into fixed session slots and turns incoming
 * messages into NetworkEvents. Connection approval is refused while readyForClients is false or
 * when no slot is free. An approved client gets a ClientInfo stored both in connectedClients and
 * on the connection's Tag, which later messages use to find it. Status changes raise Connect and
 * Disconnect events, and a disconnect frees the slot. Data messages raise an event typed by their
 * first byte, and handled messages are recycled; stopping disconnects each client and shuts the
 * server down.
 */
using Lidgren.Network;
using System;
using UnityEngine;

public class Server : Peer
{

    public NetServer server;

    /// <summary>
    /// The index is the client's sessionID; a null slot is free.
    /// </summary>
    public ClientInfo[] connectedClients = new ClientInfo[256];

    /// <summary>
    /// While false, each connection attempt is denied.
    /// </summary>
    public bool readyForClients = false;

    public Server(Int32 port, onNetworkEvent netEvent) : base(new ConnectionSettings() { eventCallback = netEvent, connectionType = ConnectionType.Server, port = port })
    {

        this.configuration.Port = port;
        this.configuration.MaximumConnections = 255;
        this.configuration.SendBufferSize = 196605;

        this.server = new NetServer(this.configuration);
        this.peer = server;

        UnityEngine.Debug.Log("Starting Server: " + server);

        this.server.Start();

        start();
    }

    /// <summary>
    /// Scans for the lowest empty slot and returns -1 when all are taken; for example, with slots 0
    /// and 1 used and slot 2 empty it returns 2.
    /// </summary>
    protected Int32 GetFreeClientID()
    {
        for (int i = 0; i < connectedClients.Length; ++i)
        {

            if (this.connectedClients[i] == null)
                return i;

        }

        return -1;
    }

    protected override void onReceiveMessage(NetIncomingMessage msg)
    {

        ClientInfo info = null;

        // Messages not tied to a connection have no SenderConnection, and info then stays null.
        NetConnection connection = msg.SenderConnection;

        if( connection != null )
        {

            info = (connection.Tag as ClientInfo);

        }

        switch (msg.MessageType)
        {

            case NetIncomingMessageType.ConnectionApproval:

                if (!this.readyForClients)
                {
                    Debug.Log("Denied Client, not ready.");
                    connection.Deny("DefaultMessage");
                    return;
                }

                info = new ClientInfo();

                info.sessionID = GetFreeClientID();

                if (info.sessionID == -1)
                {
                    Debug.Log("Denied Client, server full.");
                    connection.Deny("DefaultMessage");
                    return;
                }

                // The slot is claimed and tagged on the connection before Approve, so later
                // StatusChanged messages from this connection can find their ClientInfo.
                this.connectedClients[info.sessionID] = info;

                connection.Tag = info;

                info.connection = connection;
                info.observer = new NetworkObserver(info.connection);
                info.observer.client = info;

                connection.Approve();

                break;

            case NetIncomingMessageType.StatusChanged:

                // A StatusChanged payload is the status byte followed by a reason string, read in
                // that order.
                NetConnectionStatus status = (NetConnectionStatus)msg.ReadByte();

                string reason = msg.ReadString();

                UnityEngine.Debug.Log(status + " " + reason);

                // Connections without a ClientInfo have their status changes logged only.
                if (info == null)
                    break;

                switch (status)
                {
                    case NetConnectionStatus.Connected:


                        info.approved = true;

                        this.SendEvent(new NetworkEvent()
                        {

                            client = info,

                            type = NetworkPacketType.Connect,

                            message = msg,

                            senderConnection = msg.SenderConnection,

                        });

                        break;

                    case NetConnectionStatus.Disconnected:
                        info.approved = false;

                        this.SendEvent(new NetworkEvent()
                        {

                            client = info,

                            type = NetworkPacketType.Disconnect,

                            message = msg,

                            senderConnection = msg.SenderConnection,

                        });

                        // The slot is freed after the event is sent, so handlers still see the
                        // client; the ID can then go to the next approval.
                        this.connectedClients[info.sessionID] = null;

                        break;
                }

                break;

            case NetIncomingMessageType.ConnectionLatencyUpdated:
                if (info != null)
                {

                    // AverageRoundtripTime is Lidgren's smoothed round-trip time in seconds.
                    info.latancy = connection.AverageRoundtripTime;

                }

                break;

            case NetIncomingMessageType.Data:

                // The first data byte is the packet type; handlers read the rest of msg after it.
                NetworkPacketType packetType = (NetworkPacketType)msg.ReadByte();

                this.SendEvent(new NetworkEvent()
                {

                    client = info,

                    type = packetType,

                    message = msg,

                    senderConnection = msg.SenderConnection,

                });

                break;

            case NetIncomingMessageType.WarningMessage:
            case NetIncomingMessageType.DebugMessage:
            case NetIncomingMessageType.VerboseDebugMessage:
            case NetIncomingMessageType.ErrorMessage:
            case NetIncomingMessageType.Error:

                UnityEngine.Debug.Log(msg.ReadString());

                break;

        }

        // Recycling returns the message to Lidgren's pool, so handlers must not keep msg after
        // SendEvent returns.
        this.server.Recycle(msg);
    }

    protected override void onStop()
    {

        // Empty slots are skipped; each remaining client is disconnected before the server shuts
        // down.
        foreach (ClientInfo client in this.connectedClients)
        {

            if (client == null)
                continue;

            client.connection.Disconnect("Server stopped");

        }

        this.server.Shutdown("Server stopped");

        UnityEngine.Debug.Log("Server stopped.");

    }

}
