/*
 * Delegate type for a handler that receives an HttpProcessor plus a string of input data.
 */
using System.Net.Sockets;

namespace Bend.Util
{
	public delegate void OnPOSTRequest(HttpProcessor p, string inputData);
}
