/*
 * Tracks added vehicles and saves or restores them as one versioned binary block. AddVehicle
 * subscribes to each vehicle's entity events, and the kill event handler unsubscribes and drops
 * the vehicle from the list. Flush always writes the current version 4 layout. Load gates fields
 * on the stored version and respawns each vehicle through the vehicle factory.
 */
using System.IO;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

public class VehicleManager
{
    public const ushort CURRENT_VERSION = 4;

    private List<Vehicle> vehicles = new List<Vehicle>();
    private EdgeDynamicWorld world;

    public VehicleManager(EdgeDynamicWorld world)
    {
        this.world = world;
    }

    public void DestoryAll()
    {
        // Kills from a copy, because the kill event handler removes vehicles from the live list,
        // which would break enumeration over it.
        List<Vehicle> destroyVehicles = new List<Vehicle>(vehicles);
        foreach (Vehicle vehicle in destroyVehicles)
            vehicle.kill();
    }
    public void AddVehicle(Vehicle vehicle)
    {
        vehicles.Add(vehicle);
        vehicle.onEntityEvent += vehicle_onEntityEvent;
    }

    private bool vehicle_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (evt == EntityEvent.kill)
        {
            vehicles.Remove((Vehicle)entity);
            entity.onEntityEvent -= vehicle_onEntityEvent;
        }
        return true;
    }

    public void Load(BinaryReader reader)
    {
        // Per-vehicle field order must mirror Flush exactly: custom data, data GUID, x, y, health,
        // energy, hue (version 4+), flip flag (version 2+), sack (version 3+).
        ushort version = reader.ReadUInt16();
        int cnt = reader.ReadInt32();
        for (int i = 0; i < cnt; ++i)
        {
            CustomData customData = new CustomData();
            customData.Load(reader);
            VehicleData data = EGame.i.getDatabase().getTangible<VehicleData>(reader.ReadString());
            Vector2 position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            Debug.Log("Loading vehicle " + (i + 1) + '/' + cnt + " at " + position);
            int loadedHealth = reader.ReadInt32();
            int loadedEnergy = reader.ReadInt32();
            // Older saves lacking a field keep these defaults: hue 255, not flipped, and a fresh
            // Sack(32).
            byte hue = 255;
            if (version >= 4)
                hue = reader.ReadByte();
            bool flipped = false;
            if (version >= 2)
                flipped = reader.ReadBoolean();
            Sack loadedVehicleSack = new Sack(32);
            if (version >= 3)
                loadedVehicleSack.Load(reader);
			
			// The whole record is read before the missing-data check. A vehicle whose GUID is no
			// longer in the database is then dropped without misaligning the stream for the
			// vehicles after it.
			if (data == null)
				continue;
            Vehicle vehicle = EGame.i.getVehicleFactory().Create(data, world, position.x, position.y);
            if (vehicle != null)
            {
                vehicle.customData = customData;

                vehicle.health = loadedHealth;
                vehicle.energy = loadedEnergy;
                vehicle.vehicleSack = loadedVehicleSack;
                vehicle.hueColor = hue;
                if (vehicle.currentAnim != null)
                    vehicle.currentAnim.flipX = flipped;
                vehicle.OnLoaded();
            }
        }
    }
    public void Flush(BinaryWriter writer)
    {
        // The newest version is always written with hue and sack included, so Load's version gates
        // matter only for older saves.
        writer.Write(CURRENT_VERSION);
        writer.Write(vehicles.Count);
        for (int i = 0; i < vehicles.Count; ++i)
        {
            Vehicle vehicle = vehicles[i];
            vehicle.customData.Flush(writer);
            writer.Write(vehicle.data.guid);
            writer.Write(vehicle.pos.x);
            writer.Write(vehicle.pos.y);
            writer.Write(vehicle.health);
            writer.Write(vehicle.energy);
            writer.Write(vehicle.hueColor);
            // The flip flag is written even without an animation, keeping every record the same
            // length.
            if (vehicle.currentAnim != null)
                writer.Write(vehicle.currentAnim.flipX);
            else
                writer.Write(false);
            vehicle.vehicleSack.Flush(writer);
        }
    }
}
