// Replacement for the Lidgren.Network library (NetTime: seconds since the program started).
using System.Diagnostics;

namespace Lidgren.Network
{
	public static class NetTime
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static double Now { get { return clock.Elapsed.TotalSeconds; } }
	}
}
