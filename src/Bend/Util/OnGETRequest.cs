/*
 * Delegate type for a handler that receives an HttpProcessor and returns nothing.
 */
using System.Net.Sockets;

namespace Bend.Util
{
	public delegate void OnGETRequest(HttpProcessor p);
}
