// Stand-in for Coherent UI's Coherent.UI.BoundEventHandle (a handler bound to a page event by name).
using System;

namespace Coherent.UI
{
	public class BoundEventHandle
	{
		internal readonly string Name;
		internal readonly Delegate Handler;

		internal BoundEventHandle(string name, Delegate handler) { Name = name; Handler = handler; }
	}
}
