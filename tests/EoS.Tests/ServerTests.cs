using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// runs the start program as a person starts a dedicated server; alone, as it holds the web panel's port
[Collection("Unity scene")]
public class ServerTests
{
	[Fact]
	public async Task DedicatedServerAnswersItsWebPanelAndEndsWhenShutDown()
	{
		string home = Path.Combine(Path.GetTempPath(), "eos-server-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(home);
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// The panel uses fixed port 1338; Start throws if another process already holds it.
		var panel = new TcpListener(IPAddress.Loopback, 1338);
		panel.Start(); // the port is free: the answers below come from this server
		panel.Stop();

		var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (string arg in new[] { typeof(Program).Assembly.Location, "#dedserver", "port=" + port }) info.ArgumentList.Add(arg);
		// Only the child process gets this HOME, so its files go to a temporary directory.
		info.Environment["HOME"] = home;
		using Process server = Process.Start(info);
		server.BeginOutputReadLine();
		server.BeginErrorReadLine();
		try
		{
			var http = new HttpClient();
			// Basic credentials made of an empty user name and an empty password.
			http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(":")));
			string status = null;
			for (int tries = 0; status == null; tries++)
			{
				try { status = await http.GetStringAsync("http://127.0.0.1:1338/api/world/getStatus"); }
				catch (HttpRequestException) when (tries < 600) { await Task.Delay(100); }
			}
			Assert.StartsWith("{\"successful\":true", status);
			Assert.Contains("<script src=\"index.js\">", await http.GetStringAsync("http://127.0.0.1:1338/web/main.htm"));
			Assert.Contains("api(\"log/chat\")", await http.GetStringAsync("http://127.0.0.1:1338/web/index.js"));

			await http.GetStringAsync("http://127.0.0.1:1338/api/world/ShutdownServer");
			Assert.True(server.WaitForExit(30000));
			// A shutdown through the panel must end the process with exit code 0.
			Assert.Equal(0, server.ExitCode);
		}
		finally
		{
			// Kills the whole process tree so a failed test does not leave a server holding the
			// port.
			if (!server.HasExited) server.Kill(true);
		}
	}
}
