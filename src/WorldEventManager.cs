/*
 * Holds at most one active world event and routes its lifecycle. Creating an event calls its
 * Created and, on a server, registers it for networking. Removal unregisters it, calls Removed and
 * clears the slot. Update ticks the active event, and Save and Load write and read a flag, the
 * event GUID and the event's own data.
 */
using UnityEngine;
using System.IO;
using Lidgren.Network;

public class WorldEventManager
{
    WorldEvent activeWorldEvent;

    public WorldEventManager() { }

    public WorldEvent GetCurrentWorldEvent()
    {
        return activeWorldEvent;
    }

    public WorldEvent CreateWorldEvent(string worldEventGUID)
    {
        if (activeWorldEvent != null)
        {
            Debug.LogError("Another world event is still running.");
            return null;
        }

        activeWorldEvent = WorldEvent.Create(worldEventGUID);
        if (activeWorldEvent == null)
        {
            return null;
        }
        activeWorldEvent.Created();

        if (gc.net.IsServer)
        {
            gc.net.RegisterSubject(activeWorldEvent);
        }

        return activeWorldEvent;
    }

    /// <summary>
    /// Installs an event built elsewhere and calls its Created, replacing any current event after
    /// logging an error. It does not register the event as a network subject.
    /// </summary>
    public void ForceAdd(WorldEvent worldEvent)
    {
        if (activeWorldEvent != null)
        {
            Debug.LogError("Another world event is still running.");
        }
        activeWorldEvent = worldEvent;
        activeWorldEvent.Created();
    }

    public void Remove(WorldEvent worldEvent)
    {
        if (activeWorldEvent == worldEvent)
        {
            if (gc.net.IsServer)
            {
                gc.net.UnregisterSubject(activeWorldEvent);
            }

            activeWorldEvent.Removed();
            activeWorldEvent = null;
        }
    }

    public void Update()
    {
        if (activeWorldEvent != null)
            activeWorldEvent.Update();
    }

    public void Save(BinaryWriter writer)
    {
        if (activeWorldEvent != null)
        {
            writer.Write(true);
            writer.Write(activeWorldEvent.worldEventGUID);

            activeWorldEvent.Save(writer);
        }
        else
        {
            writer.Write(false);
        }
    }

    public void Load(BinaryReader reader)
    {
        if (reader.ReadBoolean())
        {
            // Recreating through CreateWorldEvent calls Created and registers the event before the
            // saved state is loaded. If recreation fails, the saved CustomData is read into a
            // throwaway so the reader moves past it.
            WorldEvent worldEvent = CreateWorldEvent(reader.ReadString());
            if (worldEvent != null)
                worldEvent.Load(reader);
            else
                new CustomData().Load(reader);
        }
    }
}
