using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("gc")]
public class WebPanelTests
{
	[Fact]
	public void ApiAnswersTheRightPasswordAndRefusesOthers()
	{
		string home = Path.Combine(Path.GetTempPath(), "eos-web-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("HOME", home);
		gc.system = new GameObject().AddComponent<uSystem>();
		Directory.CreateDirectory(gc.system.appDataPath);
		EGame.i = new EGame();
		Settings settings = Settings.Load(new KeyMapper());
		settings.password = "old";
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
			for (int tries = 0; refused == null; tries++)
			{
				try { refused = http.Send(post("wrong")); }
				catch (HttpRequestException) when (tries < 50) { Thread.Sleep(100); }
			}
			Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
			Assert.Equal("old", settings.password);

			HttpResponseMessage answered = http.Send(post("old"));
			Assert.Equal(HttpStatusCode.OK, answered.StatusCode);
			Assert.Contains("\"fresh\"", answered.Content.ReadAsStringAsync().Result);
			Settings saved;
			Assert.True(Settings.LoadFromFile(gc.system.appDataPath + "settings.dat", out saved));
			Assert.Equal("fresh", saved.password);
		}
		finally
		{
			WebPanel.Shutdown();
		}
		Assert.ThrowsAny<HttpRequestException>(() => new HttpClient().Send(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:1338/")));
	}
}
