using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Lidgren.Network;
using Xunit;

[Collection("gc")]
public class NetworkTests
{
	[Fact]
	public void ClientSendsCustomDataThatTheServerReadsBackEqual()
	{
		gc.system = new UnityEngine.GameObject().AddComponent<uSystem>();
		gc.system.gameClass = "EGame";
		gc.net = new Net();
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();

		var atServer = new BlockingCollection<NetworkEvent>();
		var atClient = new BlockingCollection<NetworkEvent>();
		var server = new Server(port, atServer.Add) { readyForClients = true };
		var client = new Client("127.0.0.1", port, atClient.Add);
		try
		{
			// The client's Connect event means the link is up before anything is sent.
			Assert.True(atClient.TryTake(out NetworkEvent connected, 5000));
			Assert.Equal(NetworkPacketType.Connect, connected.type);

			var sent = new CustomData();
			// One value of each type CustomData carries, each of which must come back equal.
			sent.add("hp", 12); sent.add("name", "Rook"); sent.add("speed", 2.5f); sent.add("on", true);
			sent.add("id", 7L); sent.add("blob", new byte[] { 1, 2, 3 }); sent.add("at", new Point(4, -5));
			NetOutgoingMessage msg = client.client.CreateMessage(0);
			// The leading type byte is what makes the server report this as an Event.
			msg.Write((byte)NetworkPacketType.Event);
			sent.Send(msg);
			client.client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered, 0);

			NetworkEvent evt;
			do Assert.True(atServer.TryTake(out evt, 5000)); while (evt.type != NetworkPacketType.Event);
			var received = new CustomData();
			received.Receive((NetIncomingMessage)evt.message);
			Assert.Equal(sent._data, received._data);
			// With one client, index 0 is the connection that sent the message.
			Assert.Same(server.connectedClients[0], evt.client);
		}
		finally
		{
			client.stop();
			server.stop();
		}
	}

	[Fact]
	public void AnItemEmptiedOnOneSideArrivesEmpty()
	{
		ContentTests.ShippedGame();
		gc.system = new UnityEngine.GameObject().AddComponent<uSystem>();
		gc.system.gameClass = "EGame";
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();

		var atServer = new BlockingCollection<NetworkEvent>();
		var atClient = new BlockingCollection<NetworkEvent>();
		var server = new Server(port, atServer.Add) { readyForClients = true };
		var client = new Client("127.0.0.1", port, atClient.Add);
		try
		{
			Assert.True(atClient.TryTake(out NetworkEvent connected, 5000));
			NetOutgoingMessage msg = client.client.CreateMessage(0);
			msg.Write((byte)NetworkPacketType.Event);
			Item.ItemEmpty.Send(msg);
			client.client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered, 0);

			NetworkEvent evt;
			do Assert.True(atServer.TryTake(out evt, 5000)); while (evt.type != NetworkPacketType.Event);
			// The item starts out non-empty, so a Receive that changes nothing fails the check.
			var held = new Item { TangibleGUID = "Helmet.Miner", Charges = 1 };
			held.Receive((NetIncomingMessage)evt.message);
			Assert.True(held.isEmpty());
		}
		finally
		{
			client.stop();
			server.stop();
		}
	}

	[Fact]
	public void RemotePlayersMouseButtonCarriesItsAmmoCount()
	{
		gc.net = new Net();
		// Created without running its constructor; only the fields that ReceiveMessage touches are
		// needed.
		var player = (PlayerEntity)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(PlayerEntity));
		var network = new PlayerNetwork(player);
		// as SendButtonState writes it: the button, has-ammo true and its pad bits, then 3 rounds
		byte[] bytes = { (byte)PlayerNetworkMessage.ButtonRightDown, 1, 3 };
		// The message constructor is not public; 24 is the length in bits, 3 bytes × 8.
		var msg = (NetIncomingMessage)System.Activator.CreateInstance(typeof(NetIncomingMessage), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { NetIncomingMessageType.Data, null, bytes, 24 }, null);
		network.ReceiveMessage(msg);
		Assert.True(player.RightTriggerDown);
		Assert.Equal(3, network.currentAmmoForTool);
	}
}
