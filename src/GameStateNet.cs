/*
 * Syncs a single GameState value to every network scope and handles clients reporting that their
 * world is ready. Add and Update events carry the state as one byte; Message events start with a
 * GameStateMessage byte. SendWorldReady writes ClientWorldReady followed by a ushort world ID. On
 * the receiving side, OnClientWorldReady reads that ID back and either queues the client while the
 * state is Initializing or sets it up at once. SetupClient points the client's observer at the
 * world, opens the entity channel, and spawns the client's player entity when its host subject is
 * a PlayerLink without one.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

public enum GameState
{
    Initializing = 0,
    Running,
    ServerRestart,
    Paused,
    WorldReady
}

public enum GameStateMessage
{
    ClientWorldReady,
    setState,
    setupClient
}

public class GameStateNet : INetworkSubject
{
    public GameState gameState;

    private NetworkSubjectInfo _info = new NetworkSubjectInfo();
    /// <summary>
    /// Filled only while gameState is Initializing; each entry pairs the client with the world ID
    /// it reported.
    /// </summary>
    public List<ClientConnect> readyClients = new List<ClientConnect>();

    public GameStateNet()
    {
        info.networkScope = NetworkScope.All;
    }

    public NetworkSubjectInfo info
    {
        get { return _info; }
    }
    public byte SubjectTypeID
    {
        get { return (byte)NetSubjects.GameState; }
    }
    public int SubjectChannelID
    {
        get { return (int)NetChannel.State; }
    }
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
            case SubjectEvent.Update:
                // The state is sent as one byte, matching the ReadByte cast in ReceivePacket.
                evt.message.Write((byte)gameState);
                break;
            default:
                break;
        }
    }
    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
            case SubjectEvent.Update:
                gameState = (GameState)evt.message.ReadByte();
                break;
            case SubjectEvent.Message:
                // A Message payload begins with a GameStateMessage byte; only ClientWorldReady is
                // acted on, and other values are ignored.
                GameStateMessage msg = (GameStateMessage)evt.message.ReadByte();

                switch (msg)
                {
                    case GameStateMessage.ClientWorldReady:
                        OnClientWorldReady(evt);
                        break;
                }
                break;
            default:
                break;
        }
    }

    private void OnClientWorldReady(NetworkEvent evt)
    {
        // Reads the ushort that SendWorldReady writes right after the message byte.
        ushort worldID = evt.message.ReadUInt16();

        if (gameState == GameState.Initializing)
        {
            readyClients.Add(new ClientConnect() { info = evt.client, worldID = worldID });
        }
        else
        {
            SetupClient(evt.client, worldID);
        }
    }

    public void SetupClient(ClientInfo client, ushort worldID)
    {
        client.observer.worldID = worldID;
        // Subscribes the client's observer to the Entities channel, so entity updates start
        // reaching it after its world is ready.
        client.observer.AddChannel((int)NetChannel.Entities);

        // Spawn the client entity
        ushort hostSubjectID = client.observer.hostSubjectID;
        // The spawn happens only when the host subject exists, is a PlayerLink and has no player
        // entity yet, so a repeated ready report does not spawn a second entity.
        INetworkSubject subject = gc.net.GetNetworkSubject(hostSubjectID);

        if (subject != null)
        {
            if (subject.SubjectTypeID == (byte)NetSubjects.PlayerLink)
            {
                PlayerLink player = (PlayerLink)subject;

                if (player.playerEntity == null)
                    player.SpawnPlayerEntity();
            }
        }
    }

	public void SendWorldReady(ushort worldID)
	{
		NetOutgoingMessage message = gc.net.CreateMessage( 1 );
		// Layout must match ReceivePacket: message byte first, then the ushort world ID that
		// OnClientWorldReady reads.
		message.Write((byte)GameStateMessage.ClientWorldReady);
		message.Write(worldID);

		info.SendSubjectMessage(this, false, message);
	}

    public void OnDisconnected()
    {
    }
}
