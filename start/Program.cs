// The start: plays Unity's part. It builds the scene's root objects (uSystem, the UI manager with its view and
// camera, the "__Load" panel), or with scene=NAME a scene of its own, runs the frame loop until the game quits, and hands lines typed on standard input
// to the page stand-in as UI events ("EVENT_NAME json-args...") or to Input as key presses ("key KeyCode [seconds held]") and the mouse's screen position ("mouse X Y"),
// or to the IMGUI stand-in ("click LABEL", "focus NAME", "clipboard TEXT").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		FrameLoop.NoGraphics = SettingsInitializer.server; // a dedicated server runs headless, as Unity's -batchmode -nographics
		string scene = Array.Find(args, a => a.StartsWith("scene="));
		if (scene == null) BuildScene(); else BuildScene(scene.Substring(6));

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

	// the scene's root objects; returns the UI manager's object
	public static GameObject BuildScene()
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
		return ui;
	}

	// a scene of its own: one object of that name with an orthographic camera and that script, and what the script's fields name
	public static GameObject BuildScene(string name)
	{
		GameObject scene = new GameObject(name);
		scene.SetActive(false);
		scene.AddComponent<Camera>().orthographic = true;
		Component script = scene.AddComponent(Type.GetType(name + ", EoS"));
		foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			if (typeof(Component).IsAssignableFrom(field.FieldType)) field.SetValue(script, scene.AddComponent(field.FieldType));
			else if (field.FieldType == typeof(Material)) field.SetValue(script, new Material((Shader)null));
		scene.AddComponent<TypedInput>();
		scene.SetActive(true);
		return scene;
	}
}

// Hands typed lines to the game once a frame, on the main thread. Once the game is up it first sends what the
// page's script sends when it has loaded: READY, then UI_BINDINGS_READY, then its toolbar's 8 item slots.
public class TypedInput : MonoBehaviour
{
	public static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
	readonly Dictionary<KeyCode, float> held = new Dictionary<KeyCode, float>();
	bool pageLoaded;

	void Update()
	{
		if (!pageLoaded && EGame.i != null && GetComponent<UIManager>().enabled)
		{
			pageLoaded = true;
			GetComponent<CoherentUIView>().View.Raise("READY");
			GetComponent<CoherentUIView>().View.Raise("UI_BINDINGS_READY");
			for (int i = 0; i < 8; i++)
				GetComponent<CoherentUIView>().View.Raise("itemsOnRegisterItemSlot", "\"toolbar" + i + "\" \"" + SlotInfo.toolbarSlots[i] + "\"");
		}
		foreach (KeyValuePair<KeyCode, float> k in new List<KeyValuePair<KeyCode, float>>(held))
			if (Time.time >= k.Value) { FrameLoop.SetKey(k.Key, false); held.Remove(k.Key); }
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
				string[] k = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), k[0], true);
				FrameLoop.SetKey(key, true);
				held[key] = Time.time + (k.Length > 1 ? float.Parse(k[1], CultureInfo.InvariantCulture) : 0f);
				continue;
			}
			if (name == "click") { FrameLoop.Click(rest); break; } // one click a frame: the lines after it wait for the next
			if (name == "focus") { GUI.FocusControl(rest); continue; }
			if (name == "clipboard") { ClipboardHelper.clipBoard = rest; continue; }
			if (name == "mouse")
			{
				string[] m = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				FrameLoop.SetMousePosition(float.Parse(m[0], CultureInfo.InvariantCulture), float.Parse(m[1], CultureInfo.InvariantCulture));
				continue;
			}
			try { GetComponent<CoherentUIView>().View.Raise(name, rest); }
			catch (Exception e) { Debug.LogError(e); }
		}
	}
}
