/// <summary>
/// Spawns a creature whose database GUID is kept in the placeable's customData under one key. The
/// key is written on placement and reread after load and whenever that field changes. Spawning
/// happens when power turns on, or on activation in debug view mode, which is also the only time
/// the spawner is drawn. Spawn skips clients, keeps at most one live creature, and honours a
/// once-only flag after a first success.
/// </summary>
[Factory("Placeables", "EntitySpawner")]
public class EntitySpawner : PlaceableScript {

	Creature spawned;
	bool didSpawn;
	string creatureGUID = string.Empty;

	public override void OnInit() {
		placeable.currentAnimation = null;
	}

	public override void OnPlaced(PlayerEntity placer) {
		if (!placeable.customData.contains(f.S.A.jn(-1639538495))) {
			placeable.customData.set(f.S.A.jn(-1639538495), creatureGUID);
		}
	}

	public override void OnPreSave() {
	}

	public override void OnPostLoad() {
		placeable.customData.get<string>(f.S.A.jn(-1639538495), out creatureGUID);
	}

	public override void OnFieldChanged(string fieldName) {
		if (fieldName == f.S.A.jn(-1639538495)) {
			placeable.customData.get<string>(f.S.A.jn(-1639538495), out creatureGUID);
		}
	}

	public override void OnVisibleUpdate() {
		placeable.currentAnimation = EGame.i.getLocalPlayer().debugViewMode ? placeable.animations[f.S.A.jn(-1639517224)] : null;
	}

	public override void OnActivate(PlayerEntity activator) {
		if (EGame.i.getLocalPlayer().debugViewMode) {
			Spawn();
		}
	}

	public override void onPowerState(bool powered) {
		if (powered) {
			Spawn();
		}
	}

	void Spawn () {
		//NOT ON CLIENT!
		if (gc.net.IsClient) {
			return;
		}
		//not spawn, if there is one
		if (spawned != null && !spawned._killed) {
			return;
		}
		//not spawn, if only one time and did
		if (didSpawn) {
			bool onlyOnce = false;
			placeable.customData.get<bool>(f.S.A.jn(-1639543093), out onlyOnce);
			if (onlyOnce) {
				return;
			}
		}

		//// spawn a creature ////
		var creature = EGame.i.getDatabase().getTangible<CreatureData>(creatureGUID);

		// An unknown GUID leaves didSpawn unchanged, so a once-only spawner can still try again.
		if (creature != null) {
			spawned = EGame.i.getCreatureFactory().Create(creature, placeable.world, placeable.Middle.x, placeable.Middle.y, false);
			didSpawn = true;
		}
	}
}
