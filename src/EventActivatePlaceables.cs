/// <summary>
/// Predefined-event stage that completes once enough placeables with a given name tag have been
/// activated inside the event. OnInit reads the stage fields and sizes activatedPlaceables to
/// totalTargets. On the server, each ActivatedPlaceable game event for a matching placeable not yet
/// recorded stores its first area tile in the first empty slot, decrements targets and sends a
/// state update. The stage advances when targets reaches zero. The state packet and save data carry
/// the slots so clients and reloaded games can call OnPredefinedEventActivate on those placeables
/// again, and a slot holding (0,0) counts as empty.
/// </summary>
[PEStageField("targetGUID", PredefinedEventFieldType.StringField, true, "The placeables guid that needs to be activated.")]
[Factory("PredefinedEvents", "EventActivatePlaceables")]
[PEStageField("requiredTargets", PredefinedEventFieldType.IntField, false, "The amount of required placeable activations out of the total.")]
[PEStageField("totalTargets", PredefinedEventFieldType.IntField, true, "Total valid placeables within the PEs space.")]
[PEStageField("targetName", PredefinedEventFieldType.StringField, true, "The placeable 'nameTag' of the placable that needs to be activated.")]
public class EventActivatePlaceables : PredefinedEventStageScript
{
	private string targetName = string.Empty;
	private string targetGUID = string.Empty;
	private PlaceableData targetData;
	
	/// <summary>
	/// targets counts activations still needed; it starts at totalTargets or, when smaller and
	/// non-zero, at requiredTargets.
	/// </summary>
	private int requiredTargets;
	private int totalTargets;
	private int targets;
	/// <summary>
	/// Origins (area[0]) of the placeables already activated.
	/// </summary>
	private Point[] activatedPlaceables;
	
	public override void OnInit(PredefinedEvent evt) {
		targetName = evt.GetCurrentStage().GetStringField(f.S.A.jn(-1639526420));
		targetGUID = evt.GetCurrentStage().GetStringField(f.S.A.jn(-1639516304));
		totalTargets = evt.GetCurrentStage().GetIntField(f.S.A.jn(-1639543751));
		requiredTargets = evt.GetCurrentStage().GetIntField(f.S.A.jn(-1639543788));
		
		// One slot per possible target, even when fewer are required.
		activatedPlaceables = new Point[totalTargets];
		
		targets = totalTargets;
		// For example total 5 and required 3 give targets 3, while required 0 or required 5 or
		// more leave targets at 5.
		if(requiredTargets != 0 && requiredTargets < targets) {
			if(requiredTargets > totalTargets) totalTargets = requiredTargets;
			targets = requiredTargets;
		}
		
		// Each missing field only logs an error, and initialisation carries on.
		if(totalTargets == 0) {
			UnityEngine.Debug.LogError(f.S.A.jn(-1639543794) + evt.data.guid + f.S.A.jn(-1639543711));
		}
		if(targetName == string.Empty) {
			UnityEngine.Debug.LogError(f.S.A.jn(-1639543794) + evt.data.guid + f.S.A.jn(-1639543648));
		}
		if(targetGUID == string.Empty) {
			UnityEngine.Debug.LogError(f.S.A.jn(-1639543794) + evt.data.guid + f.S.A.jn(-1639543671));
		} else {
			// The placeable data is only read for its name in GetGoal.
			targetData = EGame.i.getDatabase().getTangible<PlaceableData>(targetGUID);
			if(targetData == null) {
				UnityEngine.Debug.LogError(f.S.A.jn(-1639543794) + evt.data.guid + f.S.A.jn(-1639543586) + targetGUID);
			}
		}
	}

	/// <summary>
	/// Each count is written as one byte, so it must lie in 0 to 255, and each slot as two unsigned
	/// 16-bit coordinates; OnReceiveStatePacket reads them back in the same order.
	/// </summary>
	public override void OnSendStatePacket (PredefinedEvent evt, Lidgren.Network.NetOutgoingMessage msg) {
		// Writes the state data to the msg.
		msg.Write((byte)requiredTargets);
		msg.Write((byte)totalTargets);
		msg.Write((byte)targets);
		
		if(activatedPlaceables == null) {
			UnityEngine.Debug.LogError(f.S.A.jn(-1639543493) + evt.data.guid);
		}
		
		msg.Write((byte)activatedPlaceables.Length);
		for(int i=0; i<activatedPlaceables.Length; i++) {
			msg.Write((ushort)activatedPlaceables[i].x);
			msg.Write((ushort)activatedPlaceables[i].y);
		}
	}
	
