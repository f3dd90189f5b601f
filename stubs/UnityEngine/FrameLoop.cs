// The stand-in's frame loop: what the Unity player does each frame, for the start program (and tests) to run.
// Step runs one frame: pending Start calls, FixedUpdate (as many fixed steps as the clock owes), Update,
// coroutines, LateUpdate, OnPostRender for each enabled camera's scripts in depth order (none with NoGraphics), OnGUI, then the
// destruction of objects whose Destroy time has come (OnDestroy). Awake is sent when a script is added to an
// active GameObject, or when its GameObject is made active (SetActive), so the start can set fields first.
// Messages are found by name, private methods too; one that throws is logged and the frame goes on.
// After Application.Quit, the frame ends with OnApplicationQuit sent to every script, and Run returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class FrameLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly Stopwatch clock = new Stopwatch();
		static double lastFrame = -1;
		internal static bool quitRequested;

		// No graphics device, as Unity run headless (-batchmode -nographics): no camera renders.
		public static bool NoGraphics;

		// True once Application.Quit has ended a frame and OnApplicationQuit was sent.
		public static bool HasQuit { get; private set; }

		// Input and screen, set by the start between frames (safe from any thread).
		public static void SetKey(KeyCode key, bool down) { Input.Set(Input.Code(key), down); }
		public static void SetMouseButton(int button, bool down) { Input.Set(-1 - button, down); }
		public static void SetMousePosition(float x, float y) { Input.SetMouse(x, y); }
		public static void SetAxis(string axisName, float value) { Input.SetAxis(axisName, value); }
		public static void SetScreenSize(int width, int height) { Screen.width = width; Screen.height = height; }
		// A click on the button with that text, in the next OnGUI pass (a MouseUp event).
		public static void Click(string label) { GUI.clicked = label; }

		// Frames until Application.Quit, paced to Application.targetFrameRate, or when that is not set to 60 a second (a screen's vsync).
		public static void Run()
		{
			while (!HasQuit)
			{
				long start = Stopwatch.GetTimestamp();
				Step();
				int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				double left = 1.0 / rate - Stopwatch.GetElapsedTime(start).TotalSeconds;
				if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
			}
		}

		// One frame, as long as the real time since the last one.
		public static void Step()
		{
			if (!clock.IsRunning) clock.Start();
			double now = clock.Elapsed.TotalSeconds;
			float dt = lastFrame < 0 ? Time.fixedDeltaTime : (float)(now - lastFrame);
			lastFrame = now;
			Step(dt);
		}

		// One frame of the given length in seconds (capped at a third of a second, scaled by Time.timeScale).
		public static void Step(float deltaTime)
		{
			if (HasQuit) return;
			Time.frameCount++;
			Time.frameDelta = Math.Min(deltaTime, 1f / 3f) * Time.timeScale;
			Time.frameTime += Time.frameDelta;
			Input.BeginFrame();

			for (MonoBehaviour[] fresh; (fresh = scripts.Where(s => !s.started && Live(s)).ToArray()).Length > 0;)
				foreach (MonoBehaviour s in fresh) { s.started = true; Send(s, "Start"); }

			if (Time.fixedDeltaTime > 0f)
				while (Time.fixedTime + Time.fixedDeltaTime <= Time.frameTime)
				{
					Time.fixedTime += Time.fixedDeltaTime;
					Time.inFixedStep = true;
					try { SendAll("FixedUpdate"); } finally { Time.inFixedStep = false; }
				}

			SendAll("Update");
			StepCoroutines();
			SendAll("LateUpdate");

			if (!NoGraphics)
			{
				Camera[] cameras = objects.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components.OfType<Camera>())
					.Where(c => c.enabled && !c.destroyed).OrderBy(c => c.depth).ToArray();
				foreach (Camera cam in cameras)
					foreach (MonoBehaviour s in cam.gameObject.components.OfType<MonoBehaviour>().ToArray())
						if (s.started && Live(s)) Send(s, "OnPostRender");
			}

			Vector3 m = Input.mousePosition;
			Event.current.mousePosition = new Vector2(m.x, Screen.height - m.y);
			foreach (int code in Input.Pressed.Where(c => c < 0)) Gui(EventType.MouseDown);
			foreach (int code in Input.Released.Where(c => c < 0)) Gui(EventType.MouseUp);
			if (GUI.clicked != null) { Gui(EventType.MouseUp); GUI.clicked = null; }
			foreach (int code in Input.Released.Where(c => c >= 0)) { Event.current.keyCode = (KeyCode)code; Gui(EventType.KeyUp); }
			Event.current.keyCode = KeyCode.None;
			Gui(EventType.Layout);
			GUI.EndFrame();

			for (int i = 0; i < doomed.Count; i++)
				if (doomed[i].Value <= Time.frameTime) { Object o = doomed[i].Key; doomed.RemoveAt(i--); DestroyNow(o); }

			if (quitRequested)
			{
				foreach (MonoBehaviour s in scripts.ToArray()) if (!s.destroyed && s.awoken) Send(s, "OnApplicationQuit");
				HasQuit = true;
			}
		}

		// Lets go of the scene (its objects stay as they are, unrun) and restarts the clock and input, as for a fresh run.
		public static void Reset()
		{
			objects.Clear(); scripts.Clear(); coroutines.Clear(); doomed.Clear();
			Time.frameCount = 0; Time.frameTime = Time.frameDelta = Time.fixedTime = 0f;
			lastFrame = -1; clock.Reset();
			quitRequested = HasQuit = false;
			Input.Clear();
		}

		static bool Live(MonoBehaviour s) { return s.enabled && s.awoken && !s.destroyed && !s.gameObject.destroyed && s.gameObject.activeInHierarchy; }

		static void SendAll(string message)
		{
			foreach (MonoBehaviour s in scripts.ToArray()) if (s.started && Live(s)) Send(s, message);
		}

		static void Gui(EventType type)
		{
			Event.current.type = type;
			SendAll("OnGUI");
		}

		static void Send(MonoBehaviour target, string message)
		{
			MethodInfo method = Find(target.GetType(), message);
			if (method == null) return;
			try { method.Invoke(target, null); }
			catch (TargetInvocationException e) { Debug.Exception(e.InnerException); }
		}

		// The script's own method of that name, or one in a base class below MonoBehaviour; no parameters.
		static MethodInfo Find(Type type, string message)
		{
			if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return messages[(type, message)] = found;
		}

		// A script was added to a GameObject of the scene: it wakes at once if the object is active.
		internal static void Added(MonoBehaviour s, bool active)
		{
			scripts.Add(s);
			if (active) Wake(s);
		}

		internal static void Wake(MonoBehaviour s)
		{
			s.awoken = true;
			Send(s, "Awake");
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		// Runs the coroutine to its next yield and notes what it waits for.
		static void Advance(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.Exception(e); more = false; }
			if (!more) { co.done = true; return; }
			object wait = co.routine.Current;
			co.yieldFrame = Time.frameCount;
			if (wait is IEnumerator nested) wait = StartCoroutine(co.owner, nested);
			else if (wait is WaitForSeconds w) co.resumeAt = Time.frameTime + w.seconds;
			co.waitingFor = wait;
		}

		// Resumes, once a frame, each coroutine whose wait is over: not in the frame it yielded; after the
		// seconds of a WaitForSeconds; when a coroutine it waits for has ended.
		static void StepCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || co.owner.gameObject.destroyed) { co.done = true; continue; }
				if (co.yieldFrame >= Time.frameCount) continue;
				if (co.waitingFor is Coroutine inner && !inner.done) continue;
				if (co.waitingFor is WaitForSeconds && Time.frameTime < co.resumeAt) continue;
				Advance(co);
			}
			coroutines.RemoveAll(co => co.done);
		}

		internal static void Destroy(Object obj, float delay)
		{
			doomed.Add(new KeyValuePair<Object, float>(obj, Time.frameTime + delay));
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) Gone(c);
				go.transform.SetParent(null, false);
				objects.Remove(go);
			}
			else if (obj is Component c && !(c is Transform))
			{
				Gone(c);
				c.gameObject.components.Remove(c);
				return;
			}
			obj.destroyed = true;
		}

		static void Gone(Component c)
		{
			if (c is MonoBehaviour s && scripts.Remove(s) && s.awoken) Send(s, "OnDestroy");
			c.destroyed = true;
		}
	}
}
