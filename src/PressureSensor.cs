/*
 * Makes a placeable a trigger that powers its outputs while a chosen kind of entity is on it. When
 * a matching entity enters, a 5-second timer starts and Powered_Ouput turns on. On the server,
 * OnUpdate keeps that state while the timer runs; when it expires, OnUpdate rechecks for occupants
 * and restarts the timer if one is found, or else switches to Depowered_Output and delays further
 * updates.
 */
using UnityEngine;

[FactoryAttribute("Placeables", "PressureSensor")]
public class PressureSensor : PlaceableScript {

	private int entityType = 0;
	private Timer powerOnTimer = new Timer(0);

	public PressureSensor () : base () {
		// do nothing
	}
	
	
	public override void OnInit () {
		string sensorTriggerType = string.Empty;
		// An empty trigger type selects players and EntityType.Item selects world items; any other
		// value leaves entityType at 0.
		placeable.data.customData.getString ("sensorTriggerType", out sensorTriggerType, string.Empty);
		if (sensorTriggerType == string.Empty) {
			entityType = (int)EntityType.Player;
		}

		if (sensorTriggerType == "EntityType.Item") {
			entityType = (int)EntityType.WorldItem;
		}

		placeable.IsTrigger = true;

		if (placeable.getPIOSNode () == null)
			return;

		if (placeable.IsPowered ()) {
			placeable.getPIOSNode().SetPoweredOutput("Powered_Ouput", false);
			placeable.getPIOSNode().SetPoweredOutput("Depowered_Output", true);
		} else {
			placeable.getPIOSNode().SetPoweredOutput("Powered_Ouput", false);
			placeable.getPIOSNode().SetPoweredOutput("Depowered_Output", false);
		}
	}

	public override void OnUpdate () {

		if (gc.net.IsClient)
			return;

		base.OnUpdate ();

		if (powerOnTimer.expired()) {
			// Players are detected through the placeable's occupying list, and world items through
			// a search of range 2 around its middle.
			if (entityType == (int)EntityType.Player && placeable.occupying.Count > 0) {
				powerOnTimer.set(5.0);
				return;
			} else if (entityType == (int)EntityType.WorldItem) {
				Entity[] entities = new Entity[10];
				placeable.world.getEntitiesInRange(placeable.Middle, 2, null, ref entities);
				// The results end at the first null; a world item found here restarts the timer
				// and returns before the outputs change.
				for (int i=0; i<entities.Length; i++) {
					if (entities[i] == null)
						break;
					if (entities[i].entityTypeID == (int)EntityType.WorldItem) {
						powerOnTimer.set(5.0);
						return;
					}
				}
			}

			if (placeable.getPIOSNode() != null) {
				placeable.getPIOSNode().SetPoweredOutput("Powered_Ouput", false);
				placeable.getPIOSNode().SetPoweredOutput("Depowered_Output", true);
			}

			// No occupant was found, so updates are put off until OnEntityEnter calls
			// ForceEndDelay.
			placeable.world.placeableLayer.DelayUpdate(placeable, 10000);

		} else {
			if (placeable.getPIOSNode() != null) {
				placeable.getPIOSNode().SetPoweredOutput("Powered_Ouput", true);
				placeable.getPIOSNode().SetPoweredOutput("Depowered_Output", false);
			}
		}
	}

	public override void OnEntityEnter (EoSEntity entity) {
		if (entity.entityTypeID == entityType) {
			powerOnTimer.set(5.0);
			if (placeable.getPIOSNode() != null) {
				placeable.getPIOSNode().SetPoweredOutput("Powered_Ouput", true);
				placeable.getPIOSNode().SetPoweredOutput("Depowered_Output", false);
			}
			placeable.world.placeableLayer.ForceEndDelay(placeable);
		}
		base.OnEntityEnter (entity);
	}


    public override void onPowerInputChange(string linkName, LinkStateChange change) {

		if (gc.net.IsClient)
			return;

		if (placeable.getPIOSNode() == null)
			return;

		// Losing the input link or its power turns both outputs off; other changes are ignored.
		switch (change) {
			case LinkStateChange.Unlinked:
			case LinkStateChange.Unpowered:
				placeable.getPIOSNode().SetPowered(false);

				if (placeable.getPIOSNode() != null) {
					placeable.getPIOSNode().SetPoweredOutput("Powered_Ouput", false);
					placeable.getPIOSNode().SetPoweredOutput("Depowered_Output", false);
				}
				
				break;
		}
	}
}