	/// <summary>
	/// Rebuilds the slot array from the packet and re-runs OnPredefinedEventActivate on the
	/// placeable found at each slot's coordinates, empty (0,0) slots included.
	/// </summary>
	public override void OnReceiveStatePacket (PredefinedEvent evt, Lidgren.Network.NetIncomingMessage msg) {
		// Reads the state data from the msg.
		requiredTargets = msg.ReadByte();
		totalTargets = msg.ReadByte();
		targets = msg.ReadByte();
		
		activatedPlaceables = new Point[msg.ReadByte()];
		for(int i=0; i<activatedPlaceables.Length; i++) {
			activatedPlaceables[i] = new Point(msg.ReadUInt16(), msg.ReadUInt16());
			
			Placeable placeable = evt.world.GetPlaceable(activatedPlaceables[i].x, activatedPlaceables[i].y);
			if(placeable != null) {
				placeable.OnPredefinedEventActivate(evt);
			}
		}
	}

	/// <summary>
	/// Marks a placeable only if its name tag matches targetName and its origin is not already
	/// recorded.
	/// </summary>
	public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker) {
		Placeable pl = marker as Placeable;
		if(pl == null) {
			return false;
		}
		
		if(activatedPlaceables == null) {
			return false;
		}
		
		for(int i=0; i<activatedPlaceables.Length; i++) {
			if(activatedPlaceables[i].x == pl.area[0].x && activatedPlaceables[i].y == pl.area[0].y) {
				return false; // Already activated.
			}
		}
		
		return pl.NameTag == targetName;
	}
	
	public override void OnSave(PredefinedEvent evt, CustomData data) {
		data.set(f.S.A.jn(-1639543547), activatedPlaceables);
	}

	/// <summary>
	/// targets drops once for each loaded slot whose coordinates are both non-zero.
	/// </summary>
	public override void OnLoad(PredefinedEvent evt, CustomData data) {
		if(data.get(f.S.A.jn(-1639543547), out activatedPlaceables)) {
			for(int i=0; i<activatedPlaceables.Length; i++) {
				if(activatedPlaceables[i].x != 0 && activatedPlaceables[i].y != 0) {
					--targets;
				}
			}
		}
		
	}
	/// <summary>
	/// Re-runs activation on each recorded placeable when the event wakes.
	/// </summary>
	public override void OnWake(PredefinedEvent evt, float sleepTime) {
		for(int i=0; i<activatedPlaceables.Length; i++) {
			if(activatedPlaceables[i].x != 0 && activatedPlaceables[i].y != 0) {
				Placeable placeable = evt.world.GetPlaceable(activatedPlaceables[i].x, activatedPlaceables[i].y);
				if(placeable != null) {
					placeable.OnPredefinedEventActivate(evt);
				}
			}
		}
	}
	
	public override void OnGameEvent (PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter) {
		// Only the server records activations; clients get them through state packets.
		if(gc.net.IsClient) {
			return;
		}
		
		if(gameEvt == PredefinedEventGameEvents.ActivatedPlaceable) {
			Placeable pl = (Placeable)parameter;

			if(pl.NameTag == targetName) {
				bool found = false;
				for(int i=0; i<activatedPlaceables.Length; i++) {
					if(activatedPlaceables[i].x == pl.area[0].x && activatedPlaceables[i].y == pl.area[0].y) {
						found = true;
						break;
					}
				}
				
				if(found) {
					return;
				}
				
				pl.OnPredefinedEventActivate(evt);
				// Stored in the first slot still at (0,0); if no slot is free the origin is not
				// stored, but targets still drops.
				for(int i=0; i<activatedPlaceables.Length; i++) {
					if(activatedPlaceables[i].x == 0 && activatedPlaceables[i].y == 0) {
						activatedPlaceables[i] = pl.area[0];
						break;
					}
				}
				
				--targets;
				
				evt.SendStateUpdate();
				
				// Only an exact zero advances the stage.
				if(targets == 0) {
					evt.AdvanceStage();
				}
			}
		}
	}
	
	/// <summary>
	/// Progress text: when requiredTargets is set, done is requiredTargets - targets clamped at 0,
	/// so required 3 and targets 1 show 2 of 3; otherwise it is totalTargets - targets of
	/// totalTargets.
	/// </summary>
	public override string GetGoal (PredefinedEvent evt)
	{
		if(targetData == null) {
			return f.S.A.jn(-1639543432);
		}
		
		if(requiredTargets != 0) {
			return f.S.A.jn(-1639543468) + UnityEngine.Mathf.Max(requiredTargets - targets, 0) + f.S.A.jn(-1639521387) + requiredTargets + f.S.A.jn(-1639543460) + targetData.name + f.S.A.jn(-1639543370);
		} else {
			return f.S.A.jn(-1639543468) + (totalTargets - targets) + f.S.A.jn(-1639521387) + totalTargets + f.S.A.jn(-1639543460) + targetData.name + f.S.A.jn(-1639543370);
		}
	}
}
