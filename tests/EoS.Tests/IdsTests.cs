using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Xunit;

[Collection("gc")]
public class IdsTests
{
	[Fact]
	public void ClientRebuildsTheGameStateSubjectFromTheIdsTheServerSends()
	{
		gc.system = new UnityEngine.GameObject().AddComponent<uSystem>();
		gc.system.gameClass = "EGame";
		var net = new ENet();
		gc.net = net;
		// Binding port 0 makes the OS pick a free port, which is released so the Server can bind
		// it.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();

		var atServer = new BlockingCollection<NetworkEvent>();
		var atClient = new BlockingCollection<NetworkEvent>();
		var server = new Server(port, atServer.Add) { readyForClients = true };
		var client = new Client("127.0.0.1", port, atClient.Add);
		net.server = server;
		net.connection = server;
		try
		{
			var serverSide = new NetManager();
			var state = new GameStateNet { gameState = GameState.WorldReady };
			serverSide.RegisterSubject(state);

			NetworkEvent evt;
			// Other events may come first, so skip to Connect; each wait is capped at 5 s so a
			// lost event fails the test instead of hanging it.
			do Assert.True(atServer.TryTake(out evt, 5000)); while (evt.type != NetworkPacketType.Connect);
			// as EGameNet.onClientConnect: a new client is given channel 0 only
			serverSide.RegisterObserverChannel(evt.client.observer, 0);
			serverSide.RegisterObserver(evt.client.observer, null);

			// The client only learns of the subject once the server has registered the observer on
			// channel 0.
			do Assert.True(atClient.TryTake(out evt, 5000)); while (evt.type != NetworkPacketType.Subject_Add);
			var clientSide = new NetManager();
			clientSide.ReceiveSubjectPacket(evt);
			var rebuilt = Assert.IsType<GameStateNet>(clientSide.GetSubject(state.info.uniqueID));
			// The client builds its own object from the ids in the packet instead of sharing the
			// server's instance.
			Assert.NotSame(state, rebuilt);
			Assert.Equal(GameState.WorldReady, rebuilt.gameState);
		}
		finally
		{
			client.stop();
			server.stop();
		}
	}
}
