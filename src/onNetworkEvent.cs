/// <summary>
/// Callback type that receives a NetworkEvent and returns nothing.
/// </summary>
public delegate void onNetworkEvent(NetworkEvent evt);
