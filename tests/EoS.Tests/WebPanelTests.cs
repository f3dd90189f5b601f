using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using Lidgren.Network;
using UnityEngine;
using Xunit;

[Collection("gc")]
public class WebPanelTests
{
	[Fact]
	public void ApiAnswersTheRightPasswordAndRefusesOthers()
	{
		// a fresh HOME, set before uSystem is created, keeps settings.dat apart from other runs
		string home = Path.Combine(Path.GetTempPath(), "eos-web-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("HOME", home);
		gc.system = new GameObject().AddComponent<uSystem>();
		Directory.CreateDirectory(gc.system.appDataPath);
		EGame.i = new EGame();
		Settings settings = Settings.Load(new KeyMapper());
		settings.password = "old";
		// the settings are private to EGame, so the test's own object is put in by reflection
		typeof(EGame).GetField("settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EGame.i, settings);

		WebPanel.Start();
		try
		{
			var http = new HttpClient();
			Func<string, HttpRequestMessage> post = password => new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:1338/api/world/setPassword") {
				Content = new StringContent("new=fresh", Encoding.UTF8, "application/x-www-form-urlencoded"),
				Headers = { Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(":" + password))) }
			};
			HttpResponseMessage refused = null;
			// the panel starts listening in the background, so refused connections are retried
			// every 100 ms; after 50 tries the exception is let through
			for (int tries = 0; refused == null; tries++)
			{
				try { refused = http.Send(post("wrong")); }
				catch (HttpRequestException) when (tries < 50) { Thread.Sleep(100); }
			}
			Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
			// a refused request must leave the password as it was
			Assert.Equal("old", settings.password);

			HttpResponseMessage answered = http.Send(post("old"));
			Assert.Equal(HttpStatusCode.OK, answered.StatusCode);
			Assert.Contains("\"fresh\"", answered.Content.ReadAsStringAsync().Result);
			Settings saved;
			// the new password is written to settings.dat, not only held in memory
			Assert.True(Settings.LoadFromFile(gc.system.appDataPath + "settings.dat", out saved));
			Assert.Equal("fresh", saved.password);
		}
		finally
		{
			WebPanel.Shutdown();
		}
		// after Shutdown port 1338 no longer answers at all
		Assert.ThrowsAny<HttpRequestException>(() => new HttpClient().Send(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:1338/")));
	}

	[Fact]
	public void ChatLogListsWhatPlayersSaidInOrderButNoCommand()
	{
		gc.system = new GameObject().AddComponent<uSystem>();
		gc.system.gameClass = "EGame";
		gc.net = new Net();
		// the OS hands out a free port, which is released at once for the server to take
		var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var atServer = new BlockingCollection<NetworkEvent>();
		var atClient = new BlockingCollection<NetworkEvent>();
		// readyForClients lets the server accept the client
		gc.net.connection = gc.net.server = new Server(port, atServer.Add) { readyForClients = true };
		var client = new Client("127.0.0.1", port, atClient.Add);
		var link = new PlayerLink();
		gc.net.RegisterSubject(link);
		var log = new WebLogController();
		try
		{
			Assert.True(atClient.TryTake(out NetworkEvent connected, 5000));
			foreach (string line in new[] { "hello", "/help", "bye" })
			{
				NetOutgoingMessage msg = client.client.CreateMessage(0);
				msg.Write((byte)NetworkPacketType.Event);
				msg.Write((byte)ChatPacket.Speak);
				msg.Write((ushort)0);
				msg.Write(line);
				client.client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered, 0);
				NetworkEvent evt;
				// other events, such as the connect, are passed over until the chat packet
				// arrives, waiting up to 5 s each
				do Assert.True(atServer.TryTake(out evt, 5000)); while (evt.type != NetworkPacketType.Event);
				// the sender is tied to the registered PlayerLink so the speaker can be named
				evt.client.observer = new NetworkObserver(null) { hostSubjectID = link.info.uniqueID };
				new ChatNet().ReceivePacket(SubjectEvent.Message, evt);
			}
			// "/help" is a command and stays out of the log; both lines keep the order they were
			// sent in
			Assert.Contains("\"result\":[\"guest: hello\",\"guest: bye\"]", log.chat(new Dictionary<string, string>()));
		}
		finally
		{
			client.stop();
			gc.net.server.stop();
		}
	}
}
