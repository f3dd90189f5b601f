/*
 * Tracks networked subjects and the observers (client connections) that see them, and sends add,
 * update, remove and message packets so that each observer's set follows the scope rules. On the
 * server, RegisterSubject assigns a ushort ID, files the subject in one of four per-scope
 * dictionaries and announces it to every observer whose channel, world, target or sector view
 * admits it. After that, the subject's update and message events fan out through onSubjectUpdated
 * and onSubjectMessage. An observer receives a bulk Subject_Add when it registers, and a set of
 * adds and removes whenever onObserverUpdated runs. On a client, the same handlers send updates
 * and messages to the server instead, and ReceiveSubjectPacket rebuilds subjects from incoming
 * packets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Debug = UnityEngine.Debug;

public class NetManager {
	/// <summary>
	/// Side length of the square sectors used by SubjectInViewOfObserver; positions are floored
	/// after dividing by it, so x = 130 falls in sector 2.
	/// </summary>
	public const int SECTOR_SIZE = 64;

	/// <summary>
	/// Registered observers; every server-side fan-out loop walks this list, and onObserverUpdated
	/// ignores any observer not in it.
	/// </summary>
	public List<NetworkObserver> observers = new List<NetworkObserver>();
	/// <summary>
	/// IDs currently held by a stored subject; GetSubject checks this set before the dictionaries,
	/// and RegisterSubject uses it to refuse a duplicate.
	/// </summary>
	HashSet<ushort> activeSubjectIDs = new HashSet<ushort>();
	/// <summary>
	/// One dictionary per NetworkScope, keyed by uniqueID; a subject sits in the one matching its
	/// networkScope, and RemoveSubject picks the dictionary from the scope at removal time, so a
	/// registered subject's scope must not change.
	/// </summary>
	Dictionary<ushort,INetworkSubject> scopeAllSubjects = new Dictionary<ushort,INetworkSubject>();
	Dictionary<ushort,INetworkSubject> scopeWorldSubjects = new Dictionary<ushort,INetworkSubject>();
	Dictionary<ushort,INetworkSubject> scopeSectorSubjects = new Dictionary<ushort,INetworkSubject>();
	Dictionary<ushort,INetworkSubject> scopeObserverSubjects = new Dictionary<ushort,INetworkSubject>();

	/// <summary>
	/// IDs given back by UnregisterSubject; RegisterSubject takes from here before minting a new
	/// one.
	/// </summary>
	LockFreeQueue<ushort> freeUniqueIDs = new LockFreeQueue<ushort>();
	/// <summary>
	/// Next never-used ID; it starts at 1 because 0 means unregistered in both RegisterSubject and
	/// UnregisterSubject.
	/// </summary>
	ushort lastValidID = 1;

	public NetManager()	{}

	/// <summary>
	/// Subjects in all four scopes get OnDisconnected before the dictionaries are cleared, and the
	/// ID counter and free queue are reset so the next registration starts at 1 again.
	/// </summary>
	public void Shutdown() {
		observers.Clear ();

		lastValidID = 1;
		freeUniqueIDs = new LockFreeQueue<ushort> ();

		foreach( var subject in scopeAllSubjects.Values )
			subject.OnDisconnected ();
		foreach( var subject in scopeWorldSubjects.Values )
			subject.OnDisconnected ();
		foreach( var subject in scopeSectorSubjects.Values )
			subject.OnDisconnected ();
		foreach( var subject in scopeObserverSubjects.Values )
			subject.OnDisconnected ();

		activeSubjectIDs.Clear ();
		scopeAllSubjects.Clear ();
		scopeWorldSubjects.Clear ();
		scopeSectorSubjects.Clear ();
		scopeObserverSubjects.Clear ();
	}

	/// <summary>
	/// The host subject is registered first so it has an ID to copy into hostSubjectID; on a client
	/// RegisterSubject leaves that ID at 0. onObserverRegistered runs before the update handler is
	/// hooked, so the initial Subject_Add batch comes from it.
	/// </summary>
	public void RegisterObserver( NetworkObserver observer, INetworkSubject hostSubject ) {

		if (hostSubject != null) {
			RegisterSubject (hostSubject);
			observer.hostSubjectID = hostSubject.info.uniqueID;
		}

		observers.Add( observer );
		onObserverRegistered( observer );

		observer.onObserverUpdated += this.onObserverUpdated;

		// Tells this observer's connection the host subject's ID, reliable and ordered on sequence
		// 0; ReceiveSubjectPacket reads it back in the Observer_SubjectID case.
		if (hostSubject != null && gc.net.CreatePacket(NetworkPacketType.Observer_SubjectID, out var evt, 2)) {
			evt.deliveryMethod = NetDeliveryMethod.ReliableOrdered;
			evt.sequienceID = 0;

			evt.message.Write (observer.hostSubjectID);

			gc.net.SendEvent (observer.getConnection (), evt);
		}
	}
	/// <summary>
	/// The host subject is unregistered while this observer is still in the list, so Subject_Remove
	/// goes to every watching observer including this one; only then is the handler detached and
	/// the observer dropped.
	/// </summary>
	public void UnregisterObserver( NetworkObserver observer ) {
		if (observer.hostSubjectID != 0) {
			INetworkSubject hostSubject = GetSubject (observer.hostSubjectID);
			if (hostSubject != null)
				UnregisterSubject (hostSubject);
		}

		observer.onObserverUpdated -= this.onObserverUpdated;
		observers.Remove( observer );
	}
	/// <summary>
	/// After the channel set changes, onObserverUpdated is called directly so the adds and removes
	/// that the new channel filter implies are sent at once.
	/// </summary>
	public void RegisterObserverChannel( NetworkObserver observer, int channel ) {
		observer.AddChannel( channel );
		onObserverUpdated( observer );
	}
	/// <summary>
	/// Mirror of RegisterObserverChannel; subjects on the removed channel fail AllowChannel and are
	/// sent as removes.
	/// </summary>
	public void UnregisterObserverChannel( NetworkObserver observer, int channel ) {
		observer.RemoveChannel( channel );
		onObserverUpdated( observer );
	}
	public void RegisterSubject( INetworkSubject subject ) {
		// A nonzero ID means the subject is already registered, so a second call is refused.
		if (subject.info.uniqueID != 0) {
			Debug.LogError ("CANNOT REGISTER AN OBJECT BEING ALREADY REGISTERED - " + subject.info.networkScope + " - " + Environment.StackTrace);
			return;
		}

		// Only the server hands out IDs; on a client this returns with uniqueID still 0, and
		// clients learn IDs through ReceiveSubjectAdd instead.
		if (!gc.net.IsServer)
			return;

		ushort uniqueID = 0;
		// Recycled IDs are used first; a fresh ID comes from lastValidID, which counts up from 1.
		if (freeUniqueIDs.TryDequeue (out uniqueID))
			subject.info.uniqueID = uniqueID;
		else {
			if (lastValidID > 55535) {
				Debug.LogWarning ("am close to running out of uniqueIDs... ?");
			}
			// At ushort.MaxValue registration stops and the subject keeps ID 0, so fresh IDs run
			// from 1 to 65534.
			if (lastValidID == ushort.MaxValue) {
				Debug.LogError ("!!!! WE HAVE RUN OUT OF SUBJECT IDS!!!! ??? Fillerup!");
				return;
			}
			subject.info.uniqueID = lastValidID++;
		}

		// If the ID is already active, registration stops before the subject is stored or its
		// events are hooked.
		if (activeSubjectIDs.Contains (subject.info.uniqueID)) {
			Debug.LogError ("Should never have duplicate IDs!!! " + subject.info.uniqueID);
			return;
		}

		// The subject is stored before observers are told about it, and its update and message
		// events are hooked only after the initial Add has gone out.
		AddSubject (subject);
		onSubjectRegistered (subject);

		subject.info.onSubjectUpdate += this.onSubjectUpdated;
		subject.info.onSubjectMessage += this.onSubjectMessage;
	}
	public void UnregisterSubject( INetworkSubject subject ) {
		// ID 0, or an ID not in activeSubjectIDs, means the subject is not registered here, so a
		// second call returns early.
		if (subject.info.uniqueID == 0)
			return;

		if (!activeSubjectIDs.Contains (subject.info.uniqueID))
			return;

		subject.info.onSubjectUpdate -= this.onSubjectUpdated;
		subject.info.onSubjectMessage -= this.onSubjectMessage;

		// Observers get Subject_Remove while the subject still carries its ID; the ID is recycled
		// and cleared only afterwards.
		onSubjectUnregistered( subject );
		RemoveSubject (subject);

		activeSubjectIDs.Remove (subject.info.uniqueID);
		freeUniqueIDs.Enqueue (subject.info.uniqueID);

		// Resetting to 0 allows the same object to be registered again later.
		subject.info.uniqueID = 0;
	}

	/// <summary>
	/// Returns a new list, so callers can change it without touching the dictionaries; the order is
	/// All, World, Sector, then Observer scope.
	/// </summary>
	public List<INetworkSubject> GetAllSubjects() {
		List<INetworkSubject> rtn = new List<INetworkSubject>();
		rtn.AddRange( scopeAllSubjects.Values );
		rtn.AddRange( scopeWorldSubjects.Values );
		rtn.AddRange( scopeSectorSubjects.Values );
		rtn.AddRange( scopeObserverSubjects.Values );
		return rtn;
	}
	/// <summary>
	/// activeSubjectIDs filters out unknown IDs first; each stored ID lives in one scope
	/// dictionary, so the first hit is the answer.
	/// </summary>
	public INetworkSubject GetSubject(ushort uniqueID) {
		if (!activeSubjectIDs.Contains (uniqueID))
			return null;

		INetworkSubject rtn = null;

		if (scopeObserverSubjects.TryGetValue (uniqueID, out rtn))
			return rtn;
		if (scopeWorldSubjects.TryGetValue (uniqueID, out rtn))
			return rtn;
		if (scopeAllSubjects.TryGetValue (uniqueID, out rtn))
			return rtn;
		if (scopeSectorSubjects.TryGetValue (uniqueID, out rtn))
			return rtn;

		return null;
	}

	/// <summary>
	/// Dictionary.Add throws on an ID already in that scope's dictionary, which is why
	/// RegisterSubject and ReceiveSubjectAdd check for an existing ID before calling this.
	/// </summary>
	void AddSubject(INetworkSubject subject) {
		activeSubjectIDs.Add (subject.info.uniqueID);

		switch (subject.info.networkScope) {
		case NetworkScope.All: 
			scopeAllSubjects.Add (subject.info.uniqueID, subject);
			break;
		case NetworkScope.World: 
			scopeWorldSubjects.Add (subject.info.uniqueID, subject);
			break;
		case NetworkScope.Sector: 
			scopeSectorSubjects.Add (subject.info.uniqueID, subject);
			break;
		case NetworkScope.Observer: 
			scopeObserverSubjects.Add (subject.info.uniqueID, subject);
			break;
		}
	}
	/// <summary>
	/// Shared by UnregisterSubject on the server and ReceiveSubjectRemove on a client; it never
	/// touches freeUniqueIDs, so client-side removals recycle nothing.
	/// </summary>
	void RemoveSubject(INetworkSubject subject) {
		activeSubjectIDs.Remove (subject.info.uniqueID);

		switch (subject.info.networkScope) {
		case NetworkScope.All: 
			scopeAllSubjects.Remove (subject.info.uniqueID);
			break;
		case NetworkScope.World: 
			scopeWorldSubjects.Remove (subject.info.uniqueID);
			break;
		case NetworkScope.Sector: 
			scopeSectorSubjects.Remove (subject.info.uniqueID);
			break;
		case NetworkScope.Observer: 
			scopeObserverSubjects.Remove (subject.info.uniqueID);
			break;
		}
	}

	/// <summary>
	/// Builds a new observer's starting set by the same rules as onSubjectRegistered:
	/// Observer-scope subjects aimed at it, World-scope subjects in its world, every All-scope
	/// subject, and Sector-scope subjects in its world and view, each filtered by channel. The
	/// whole of observer.Subjects is then sent as one Subject_Add.
	/// </summary>
	void onObserverRegistered( NetworkObserver observer ) {
		List<INetworkSubject> observerSubjects = new List<INetworkSubject>( scopeObserverSubjects.Values );
		foreach( INetworkSubject iter in observerSubjects ) {
			if (iter.info.targetObserver != observer)
				continue;
			if (!observer.AllowChannel( iter.SubjectChannelID ))
				continue;

			observer.Add( iter );
		}

		List<INetworkSubject> worldSubjects = new List<INetworkSubject>( scopeWorldSubjects.Values );
		foreach( INetworkSubject iter in worldSubjects ) {
			if (!observer.AllowChannel( iter.SubjectChannelID ))
				continue;
			if (observer.worldID != iter.info.worldID)
				continue;

			observer.Add( iter );
		}

		List<INetworkSubject> allSubjects = new List<INetworkSubject>( scopeAllSubjects.Values );
		foreach( INetworkSubject iter in allSubjects ) {
			if (!observer.AllowChannel( iter.SubjectChannelID ))
				continue;

			observer.Add( iter );
		}

		List<INetworkSubject> sectorSubjects = new List<INetworkSubject>( scopeSectorSubjects.Values );
		foreach( INetworkSubject iter in sectorSubjects ) {
			if (!observer.AllowChannel( iter.SubjectChannelID ))
				continue;
			if (observer.worldID != iter.info.worldID)
				continue;
			if (!SubjectInViewOfObserver( observer, iter.info.position ))
				continue;

			observer.Add( iter );
		}

		AddObserverSubjects( observer, observer.Subjects );
	}
	/// <summary>
	/// Floors both positions by SECTOR_SIZE into sector coordinates. A subject in the observer's
	/// sector or one of its eight neighbours is in view, and that sector is recorded with addRegion
	/// at the current NetTime, so the check has a side effect. A farther sector is in view only if
	/// HasRegion reports it for now. For example, an observer at (100, 10) is in sector (1, 0) and
	/// a subject at (200, 10) is in (3, 0); xDistance is 2, so HasRegion decides.
	/// </summary>
	bool SubjectInViewOfObserver( NetworkObserver observer, Vector2 subjectPosition ) {
		Vector2 observerPosition = observer.position;
		// Identical positions return true at once, without recording a region.
		if (observerPosition == subjectPosition)
			return true;

		// Floor keeps negative positions in the right sector: x = -10 gives -1, not 0.
		int observerX = (int)Mathf.Floor (observerPosition.x / SECTOR_SIZE);
		int observerY = (int)Mathf.Floor (observerPosition.y / SECTOR_SIZE);

		int subjectX = (int)Mathf.Floor (subjectPosition.x / SECTOR_SIZE);
		int subjectY = (int)Mathf.Floor (subjectPosition.y / SECTOR_SIZE);

		int xDistance = Mathf.Abs (observerX - subjectX);
		int yDistance = Mathf.Abs (observerY - subjectY);

		double now = NetTime.Now;
		if (xDistance > 1 || yDistance > 1)
			return observer.HasRegion (subjectX, subjectY, now);

		observer.addRegion (subjectX, subjectY, now);
		return true;
	}

	/// <summary>
	/// Reconciles an observer after its channels, world or position change. First it marks each
	/// watched subject that now fails its scope rule as quit. Then it scans all four scopes for
	/// passing subjects that are not yet watched, adds them and sends them in one Subject_Add.
	/// </summary>
	void onObserverUpdated( NetworkObserver observer ) {
		// An observer that is not registered gets nothing, even if its event still fires.
		if (!observers.Contains( observer ))
			return;

		List<INetworkSubject> quit = new List<INetworkSubject>();
		List<INetworkSubject> observerSubjects = new List<INetworkSubject>( observer.Subjects );
		foreach( INetworkSubject iter in observerSubjects ) {

			if (!observer.AllowChannel( iter.SubjectChannelID )) {
				quit.Add( iter );
				continue;
			}

			switch (iter.info.networkScope) {
			case NetworkScope.All: break;
			case NetworkScope.World:
				if (observer.worldID != iter.info.worldID)
					quit.Add( iter );
				break;
			case NetworkScope.Sector:
				bool iIsInWorld = (observer.worldID == iter.info.worldID);
				bool iAreBoundTogether = SubjectInViewOfObserver( observer, iter.info.position );
				if (!iIsInWorld || !iAreBoundTogether) {
					quit.Add( iter );
				}
				break;
			case NetworkScope.Observer:
				if (observer != iter.info.targetObserver)
					quit.Add( iter );
				break;
			}
		}

		List<INetworkSubject> toAdd = new List<INetworkSubject>();

		List<INetworkSubject> observerSubjects2 = new List<INetworkSubject>( scopeObserverSubjects.Values );
		foreach( INetworkSubject iter in observerSubjects2 ) {
			if (!observer.AllowChannel( iter.SubjectChannelID ))
				continue;
			if (iter.info.targetObserver != observer)
				continue;
			if (observer.IsObserving( iter ))
				continue;

			toAdd.Add( iter );
			observer.Add( iter );

			// A subject found again in the add pass is taken back off the quit list.
			if (quit.Contains( iter )) {
				quit.Remove( iter );
			}
		}

		List<INetworkSubject> worldScopes = new List<INetworkSubject>( scopeWorldSubjects.Values );
		foreach( INetworkSubject iter in worldScopes ) {
			// Each scope dictionary is checked against the subject's current scope value, so a
			// subject whose networkScope changed after filing is skipped here.
			if (iter.info.networkScope != NetworkScope.World)
				continue;
			if (!observer.AllowChannel( iter.SubjectChannelID ))
				continue;
			if (observer.worldID != iter.info.worldID)
				continue;
			if (observer.IsObserving( iter ))
				continue;

			toAdd.Add( iter );
			observer.Add( iter );

			if (quit.Contains( iter )) {
				quit.Remove( iter );
			}
		}

		List<INetworkSubject> globalScopes = new List<INetworkSubject>( scopeAllSubjects.Values );
		foreach( INetworkSubject iter in globalScopes ) {
			if (iter.info.networkScope != NetworkScope.All)
				continue;
			if (!observer.AllowChannel( iter.SubjectChannelID ))
				continue;
			if (observer.IsObserving( iter ))
				continue;

			toAdd.Add( iter );
			observer.Add( iter );

			if (quit.Contains( iter )) {
				quit.Remove( iter );
			}
		}

		List<INetworkSubject> sectorSubjects = new List<INetworkSubject>( scopeSectorSubjects.Values );
		foreach( INetworkSubject iter in sectorSubjects ) {
			if (iter.info.networkScope != NetworkScope.Sector)
				continue;
			if (observer.worldID != iter.info.worldID)
				continue;
			if (!observer.AllowChannel( iter.SubjectChannelID ))
				continue;
			if (!SubjectInViewOfObserver( observer, iter.info.position ))
				continue;
			if (observer.IsObserving( iter ))
				continue;

			toAdd.Add( iter );
			observer.Add( iter );

			if (quit.Contains( iter )) {
				quit.Remove( iter );
			}
		}

		// Removals are applied locally after all adds, and the Subject_Remove packet is sent
		// before the Subject_Add packet.
		foreach( INetworkSubject iter in quit )
			observer.Remove( iter );

		RemoveObserverSubjects( observer, quit );
		AddObserverSubjects( observer, toAdd );
	}
	/// <summary>
	/// A client forwards the message to the server; the server sends it to every observer currently
	/// watching the subject.
	/// </summary>
	void onSubjectMessage( INetworkSubject subject, bool replicated, NetOutgoingMessage msg ) {
		if (gc.net.IsClient)
			MessageSubject( subject, replicated, msg );
		else if (gc.net.IsServer) {
			List<NetworkObserver> observing = new List<NetworkObserver>();
			foreach (var iter in observers) {
				if (iter.IsObserving (subject))
					observing.Add (iter);
			}
			MessageObserversSubject( observing, replicated, subject, msg );
		}
	}
	/// <summary>
	/// On a client an update goes to the server. On the server each observer is sorted into those
	/// that newly see the subject (iiObserve), those that no longer do (iiQuit), and those that
	/// should receive its state (iiAirTrafficControl, which includes the new ones). The observer
	/// named in observerIgnoreUpdates is skipped entirely.
	/// </summary>
	void onSubjectUpdated( INetworkSubject subject ) {
		if (gc.net.IsClient)
			UpdateSubject( subject );
		else {
			List<NetworkObserver> iiObserve = new List<NetworkObserver>();
			List<NetworkObserver> iiQuit = new List<NetworkObserver>();
			List<NetworkObserver> iiAirTrafficControl = new List<NetworkObserver>();

			foreach (NetworkObserver observer in observers) {
				if (subject.info.observerIgnoreUpdates == observer)
					continue;

				// A channel that is no longer allowed removes the subject whatever its scope.
				if (!observer.AllowChannel( subject.SubjectChannelID )) {
					if (observer.IsObserving( subject ))
						iiQuit.Add( observer );
					continue;
				}

				switch (subject.info.networkScope) {
				case NetworkScope.All:
					if (!observer.IsObserving( subject )) {
						iiObserve.Add( observer );
					}
					iiAirTrafficControl.Add( observer );
					break;
				case NetworkScope.World:
					if (subject.info.worldID == observer.worldID) {
						if (!observer.IsObserving( subject ))
							iiObserve.Add( observer );
						iiAirTrafficControl.Add( observer );
					} else {
						if (observer.IsObserving( subject ))
							iiQuit.Add( observer );
					}
					break;
				case NetworkScope.Observer:
					if (observer == subject.info.targetObserver) {
						if (!observer.IsObserving( subject ))
							iiObserve.Add( observer );
						iiAirTrafficControl.Add( observer );
					} else {
						if (observer.IsObserving( subject ))
							iiQuit.Add( observer );
					}
					break;
				case NetworkScope.Sector:
					if (observer.worldID == subject.info.worldID && SubjectInViewOfObserver( observer, subject.info.position )) {
						if (!observer.IsObserving( subject ))
							iiObserve.Add( observer );
						iiAirTrafficControl.Add( observer );
					} else {
						if (observer.IsObserving( subject ))
							iiQuit.Add( observer );
					}
					break;
				}
			}

			foreach (NetworkObserver iter in iiObserve)
				iter.Add( subject );
			foreach (NetworkObserver iter in iiQuit)
				iter.Remove( subject );

			// Add and Remove packets are sent before the Update packet.
			AddObserversSubject( iiObserve, subject );
			RemoveObserversSubject( iiQuit, subject );

			UpdateObserversSubject( iiAirTrafficControl, subject );
		}
	}
	/// <summary>
	/// Same scope tests as onSubjectUpdated but add-only; the passing observers take the subject
	/// and share a single Subject_Add packet.
	/// </summary>
	void onSubjectRegistered( INetworkSubject subject ) {
		List<NetworkObserver> iiObserve = new List<NetworkObserver>();

		foreach (NetworkObserver iObserver in observers) {
			if (!iObserver.AllowChannel( subject.SubjectChannelID ))
				continue;

			switch (subject.info.networkScope) {
			case NetworkScope.All:
				if (!iObserver.IsObserving( subject ))
					iiObserve.Add( iObserver );
				break;
			case NetworkScope.World:
				if (subject.info.worldID == iObserver.worldID) {
					if (!iObserver.IsObserving( subject ))
						iiObserve.Add( iObserver );
				}
				break;
			case NetworkScope.Observer:
				if (iObserver == subject.info.targetObserver) {
					if (!iObserver.IsObserving( subject ))
						iiObserve.Add( iObserver );
				}
				break;
			case NetworkScope.Sector:
				if (iObserver.worldID == subject.info.worldID && SubjectInViewOfObserver( iObserver, subject.info.position ) && !iObserver.IsObserving( subject )) {
					iiObserve.Add( iObserver );
				}
				break;
			}
		}

		foreach (NetworkObserver iObserver in iiObserve)
			iObserver.Add( subject );

		AddObserversSubject( iiObserve, subject );
	}
	/// <summary>
	/// Every watching observer drops the subject and receives one Subject_Remove; scope and channel
	/// are not checked.
	/// </summary>
	void onSubjectUnregistered( INetworkSubject subject ) {
		List<NetworkObserver> iiQuit = new List<NetworkObserver>();

		foreach (NetworkObserver iObserver in observers) {
			if (iObserver.IsObserving( subject ))
				iiQuit.Add( iObserver );
		}

		foreach (NetworkObserver iObserver in iiQuit)
			iObserver.Remove( subject );

		RemoveObserversSubject( iiQuit, subject );
	}

	/// <summary>
	/// Packs several subjects into one Subject_Add. Each record holds the ID as a ushort, the type
	/// ID (read back as one byte), the scope as a byte, then whatever the subject's CreatePacket
	/// writes. ReceiveSubjectAdd loops until the message ends, so each subject's ReceivePacket must
	/// read its whole Add payload. An empty list sends nothing.
	/// </summary>
	void AddObserverSubjects( NetworkObserver observer, List<INetworkSubject> subjects ) {
		if (subjects.Count == 0)
			return;

		if (!gc.net.CreatePacket( NetworkPacketType.Subject_Add, out var evt, 0 ))
			return;

		evt.sequienceID = 0;
		foreach (INetworkSubject iter in subjects) {
			evt.message.Write( iter.info.uniqueID );
			evt.message.Write( iter.SubjectTypeID );
			evt.message.Write( (byte)iter.info.networkScope );

			iter.CreatePacket( SubjectEvent.Add, evt );
		}

		SendPacket( observer, evt );
	}
	/// <summary>
	/// Same record layout for a single subject, built once and sent to all the given connections.
	/// </summary>
	void AddObserversSubject( List<NetworkObserver> observers, INetworkSubject subject ) {
		if (observers.Count == 0)
			return;

		if (!gc.net.CreatePacket( NetworkPacketType.Subject_Add, out var evt, 0 ))
			return;

		evt.sequienceID = 0;
		evt.message.Write( subject.info.uniqueID );
		evt.message.Write( subject.SubjectTypeID );
		evt.message.Write( (byte)subject.info.networkScope );

		subject.CreatePacket( SubjectEvent.Add, evt );

		SendPacket( observers, evt );
	}

	void UpdateObserverSubjects( NetworkObserver observer, List<INetworkSubject> subjects ) {
	}
	/// <summary>
	/// Updates are unreliable-sequenced on sequence 2, so an update that arrives after a newer one
	/// is dropped; Add, Remove and Message use sequence 0.
	/// </summary>
	void UpdateObserversSubject( List<NetworkObserver> observers, INetworkSubject subject ) {
		if (observers.Count == 0)
			return;

		if (!gc.net.CreatePacket( NetworkPacketType.Subject_Update, out var evt, 0 ))
			return;

		evt.deliveryMethod = NetDeliveryMethod.UnreliableSequenced;
		evt.sequienceID = 2;
		evt.message.Write( subject.info.uniqueID );

		subject.CreatePacket( SubjectEvent.Update, evt );

		SendPacket( observers, evt );
	}
	/// <summary>
	/// Client-side counterpart of UpdateObserversSubject, sent to the server through the
	/// parameterless SendPacket.
	/// </summary>
	void UpdateSubject( INetworkSubject subject ) {
		if (!gc.net.IsClient) {
			Debug.LogError( "Only client connections should be updating objects... ?" );
			return;
		}

		if (!gc.net.CreatePacket( NetworkPacketType.Subject_Update, out var evt, 0 ))
			return;

		evt.deliveryMethod = NetDeliveryMethod.UnreliableSequenced;
		evt.sequienceID = 2;
		evt.message.Write( subject.info.uniqueID );

		subject.CreatePacket( SubjectEvent.Update, evt );

		SendPacket( evt );
	}
	
	/// <summary>
	/// Each record is the ID followed by the subject's Remove payload, in the order that
	/// ReceiveSubjectRemove reads it.
	/// </summary>
	void RemoveObserverSubjects( NetworkObserver observer, List<INetworkSubject> subjects ) {
		if (subjects.Count == 0)
			return;

		if (!gc.net.CreatePacket( NetworkPacketType.Subject_Remove, out var evt, 0 ))
			return;

		evt.sequienceID = 0;
		foreach (INetworkSubject iter in subjects) {
			evt.message.Write( iter.info.uniqueID );

			iter.CreatePacket( SubjectEvent.Remove, evt );
		}

		SendPacket( observer, evt );
	}
	void RemoveObserversSubject( List<NetworkObserver> observers, INetworkSubject subject ) {
		if (observers.Count == 0)
			return;
		
		if (!gc.net.CreatePacket( NetworkPacketType.Subject_Remove, out var evt, 0 ))
			return;

		evt.sequienceID = 0;
		evt.message.Write( subject.info.uniqueID );
		subject.CreatePacket( SubjectEvent.Remove, evt );

		SendPacket( observers, evt );
	}

	/// <summary>
	/// The layout is the ID, the replicated flag, padding up to a byte boundary, then the whole
	/// inner message; ReceiveSubjectMessage reads the header and leaves the rest to the subject.
	/// </summary>
	void MessageObserversSubject( List<NetworkObserver> observer, bool replicated, INetworkSubject subject, NetOutgoingMessage msg ) {
		if (!gc.net.IsServer)
			return;
		if (observer.Count == 0)
			return;

		if (!gc.net.CreatePacket(NetworkPacketType.Subject_Message, out var evt, 0 ))
			return;

		evt.sequienceID = 0;
		evt.message.Write( subject.info.uniqueID );
		evt.message.Write(replicated);
		evt.message.WritePadBits ();
		evt.message.Write( msg );

		SendPacket( observer, evt );
	}
	/// <summary>
	/// Client-to-server version of the same layout, sent reliable and ordered.
	/// </summary>
	void MessageSubject( INetworkSubject subject, bool replicated, NetOutgoingMessage msg ) {
		if (!gc.net.IsClient)
			return;

		if (!gc.net.CreatePacket( NetworkPacketType.Subject_Message, out var evt, 0 ))
			return;

		evt.sequienceID = 0;
		evt.deliveryMethod = NetDeliveryMethod.ReliableOrdered;
		evt.message.Write( subject.info.uniqueID );
		evt.message.Write(replicated);
		evt.message.WritePadBits ();
		evt.message.Write( msg );

		SendPacket( evt );
	}

	/// <summary>
	/// Collects each observer's connection so that one event goes to all of them in a single
	/// SendEvent call.
	/// </summary>
	void SendPacket( List<NetworkObserver> observers, NetworkEvent evt ) {
		List<NetConnection> connections = new List<NetConnection>();
		foreach (var observer in observers) {
			connections.Add( observer.getConnection() );
		}
		gc.net.SendEvent( connections, evt );
	}
	void SendPacket( NetworkObserver observer, NetworkEvent evt ) {
		gc.net.SendEvent( observer.getConnection(), evt );
	}
	void SendPacket( NetworkEvent evt ) {
		gc.net.SendEvent( evt );
	}

	/// <summary>
	/// Dispatches incoming packets by type; each Observer_* packet carries one ushort that is
	/// handed straight to gc.net, and any other type is ignored.
	/// </summary>
	public void ReceiveSubjectPacket( NetworkEvent networkEvent ) {
		switch (networkEvent.type) {
		case NetworkPacketType.Subject_Add:
			ReceiveSubjectAdd( networkEvent ); break;
		case NetworkPacketType.Subject_Update:
			ReceivedSubjectUpdate( networkEvent ); break;
		case NetworkPacketType.Subject_Remove:
			ReceiveSubjectRemove( networkEvent ); break;
		case NetworkPacketType.Subject_Message:
			ReceiveSubjectMessage( networkEvent ); break;
		case NetworkPacketType.Observer_Loading:
			gc.net.OnClientObserverLoading(networkEvent.message.ReadUInt16()); break;
		case NetworkPacketType.Observer_Ready:
			gc.net.OnClientObserverReady(networkEvent.message.ReadUInt16()); break;
		case NetworkPacketType.Observer_SubjectID:
			gc.net.OnClientReceiveObserverHost(networkEvent.message.ReadUInt16()); break;
		}
	}

	/// <summary>
	/// Reads records until the position reaches the message length. A record is the ID, type byte,
	/// scope byte, then the subject's Add payload. A known ID or a type that cannot be created ends
	/// the loop, so later records in the packet are not read. Each new subject is stored and hooked
	/// before it reads its payload and before OnNetworkSubjectAdded is raised.
	/// </summary>
	void ReceiveSubjectAdd(NetworkEvent evt) {
		while (evt.message.LengthBytes != evt.message.PositionInBytes) {
			ushort subjectID = evt.message.ReadUInt16();
			byte subjectType = evt.message.ReadByte();
			NetworkScope networkScope = (NetworkScope)evt.message.ReadByte();

			INetworkSubject newSubject = GetSubject( subjectID );
			if (newSubject != null) {
				Debug.LogError( "!!!! ADDING EXISTING SUB ???? " + subjectID );
				return;
			}

			newSubject = gc.net.CreateNetworkSubject( subjectType );
			if (newSubject == null) {
				Debug.LogError( "Unable to create subject - " + subjectType );
				return;
			}

			newSubject.info.uniqueID = subjectID;
			newSubject.info.networkScope = networkScope;
			AddSubject( newSubject );

			newSubject.info.onSubjectUpdate += this.onSubjectUpdated;
			newSubject.info.onSubjectMessage += this.onSubjectMessage;
			newSubject.ReceivePacket( SubjectEvent.Add, evt );

			gc.net.OnNetworkSubjectAdded( newSubject );
		}
	}
	void ReceivedSubjectUpdate(NetworkEvent evt) {
		while (evt.message.LengthBytes != evt.message.PositionInBytes) {
			ushort id = evt.message.ReadUInt16();
			INetworkSubject networkSubject = GetSubject( id );
			// An unknown ID ends processing, because the payload after it cannot be skipped
			// without that subject's layout.
			if (networkSubject == null) {
				return;
			}

			networkSubject.ReceivePacket( SubjectEvent.Update, evt );
		}
	}
	void ReceiveSubjectRemove(NetworkEvent evt) {
		while (evt.message.LengthBytes != evt.message.PositionInBytes) {
			ushort subjectID = evt.message.ReadUInt16();
			INetworkSubject subject = GetSubject( subjectID );
			if (subject == null) {
				Debug.LogError( "!!Can't fucking remove null??? " + subjectID );
				return;
			}
			// The subject reads its Remove payload before it is taken out of the dictionaries and
			// unhooked; OnNetworkSubjectRemoved is raised last.
			subject.ReceivePacket( SubjectEvent.Remove, evt );

			RemoveSubject( subject );
			subject.info.onSubjectUpdate -= this.onSubjectUpdated;
			subject.info.onSubjectMessage -= this.onSubjectMessage;

			gc.net.OnNetworkSubjectRemoved( subject );
		}
	}
	void ReceiveSubjectMessage(NetworkEvent evt) {
		// Header written by MessageSubject or MessageObserversSubject: ID, flag, then padding to a
		// byte boundary.
		ushort subjectID = evt.message.ReadUInt16();
		bool replicated = evt.message.ReadBoolean ();
		evt.message.ReadPadBits ();

		INetworkSubject subject = GetSubject( subjectID );
		if (subject == null) {
			return;
		}

		if (gc.net.IsServer) {
			// A replicated message is accepted only from a connection whose observer watches the
			// subject or hosts it; a rejected message is not handled locally either.
			if (replicated) {
				NetworkObserver sender = observers.Find( o => o.getConnection() == evt.client.connection );
				if (sender == null || (!sender.IsObserving( subject ) && sender.hostSubjectID != subject.info.uniqueID))
					return;

				List<NetworkObserver> observerRePlica = new List<NetworkObserver>();
				foreach (var iter in observers) {
					if (evt.client.connection != iter.getConnection() && iter.IsObserving( subject ))
						observerRePlica.Add( iter );
				}

				// The read position is saved and the message is rewound to 0 so that the copy
				// carries the header as well as the body; it is restored afterwards so that
				// ReceivePacket starts after the header.
				long read = evt.message.Position;
				evt.message.Position = 0;

				NetOutgoingMessage rePlicated = gc.net.CreateMessage( evt.message.LengthBytes );
				rePlicated.Write( evt.message );

				if (observerRePlica.Count != 0)
					SendPacket( observerRePlica, 
						new NetworkEvent() { 
							type = NetworkPacketType.Subject_Message, 
							message = rePlicated, 
							deliveryMethod = NetDeliveryMethod.ReliableOrdered 
						} );

				evt.message.Position = read;
			}
		}

		// On every path that reaches here, the subject reads the body that follows the header.
		subject.ReceivePacket( SubjectEvent.Message, evt );
	}
}
