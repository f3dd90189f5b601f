/*
 * Holds state for one connection. sessionID starts at -1, and getTag casts the stored userTag to
 * the requested type.
 */
using Lidgren.Network;

public class ClientInfo {
    public int sessionID = -1;
    public NetConnection connection;
    public NetworkObserver observer;
    public bool approved = false;
    public object userTag;
    public float latancy;

    public T getTag<T>() {
        return (T)userTag;
    }
}
