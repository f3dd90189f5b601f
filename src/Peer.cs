/*
 * Base for Lidgren network peers. The constructor builds a NetPeerConfiguration with the listed
 * message types enabled, message recycling, automatic flushing and a 20 second timeout. A subclass
 * sets peer and calls start, which runs process on a new thread. process waits for incoming
 * messages and hands each one to onReceiveMessage until stop clears thread, then reports a
 * Shutdown event through the settings callback.
 */
using Lidgren.Network;
using UnityEngine;

public class Peer {
    public NetPeer peer;
    protected System.Threading.Thread thread;
    protected NetPeerConfiguration configuration;
    protected ConnectionType connectionType;
    protected ConnectionSettings settings;

    public Peer(ConnectionSettings settings) {
        this.settings = settings;
        configuration = gc.net.CreateNetPeerConfiguration();
        configuration.EnableMessageType(NetIncomingMessageType.ConnectionLatencyUpdated);
        configuration.EnableMessageType(NetIncomingMessageType.ConnectionApproval);
        configuration.EnableMessageType(NetIncomingMessageType.UnconnectedData);
        configuration.EnableMessageType(NetIncomingMessageType.StatusChanged);
        configuration.EnableMessageType(NetIncomingMessageType.ErrorMessage);
        configuration.EnableMessageType(NetIncomingMessageType.Error);
        configuration.EnableMessageType(NetIncomingMessageType.Data);
        configuration.UseMessageRecycling = true;
        configuration.AutoFlushSendQueue = true;
        configuration.ConnectionTimeout = 20f;
    }

    /// <summary>
    /// Defaults to local network time; subclasses can override it.
    /// </summary>
    public virtual double RemoteTime {
        get { return NetTime.Now; }
    }

    protected void SendEvent(NetworkEvent evt) {
        if (settings.eventCallback != null) {
            settings.eventCallback(evt);
        }
    }

    protected void start() {
        thread = new System.Threading.Thread(process);
        thread.Start();
    }

    public void stop() {
        thread = null;
        onStop();
    }

    void process() {
        try {
            // A null thread is the stop signal. Because WaitOne blocks until a message arrives,
            // the loop only sees the signal after its next wake-up.
            while (thread != null) {
                peer.MessageReceivedEvent.WaitOne();

                NetIncomingMessage msg = null;
                // Drains every queued message on each wake-up, checking thread and peer again
                // before each read so that stop ends the drain early.
                while (thread != null && peer != null && (msg = peer.ReadMessage()) != null) {
                    onReceiveMessage(msg);
                }
            }
            SendEvent(new NetworkEvent { type = NetworkPacketType.Shutdown });
        } catch (System.Exception e) {
            Debug.LogError(e + "\n" + System.Environment.StackTrace);
        }
    }

    protected virtual void onStop() { }

    protected virtual void onReceiveMessage(NetIncomingMessage msg) { }
}
