// Stand-in for Coherent UI's Coherent.UI.View (an HTML UI renderer's page): no page is drawn. What the game sends to
// the page (TriggerEvent) is printed, one line per call; what the page would send to the game is raised with Raise.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Coherent.UI.Binding;

namespace Coherent.UI
{
	public class View
	{
		readonly Dictionary<string, BoundEventHandle> calls = new Dictionary<string, BoundEventHandle>();

		// prints "ui> NAME [args as JSON]"
		public void TriggerEvent(string name) => Send(name);
		public void TriggerEvent<T1>(string name, T1 a1) => Send(name, a1);
		public void TriggerEvent<T1, T2>(string name, T1 a1, T2 a2) => Send(name, a1, a2);
		public void TriggerEvent<T1, T2, T3>(string name, T1 a1, T2 a2, T3 a3) => Send(name, a1, a2, a3);
		public void TriggerEvent<T1, T2, T3, T4>(string name, T1 a1, T2 a2, T3 a3, T4 a4) => Send(name, a1, a2, a3, a4);
		public void TriggerEvent<T1, T2, T3, T4, T5>(string name, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5) => Send(name, a1, a2, a3, a4, a5);
		public void TriggerEvent<T1, T2, T3, T4, T5, T6>(string name, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6) => Send(name, a1, a2, a3, a4, a5, a6);

		void Send(string name, params object[] args) => Console.WriteLine("ui> " + name + " " + Json.Write(args));

		public BoundEventHandle BindCall(string name, Delegate handler)
		{
			BoundEventHandle handle = new BoundEventHandle(name, handler);
			calls[name] = handle;
			return handle;
		}

		public void UnbindCall(BoundEventHandle handle)
		{
			if (calls.TryGetValue(handle.Name, out BoundEventHandle bound) && bound == handle) calls.Remove(handle.Name);
		}

		public void UnregisterFromEvent(BoundEventHandle handle) => UnbindCall(handle);

		// The page's side: raises the event NAME as a click would, with zero or more JSON values (separated by white
		// space) converted to the handler's parameter types. A handler's answer is printed as "ui> NAME = JSON" and returned.
		public object Raise(string name, string jsonArgs = "")
		{
			if (!calls.TryGetValue(name, out BoundEventHandle handle))
			{
				Console.Error.WriteLine("ui: nothing is bound to " + name);
				return null;
			}
			object result;
			try { result = handle.Handler.DynamicInvoke(Json.ReadArgs(jsonArgs, handle.Handler.Method.GetParameters())); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			if (handle.Handler.Method.ReturnType != typeof(void))
				Console.WriteLine("ui> " + name + " = " + Json.Write(result));
			return result;
		}

		// no page is drawn, so the mouse is never over it
		public bool IsMouseOnView() => false;
		/// <summary>
		/// Empty here; in Coherent UI these query whether the point is on the page.
		/// </summary>
		public void IssueMouseOnUIQuery(float x, float y) { }
		public void FetchMouseOnUIQuery() { }
	}
}
