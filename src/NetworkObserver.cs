/*
 * Tracks what one connection observes: the set of network subjects, the allowed channels, and
 * region timestamps that expire after 20 time units. SendObserverUpdate reacts to a new world or a
 * new 64-unit sector. On a world change it sends Observer_Loading, runs onObserverUpdated
 * listeners, then sends Observer_Ready. Channel changes also notify listeners.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lidgren.Network;

public class NetworkObserver {

	private List<INetworkSubject> subjects = new List<INetworkSubject>();
	/// <summary>
	/// Mirrors subjects by uniqueID, so membership checks avoid scanning the list.
	/// </summary>
	private HashSet<ushort> subjectLookup = new HashSet<ushort> ();
	public ushort hostSubjectID;
	public ushort worldID;
    public ushort updateSequienceID;
	private ushort lastWorldID;
	public Vector2 sectorPosition = Vector2.zero;
    public Vector2 position = Vector2.zero;
    private HashSet<int> allowedChannels = new HashSet<int>();
	public ClientInfo client;
    private NetConnection connection;

    private Dictionary<int,double> activeRegions = new Dictionary<int, double>();
    public event onObserverUpdated onObserverUpdated;

	public NetworkObserver (NetConnection connection) {
        this.connection = connection;
    }

	/// <summary>
	/// Returns a copy, so callers can iterate while subjects are added or removed.
	/// </summary>
	public List<INetworkSubject> Subjects {
		get {
			return new List<INetworkSubject> (this.subjects);
		}
	}

    public virtual NetConnection getConnection()
    {
        return connection;
    }

    /// <summary>
    /// Entries expire after 20 time units and are removed lazily here. For example, a region added
    /// at 100 is active at 120 and removed when queried at 121.
    /// </summary>
    public bool HasRegion(int x, int y, double time)
    {
        int key = EdgeWorld.GetPointHash((ushort)x, (ushort)y);
        double atime = 0.0;
        if (!activeRegions.TryGetValue(key, out atime))
            return false;

        if (atime+20.0 < time)
        {
            activeRegions.Remove(key);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Adding an existing region refreshes its timestamp.
    /// </summary>
    public void addRegion(int x, int y, double time)
    {
        int key = EdgeWorld.GetPointHash((ushort)x, (ushort)y);
        if (!activeRegions.ContainsKey(key))
            activeRegions.Add(key, time);
        else
            activeRegions[key] = time;
    }

    public void SendObserverUpdate() {
        bool isNewWorld = (worldID != lastWorldID);

        // Sector is the floor of position/64. For example, (130, -5) maps to (2, -1).
        Vector2 newSectorPosition = new Vector2 (Mathf.FloorToInt (position.x / (64)), Mathf.FloorToInt (position.y / (64)));
        if (!sectorPosition.Equals(newSectorPosition) || isNewWorld) {
            sectorPosition = newSectorPosition;

            lastWorldID = worldID;
            NetworkEvent outMessage;
            // On a world change, listeners run between Loading and Ready.
            if (isNewWorld && gc.net.CreatePacket(NetworkPacketType.Observer_Loading, out outMessage, 2)) {
                outMessage.deliveryMethod = NetDeliveryMethod.ReliableOrdered;
                outMessage.sequienceID = 0;
				outMessage.message.Write(worldID);
                gc.net.SendEvent(getConnection(), outMessage);
            }
            if(onObserverUpdated != null)
                onObserverUpdated(this);

            if (isNewWorld && gc.net.CreatePacket(NetworkPacketType.Observer_Ready, out outMessage, 2)) {
                outMessage.deliveryMethod = NetDeliveryMethod.ReliableOrdered;
                outMessage.sequienceID = 0;
				outMessage.message.Write(worldID);
                gc.net.SendEvent(getConnection(), outMessage);
            }

        }
    }

	public bool AllowChannel(int channel) {
		return this.allowedChannels.Contains (channel);
	}

	public void AddChannel(int channel) {
		if (!this.allowedChannels.Contains (channel)) {
			this.allowedChannels.Add (channel);
            if (onObserverUpdated != null)
                onObserverUpdated(this);
		}

	}

    public void RemoveChannel(int channel)
    {
        if (this.allowedChannels.Contains(channel))
        {
            this.allowedChannels.Remove(channel);
            if (onObserverUpdated != null)
                onObserverUpdated(this);
        }
    }

	public bool IsObserving(INetworkSubject subject) {
		return this.subjectLookup.Contains (subject.info.uniqueID);
	}

	/// <summary>
	/// Identity is uniqueID, so a second subject with the same ID is ignored.
	/// </summary>
	public void Add(INetworkSubject subject) {
		if (!this.IsObserving (subject)) {
			this.subjects.Add (subject);
			this.subjectLookup.Add (subject.info.uniqueID);
		}
	}

	public void Remove(INetworkSubject subject) {
		if (this.IsObserving (subject)) {
			this.subjects.Remove (subject);
			this.subjectLookup.Remove (subject.info.uniqueID);
		}
	}

}
