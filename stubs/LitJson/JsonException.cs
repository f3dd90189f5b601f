// Stand-in for LitJson's JsonException (raised on text that is not valid JSON); small working replacement.
using System;

namespace LitJson
{
	public class JsonException : Exception
	{
		public JsonException(string message, Exception inner) : base(message, inner) { }
	}
}
