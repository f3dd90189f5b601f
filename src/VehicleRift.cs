using UnityEngine;

[Factory("Rifts", "SpawnVehicle")]
	public class VehicleRift : RiftBehaviour
	{
		bool murdered = false;
		Vector2 centerV2;
		Vehicle vehicle;

		//string to hold vehicle data guid
		string vehicleGUID;

		public VehicleRift()
		{
		}


		public override void OnCreate()
		{
			Debug.Log("OnCreate " + base.rift.riftData.guid);
			
			// The display settings and the center point are set on clients as well. Only the
			// spawning below is server-side.
			base.rift.lockTiles = false;
			base.rift.ShowCircle = false;
			
			centerV2.x = base.rift.Point.x;
			centerV2.y = base.rift.Point.y;
			
			if(gc.net.IsClient)
				return;
			
			bool alreadySpawned = false;
			// The flag lives in this rift's customData, so a rift that is created again does not
			// spawn a second vehicle.
			base.rift.customData.get<bool>("alreadySpawned", out alreadySpawned);
			
			//if it hasnt already spawned
			if(!alreadySpawned)
			{
				//get the loottable guid from customdata
				string vehicleLootTableGUID = string.Empty;
				// The loot table guid comes from the rift definition's customData, not from this
				// instance's customData.
				base.rift.riftData.customData.getString("vehicleLootTableGUID", out vehicleLootTableGUID, string.Empty );
				
				//if there is no string
				if( vehicleLootTableGUID == string.Empty)
				{
					Debug.Log("couldn't find loottableGUID in riftdata customdata");
					//this loottable guid is wrong, remove this rift with no drop
					base.rift.Remove(false);
					return;
				}
				
				//get the loottable from the string
				LootTableData lootTable = EGame.i.getDatabase().getTangible<LootTableData>( vehicleLootTableGUID );
				
				if(lootTable == null)
				{
					Debug.Log("Loot Table is NULL");
					//lootTable is null, remove this rift with no drop
					base.rift.Remove(false);
					return;
				}
				
				//choose vehicle from loot table
				vehicleGUID = lootTable.GetRandomGUID();
				
				if( vehicleGUID == null) 
				{
					//no vehicle was chosen, remove this rift with no drop
					Debug.Log("No Vehicle loot found from loot table");
					base.rift.Remove(false);
					return;
				}
				
				//get vehicle data from given vehicle string
				VehicleData vehicleData = EGame.i.getDatabase().getTangible<VehicleData>(vehicleGUID);
				if(vehicleData == null)
				{
					Debug.Log("VehicleData is NULL, not in database?");
					//vehicleData is null, remove this rift with no drop
					base.rift.Remove(false);
					return;
				}
				
				//set a spawn for the vehicle
				Vector2 spawnOffset = new Vector2(centerV2.x, centerV2.y);
				// Passing the vehicle's size lets the search check that the spot fits it. The
				// search may move spawnOffset in place.
				if(base.rift.world.GetValidSpawn( ref spawnOffset,vehicleData.size, false))
				{
					EGame.i.getVehicleFactory().Create(vehicleData, base.rift.world, spawnOffset.x, spawnOffset.y);
				} else
				{
					Debug.Log("Can't find good spawn for ground vehicle");
					//if couldnt find spawn for vehicle, remove rift with no drop
					base.rift.Remove(false);
				}

				//set the flag for this rift so it wont spawn another item if updated
				base.rift.customData.set("alreadySpawned", true);
				
			}
		}
	}
