/// <summary>
/// Contract for a networked object that exposes info, a type byte and a channel, builds and reads
/// packets for each SubjectEvent, and handles disconnection.
/// </summary>
public interface INetworkSubject
{
	NetworkSubjectInfo info { get; }

	byte SubjectTypeID { get; }

	int SubjectChannelID { get; }

	void CreatePacket(SubjectEvent eventType, NetworkEvent evt);

	void ReceivePacket(SubjectEvent eventType, NetworkEvent evt);

	void OnDisconnected();
}
