// The start: plays Unity's part. It builds the scene's root objects (uSystem, the UI manager with its view and
// camera, the "__Load" panel), runs the frame loop until the game quits, and hands lines typed on standard input
// to the page stand-in as UI events ("EVENT_NAME json-args...") or to Input as key presses ("key KeyCode").
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		GameObject system = new GameObject("uSystem");
		system.SetActive(false);
		uSystem sys = system.AddComponent<uSystem>();
		sys.netClass = "ENet";
		sys.gameClass = "EGame";
		sys.appDataName = "EdgeOfSpace";
		sys.scale = 32;
		sys.zoom = 18;
		sys.soundChannels = 20;
		system.SetActive(true);

		GameObject ui = new GameObject("UIManager");
		ui.SetActive(false);
		ui.AddComponent<Camera>();
		ui.AddComponent<UIManager>();
		ui.AddComponent<CoherentUIView>();
		ui.AddComponent<TypedInput>();
		ui.SetActive(true);

		new GameObject("__Load");

		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				TypedInput.lines.Enqueue(line);
		});
		reader.IsBackground = true;
		reader.Start();

		FrameLoop.Run();
		Environment.Exit(0);
		return 0;
	}
}

// Hands typed lines to the game once a frame, on the main thread.
public class TypedInput : MonoBehaviour
{
	public static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

	void Update()
	{
		string line;
		while (lines.TryDequeue(out line))
		{
			line = line.Trim();
			if (line.Length == 0) continue;
			int space = line.IndexOf(' ');
			string name = space < 0 ? line : line.Substring(0, space);
			string rest = space < 0 ? string.Empty : line.Substring(space + 1);
			if (name == "key")
			{
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
				FrameLoop.SetKey(key, true);
				FrameLoop.SetKey(key, false);
				continue;
			}
			try { GetComponent<CoherentUIView>().View.Raise(name, rest); }
			catch (Exception e) { Debug.LogError(e); }
		}
	}
}
