/*
 * Registers the item database as a network subject with type ID 8 on channel 1 and observer scope.
 * Its packet and disconnect handlers are empty, so it sends and receives nothing.
 */
using UnityEngine;

/*************** ITEM ***************/

public class ItemDatabase : INetworkSubject {
	NetworkSubjectInfo _info = new NetworkSubjectInfo();
	
	public ItemDatabase() {
		info.networkScope = NetworkScope.Observer;
	}
	
	public NetworkSubjectInfo info {
		get { return _info; }
	}
	
	public byte SubjectTypeID {
		get { return 8; }
	}
	
	public int SubjectChannelID {
		get { return 1; }
	}
	
	public void CreatePacket(SubjectEvent eventType, NetworkEvent evt) {}
	public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt) {}
	
	public void OnDisconnected() {}
}
