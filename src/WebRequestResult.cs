/// <summary>
/// Callback type that receives a web request result as a string.
/// </summary>
public delegate void WebRequestResult(string result);
