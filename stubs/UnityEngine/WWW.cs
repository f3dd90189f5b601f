// Stand-in for Unity's UnityEngine.WWW: only its URL escaping, which the game uses.
using System.Net;

namespace UnityEngine
{
	public class WWW
	{
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
	}
}
