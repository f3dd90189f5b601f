/*
 * Keeps every placed predefined event in a spatial index of 64-tile sectors and tracks which
 * events are awake. Each event is filed under the 3x3 block of sectors around its position, in
 * eventSectors for all events and in awakeEventsBySector for awake ones; lookups hash the 3x3
 * block around the queried tile. UpdatePlayerIntersectEvents wakes or refreshes nearby events,
 * Update sleeps those not refreshed within WAKE_TIME, and Load and Writer share one binary layout.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class PredefinedEventManager {

	/// <summary>
	/// Seconds an awake event may go without a refresh from UpdatePlayerIntersectEvents before
	/// Update puts it to sleep.
	/// </summary>
	private const float WAKE_TIME = 10.0f;
	private const ushort VERSION = 0;

	private List<PredefinedEvent> allEvents = new List<PredefinedEvent> ();
	private Dictionary<int, List<PredefinedEvent>> eventSectors = new Dictionary<int, List<PredefinedEvent>> ();
	private Dictionary<int, List<PredefinedEvent>> awakeEventsBySector = new Dictionary<int, List<PredefinedEvent>> ();
	/// <summary>
	/// Locked on itself when it is changed or walked in WakeEvent, SleepEvent, Update and
	/// onCheckMark.
	/// </summary>
	private List<PredefinedEvent> awakeEvents = new List<PredefinedEvent> ();
	
	private Point[] sectorNeighbourhood = new Point[9];

	public PredefinedEventManager (EdgeDynamicWorld world) {
		sectorNeighbourhood [0] = new Point (0, 0);
		sectorNeighbourhood [1] = new Point (1, 0);
		sectorNeighbourhood [2] = new Point (-1, 0);
		sectorNeighbourhood [3] = new Point (0, -1);
		sectorNeighbourhood [4] = new Point (0, 1);
		sectorNeighbourhood [5] = new Point (-1, -1);
		sectorNeighbourhood [6] = new Point (1, -1);
		sectorNeighbourhood [7] = new Point (-1, 1);
		sectorNeighbourhood [8] = new Point (1, 1);

		if (EGame.i == null)
			return;
		EGame.i.eventMarkerRenderer.AddCheckMarkEvent (new OnCheckMark (onCheckMark));
	}

	/// <summary>
	/// Offers the marker to awake events in list order and returns true at the first event that
	/// claims it.
	/// </summary>
	private bool onCheckMark (IEventMarker marker) {
		lock (awakeEvents) {
			for (int i=0; i<awakeEvents.Count; i++) {
				if (awakeEvents [i].OnCheckMarked (marker))
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads Writer's layout: a version, a count, then for each event its custom data, definition
	/// key, position and size.
	/// </summary>
	public void Load(EdgeDynamicWorld world, BinaryReader reader) {
		reader.ReadUInt16 ();
		int numEvents = reader.ReadInt32 ();
		for (int i=0; i<numEvents; i++) {

			CustomData data = new CustomData();
			data.Load(reader);

			string editAddress = reader.ReadString ();
			Point aa = new Point(reader.ReadUInt16 (), reader.ReadUInt16 ());
			Point bb = new Point(reader.ReadUInt16 (), reader.ReadUInt16 ());

			// Every field of the record is read before this lookup, so skipping an unknown
			// definition leaves the reader at the next record.
			PredefinedEventData evtData = EGame.i.getDatabase().getTangible<PredefinedEventData>(editAddress);
			
			if (evtData == null) {
				continue;
			}

			PredefinedEvent evt = new PredefinedEvent(world, evtData, aa, bb, true);
			evt.customData = data;
			evt.OnLoad();

			AddEvent (evt);
		}


	}

	/// <summary>
	/// Each event's OnSave runs before its custom data is flushed, so state it stores there is
	/// saved; the field order must match Load.
	/// </summary>
	public void Writer (BinaryWriter writer) {
		writer.Write (VERSION);
		writer.Write (allEvents.Count);
		for (int i=0; i<allEvents.Count; i++) {
			allEvents[i].OnSave();

			allEvents[i].customData.Flush(writer);

			writer.Write(allEvents[i].data.guid);
			writer.Write((ushort)allEvents[i].GetPosition().x);
			writer.Write((ushort)allEvents[i].GetPosition().y);
			writer.Write((ushort)allEvents[i].GetSize().x);
			writer.Write((ushort)allEvents[i].GetSize().y);
		}
	}

	public void Setup (EdgeDynamicWorld world, List<PredefinedEventDefinition> newDefined) {
		for (int i=0; i<newDefined.Count; i++) {
			CreatePredefinedEvent (world, newDefined[i].data, newDefined[i].position.x, newDefined[i].position.y, newDefined[i].size.x, newDefined[i].size.y);
		}
	}

	public void CreatePredefinedEvent (EdgeDynamicWorld world, PredefinedEventData data, int x, int y, int width, int height) {
		PredefinedEvent evt = new PredefinedEvent (world, data, new Point (x, y), new Point (width, height), false);
		AddEvent (evt);
	}

	public void InsertPredefinedEvent (PredefinedEvent evt) {
		AddEvent (evt);
	}

	public void RemovePredefinedEvent (PredefinedEvent evt) {
		RemoveEvent (evt);
	}

	/// <summary>
	/// Collects events filed near (x, y), waking sleeping ones and refreshing awake ones, then sets
	/// nearestEvent to the containing event whose centre is closest. Returns true if any nearby
	/// event was found, even if none contains the point.
	/// </summary>
	public bool UpdatePlayerIntersectEvents (int x, int y, ref PredefinedEvent[] intersectingEvents, ref PredefinedEvent nearestEvent) {
		int intersectCount = 0;
		intersectingEvents [0] = null;
		nearestEvent = null;

		for (int i=0; i<sectorNeighbourhood.Length; i++) {
			// Sector is tile / 64 plus the offset, cast to ushort: x = 130 gives sector 2, so
			// columns 1 to 3 are checked; below 64, the -1 offset wraps to 65535.
			int sectorHash = EdgeWorld.GetPointHash((ushort)((x / 64) + sectorNeighbourhood[i].x), (ushort) ((y / 64) + sectorNeighbourhood[i].y));

			List<PredefinedEvent> sectorEvents = null;
			if (eventSectors.TryGetValue(sectorHash, out sectorEvents)) {
				for (int j=0; j<sectorEvents.Count; j++) {
					// An event reached through several sectors is woken on its first sighting and
					// only refreshed after that, since WakeEvent has already added it to
					// awakeEvents.
					if (awakeEvents.Contains(sectorEvents[j])) {
						sectorEvents[j].lastAwakeTime = Time.time;
					} else {
						sectorEvents[j].Wake(Time.time);
						WakeEvent(sectorEvents[j]);
					}
					// One slot is kept for the null terminator, so a length-8 array holds at most
					// 7 events; the break leaves only the current sector.
					if (intersectingEvents.Length == intersectCount + 1) {
						Debug.LogError("Predefined event overflow.");
						break;
					}
					intersectingEvents[intersectCount++] = sectorEvents[j];
				}
			}
		}

		// A null marks the end of the results for callers that scan until null.
		if (intersectingEvents.Length > intersectCount)
			intersectingEvents [intersectCount] = null;

		float distance = float.MaxValue;
		nearestEvent = null;

		for (int i=0; i<intersectCount; i++) {
			Vector2 spot = new Vector2 (x, y);
			if (intersectingEvents[i].GetRect().Contains(spot)) {
				// Example: position (100, 40) and size (20, 10) give the centre (110, 45), and a
				// point at (105, 45) has squared distance 25.
				Vector2 evtCenter = new Vector2 (intersectingEvents[i].GetPosition().x + intersectingEvents[i].GetSize().x / 2, intersectingEvents[i].GetPosition().y + intersectingEvents[i].GetSize().y / 2);
				float dist = (spot - evtCenter).sqrMagnitude;
				if (dist < distance) {
					nearestEvent = intersectingEvents[i];
					distance = dist;
				}
			}
		}

		return intersectCount != 0;
	}

	public bool IsTileLocked (int x, int y) {
		PredefinedEvent evt = GetPredefinedEvent (x, y);
		if (evt != null) {
			return evt.IsTileLocked ();
		}
		return false;
	}

	/// <summary>
	/// Searches all events, awake or not, and returns the first one containing the tile in
	/// neighbourhood order, or null.
	/// </summary>
	public PredefinedEvent GetPredefinedEvent (int x, int y) {
		for (int i=0; i<sectorNeighbourhood.Length; i++) {
			int sectorHash = EdgeWorld.GetPointHash((ushort)((x / 64) + sectorNeighbourhood[i].x), (ushort) ((y / 64) + sectorNeighbourhood[i].y));
			List<PredefinedEvent> sectorEvents = null;
			if (eventSectors.TryGetValue(sectorHash, out sectorEvents)) {
				for (int j=0; j<sectorEvents.Count; j++) {
					if (sectorEvents[j].GetRect().Contains(new Vector2 (x, y))) {
						return sectorEvents[j];
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Files the event under all nine sectors around its position so lookups from nearby tiles find
	/// it.
	/// </summary>
	private void AddEvent (PredefinedEvent evt) {
		allEvents.Add (evt);

		int evtX = evt.GetPosition().x;
		int evtY = evt.GetPosition().y;
		
		for (int i=0; i<sectorNeighbourhood.Length; i++) {
			int sectorHash = EdgeWorld.GetPointHash((ushort)((evtX / 64) + sectorNeighbourhood[i].x), (ushort) ((evtY / 64) + sectorNeighbourhood[i].y));
			
			List<PredefinedEvent> sectorEvents = null;
			if (!eventSectors.TryGetValue(sectorHash, out sectorEvents)) {
				sectorEvents = new List<PredefinedEvent>();
				eventSectors.Add(sectorHash, sectorEvents);
			}
			sectorEvents.Add(evt);
		}

		if (gc.net.IsServer) {
			gc.net.RegisterSubject(evt);
		}
	}

	/// <summary>
	/// Undoes AddEvent, also takes the event out of the awake index, and drops sector keys whose
	/// lists become empty.
	/// </summary>
	private void RemoveEvent (PredefinedEvent evt) {
		allEvents.Remove (evt);
		
		int evtX = evt.GetPosition().x;
		int evtY = evt.GetPosition().y;

		for (int i=0; i<sectorNeighbourhood.Length; i++) {
			int sectorHash = EdgeWorld.GetPointHash((ushort)((evtX / 64) + sectorNeighbourhood[i].x), (ushort) ((evtY / 64) + sectorNeighbourhood[i].y));
			
			List<PredefinedEvent> sectorEvents = null;
			if (eventSectors.TryGetValue(sectorHash, out sectorEvents)) {
				sectorEvents.Remove(evt);
				if (sectorEvents.Count == 0) {
					eventSectors.Remove(sectorHash);
				}
				SleepEvent(evt);
			}
		}

		if (gc.net.IsServer) {
			gc.net.UnregisterSubject(evt);
		}
	}

	private void WakeEvent (PredefinedEvent evt) {
		int evtX = evt.GetPosition().x;
		int evtY = evt.GetPosition().y;
		
		for (int i=0; i<sectorNeighbourhood.Length; i++) {
			int sectorHash = EdgeWorld.GetPointHash((ushort)((evtX / 64) + sectorNeighbourhood[i].x), (ushort) ((evtY / 64) + sectorNeighbourhood[i].y));
			
			List<PredefinedEvent> sectorEvents = null;
			if (!awakeEventsBySector.TryGetValue(sectorHash, out sectorEvents)) {
				sectorEvents = new List<PredefinedEvent>();
				awakeEventsBySector.Add(sectorHash, sectorEvents);
			}
			sectorEvents.Add(evt);
		}

		lock (awakeEvents) {
			awakeEvents.Add(evt);
		}
	}

	private void SleepEvent (PredefinedEvent evt) {
		int evtX = evt.GetPosition().x;
		int evtY = evt.GetPosition().y;
		
		for (int i=0; i<sectorNeighbourhood.Length; i++) {
			int sectorHash = EdgeWorld.GetPointHash((ushort)((evtX / 64) + sectorNeighbourhood[i].x), (ushort) ((evtY / 64) + sectorNeighbourhood[i].y));
			
			List<PredefinedEvent> sectorEvents = null;
			if (awakeEventsBySector.TryGetValue(sectorHash, out sectorEvents)) {
				sectorEvents.Remove(evt);
				if (sectorEvents.Count == 0) {
					awakeEventsBySector.Remove(sectorHash);
				}
			}
		}

		evt.Sleep ();

		lock (awakeEvents) {
			awakeEvents.Remove (evt);
		}
	}

	/// <summary>
	/// Ticks every awake event, then sleeps those whose lastAwakeTime plus WAKE_TIME has passed; an
	/// event last refreshed at 100 s sleeps on the first Update after 110 s.
	/// </summary>
	public void Update () {

		lock (awakeEvents) {
			List<PredefinedEvent> toSleep = new List<PredefinedEvent>();
			for (int i=0; i<awakeEvents.Count; i++) {
				awakeEvents[i].Update();
				if (awakeEvents[i].lastAwakeTime + WAKE_TIME < Time.time) {
					toSleep.Add(awakeEvents[i]);
				}
			}
			
			for (int i=0; i<toSleep.Count; i++) {
				SleepEvent(toSleep[i]);
				awakeEvents.Remove(toSleep[i]);
			}
		}
	}

	/// <summary>
	/// Delivers the game event only to the first awake event containing (x, y); sleeping events
	/// don't receive it.
	/// </summary>
	public void SendGameEvent (int x, int y, PredefinedEventGameEvents gameEvt, object parameter) {
		Vector2 position = new Vector2 (x, y);
		for (int i=0; i<sectorNeighbourhood.Length; i++) {
			int sectorHash = EdgeWorld.GetPointHash((ushort)((x / 64) + sectorNeighbourhood[i].x), (ushort) ((y / 64) + sectorNeighbourhood[i].y));
			
			List<PredefinedEvent> sectorEvents = null;
			if (awakeEventsBySector.TryGetValue(sectorHash, out sectorEvents)) {
				for (int j=0; j<sectorEvents.Count; j++) {
					if (sectorEvents[j].GetRect().Contains(position)) {
						sectorEvents[j].OnGameEvent(gameEvt, parameter);
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the override of the first event containing the tile that sets one, skipping events
	/// whose override is None.
	/// </summary>
	public Biome GetBiomeOverride (int x, int y) {
		Vector2 position = new Vector2 (x, y);
		for (int i=0; i<sectorNeighbourhood.Length; i++) {
			int sectorHash = EdgeWorld.GetPointHash((ushort)((x / 64) + sectorNeighbourhood[i].x), (ushort) ((y / 64) + sectorNeighbourhood[i].y));
			
			List<PredefinedEvent> sectorEvents = null;
			if (eventSectors.TryGetValue(sectorHash, out sectorEvents)) {
				for (int j=0; j<sectorEvents.Count; j++) {
					if (sectorEvents[j].GetRect().Contains(position)) {
						Biome biomeOverride = sectorEvents[j].GetBiomeOverride();
						if (biomeOverride != Biome.None)
							return biomeOverride;
					}
				}
			}
		}
		return Biome.None;
	}
}
