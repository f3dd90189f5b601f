/**
 * The Lidgren Client that connects to the server through a socket.
 * */
public class Client : Peer
{
    /// <summary>
    /// The Lidgren client created in the constructor. Peer also holds it as peer, so base logic
    /// uses the same instance.
    /// </summary>
    public Lidgren.Network.NetClient client;
    public float latency;
    /// <summary>
    /// Replaced by the sender of every incoming message. Until the first message it is null.
    /// </summary>
    public Lidgren.Network.NetConnection serverConnection;
    public Client(string ipAddress, int port, onNetworkEvent netEvent) : base(new ConnectionSettings() { eventCallback = netEvent, connectionType = ConnectionType.Client, ipAddress = ipAddress, port = port})
    {
        client = new Lidgren.Network.NetClient(configuration);
        peer = client;
        // The client is started before Connect, then Peer.start runs; the client must be running
        // before it can connect.
        client.Start();
        client.Connect(ipAddress, port);
        start();
    }
    /// <summary>
    /// Gives the server's clock through the connection. Before any message has arrived it falls
    /// back to local NetTime.
    /// </summary>
    public override double RemoteTime { get { if (serverConnection != null) return serverConnection.GetRemoteTime(Lidgren.Network.NetTime.Now); else return Lidgren.Network.NetTime.Now; } }
    protected override void onReceiveMessage(Lidgren.Network.NetIncomingMessage msg) {

        serverConnection = msg.SenderConnection;
        switch (msg.MessageType)
        {
            case Lidgren.Network.NetIncomingMessageType.StatusChanged:
                // Only Connected and Disconnected become events; other connection statuses are
                // read and dropped.
                Lidgren.Network.NetConnectionStatus status = (Lidgren.Network.NetConnectionStatus)(msg.ReadByte());

                switch (status)
                {
                    case Lidgren.Network.NetConnectionStatus.Connected:
                        SendEvent(new NetworkEvent() { type = NetworkPacketType.Connect, senderConnection = msg.SenderConnection, message = msg });
                        break;
                    case Lidgren.Network.NetConnectionStatus.Disconnected:
                        SendEvent(new NetworkEvent() { type = NetworkPacketType.Disconnect, senderConnection = msg.SenderConnection, message = msg });
                        break;
                }
                break;
            case Lidgren.Network.NetIncomingMessageType.Data:
                // The first byte of a data message is the packet type. The rest stays unread in
                // msg for the event handler.
                NetworkPacketType pType = (NetworkPacketType)msg.ReadByte();
                SendEvent(new NetworkEvent() { type = pType, message = msg, senderConnection = msg.SenderConnection });
                break;
            case Lidgren.Network.NetIncomingMessageType.ConnectionLatencyUpdated:
                latency = msg.ReadFloat();
                 break;
        }
        // The message goes back to Lidgren's pool after dispatch, so it should not be read once
        // this method returns.
        client.Recycle(msg);
    }

    protected override void onStop()
    {
        client.Disconnect("");
    }
}
