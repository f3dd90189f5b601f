/// <summary>
/// Carries an event type, source and target objects, a callback, and success and end-update flags.
/// </summary>
public struct ThreadMessage
{
	// generic data
	public string eventType;
	public object source;
	public object target;
	public OnEngineMessage callback;

	// process information
	public bool successful;
	public bool endUpdate;
}
