/*
 * Holds a subject's network identity, position, world and scope. Updates and messages are
 * forwarded to whatever delegates are attached, and nothing happens when none is set.
 */
using UnityEngine;

public class NetworkSubjectInfo {
	public onSubjectUpdated onSubjectUpdate;
    public onSubjectMessage onSubjectMessage;
	public Vector2 position;
	public ushort worldID;
	public ushort uniqueID;
	public NetworkScope networkScope;

	public NetworkObserver targetObserver;

	public NetworkObserver observerIgnoreUpdates;

	public NetworkSubjectInfo() {
	}

	public void SendSubjectUpdated(INetworkSubject subject) {
		if (this.onSubjectUpdate != null)
			this.onSubjectUpdate (subject);
	}

    public void SendSubjectMessage(INetworkSubject subject, bool replicated, Lidgren.Network.NetOutgoingMessage msg)
    {
        if (this.onSubjectMessage != null)
            this.onSubjectMessage(subject, replicated, msg);
    }
}
