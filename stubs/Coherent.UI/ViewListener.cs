// Stand-in for Coherent UI's Coherent.UI.ViewListener (the events a view raises as its page loads).
using System;

namespace Coherent.UI
{
	public class ViewListener
	{
		public event Action<int, string, bool> ReadyForBindings;
		public event Action<int, string, bool, int, HTTPHeader[]> FinishLoad;
		/// <summary>
		/// Never raised in this stub, unlike Coherent UI.
		/// </summary>
		public event Action<ViewError> Error;
		public event Action<CoherentHandle, bool, int, int> Draw;

		// the page at path is loaded: bindings may be made, then the load is finished
		internal void Load(string path)
		{
			ReadyForBindings?.Invoke(0, path, true);
			FinishLoad?.Invoke(0, path, true, 200, new HTTPHeader[0]);
		}
	}
}
