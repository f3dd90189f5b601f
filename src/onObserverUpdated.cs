/// <summary>
/// Callback type that receives a NetworkObserver and returns nothing.
/// </summary>
public delegate void onObserverUpdated(NetworkObserver observer);
