/// <summary>
/// Callback receiving a single ThreadMessage.
/// </summary>
public delegate void OnEngineMessage(ThreadMessage msg);
