/// <summary>
/// Predicate over an IEventMarker that returns a bool.
/// </summary>
public delegate bool OnCheckMark(IEventMarker marker);
