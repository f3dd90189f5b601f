/*
 * Keeps at most one live vehicle per spawner, built at the placeable's middle from a VehicleData
 * id in its customData.
 */
using System;
using UnityEngine;

[FactoryAttribute("Placeables", "DungeonVehicleSpawner")]
public class DungeonVehicleSpawner : PlaceableScript
{
	private Vehicle vehicle;
	public void DoSpawn()
	{
		// A killed vehicle is forgotten so the next DoSpawn can replace it.
		if(vehicle != null && vehicle._killed)
		{
			vehicle = null;
		}
		if (vehicle != null)
			return;
		string vehicleDataID = String.Empty;
		if (placeable.customData.get(GameData.VehicleKey, out vehicleDataID))
		{
			VehicleData vd = EGame.i.getDatabase().getTangible<VehicleData>(vehicleDataID);
			// An unknown id spawns nothing.
			if (vd == null)
				return;
			vehicle = EGame.i.getVehicleFactory().Create(vd, placeable.world, placeable.Middle.x, placeable.Middle.y);
		}
	}

	public override void OnVisibleUpdate()
	{
		// Visible only in debug view mode; a null animation hides it otherwise.
		placeable.currentAnimation = EGame.i.getLocalPlayer().debugViewMode
			? placeable.animations["closed"]
			: null;
	}
}
