// Stand-in for the makers' tangible service (the gateway that TangibleGateway calls at tangibles.example): a program
// that serves, on 127.0.0.1:1339 (or the address in TANGIBLE_SERVICE, the setting TangibleGateway reads too), the two
// calls the tangible editor makes, from the shipped tangibles (Resources/OutputSettings.json): resource_get_webpath
// (the path of a type's view script) and resource_get_type (THEME_RESULT: an entry for each tangible of that type,
// its guid, its name and, third, the tangible).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public static class TangibleService
{
	public static void Main()
	{
		Console.WriteLine("Tangible service stand-in on " + Serve());
		Thread.Sleep(Timeout.Infinite);
	}

	// Starts serving on a background thread; returns the address.
	public static string Serve()
	{
		string address = Environment.GetEnvironmentVariable("TANGIBLE_SERVICE") ?? "127.0.0.1:1339";
		string settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "OutputSettings.json"));
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://" + address + "/");
		listener.Start();
		Thread serving = new Thread(() =>
		{
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string call = context.Request.QueryString["type"], type = context.Request.QueryString["augmentation_type"];
				JsonObject answer = null;
				if (call == "resource_get_webpath")
					answer = new JsonObject { ["webpath"] = "/scripts/type-views/" + type + ".js" };
				else if (call == "resource_get_type")
				{
					JsonArray entries = new JsonArray();
					foreach (JsonNode line in JsonNode.Parse(settings)["tangibles"].AsArray())
					{
						JsonNode tangible = JsonNode.Parse((string)line);
						if ((string)tangible["type"] == type)
							entries.Add(new JsonObject { ["guidstring"] = (string)tangible["guidstring"], ["Name"] = (string)(tangible["name"] ?? tangible["guidstring"]), ["data"] = tangible });
					}
					answer = new JsonObject { ["THEME_RESULT"] = entries };
				}
				context.Response.StatusCode = answer != null ? 200 : 404;
				context.Response.ContentType = "application/json";
				byte[] body = Encoding.UTF8.GetBytes(answer != null ? answer.ToJsonString() : "{}");
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		});
		serving.IsBackground = true;
		serving.Start();
		return address;
	}
}
