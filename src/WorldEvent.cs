/*
 * Runs one timed world event. It pairs event data loaded by GUID with a behaviour script built by
 * the world event factory, counts its lifetime down each frame, and forwards lifecycle, save and
 * network calls to the script. The manager creates it and calls Created, Update and Removed. On a
 * server the instance is also a network subject whose Add packet lets clients rebuild the same
 * data and script. Save and Load, like the Add packet's write and read, must keep the same field
 * order.
 */
using UnityEngine;
using System;
using System.IO;
using Lidgren.Network;

public class WorldEvent : INetworkSubject
{
    public WorldEventScript script;
    WorldEventData data;
    public string worldEventGUID;
    float lifeTime;
    NetworkSubjectInfo _info = new NetworkSubjectInfo();
    public CustomData customData = new CustomData();

    public WorldEvent() { }

    /// <summary>
    /// Returns null when the GUID has no WorldEventData or the factory cannot build its behaviour.
    /// Otherwise the script and event reference each other and the countdown starts at the data's
    /// lifeTime.
    /// </summary>
    public static WorldEvent Create(string worldEventGUID)
    {
        WorldEventData data = EGame.i.getDatabase().getTangible<WorldEventData>(worldEventGUID);
        if (data == null)
        {
            return null;
        }

        WorldEventScript script;
        if (!EGame.i.getWorldEventFactory().Create(data.behaviour, out script))
        {
            return null;
        }

        WorldEvent evt = new WorldEvent();
        evt.script = script;
        evt.script.worldEvent = evt;
        evt.data = data;
        evt.worldEventGUID = worldEventGUID;
        evt.lifeTime = data.lifeTime;

        return evt;
    }

    public string Name
    {
        get { return data.name; }
    }

    public string Goal
    {
        get
        {
            if (script != null)
            {
                return script.Goal;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Shows the remaining seconds as minutes and seconds by adding them to midnight: 125 gives
    /// 02:05, and hours are dropped, so 3700 shows 01:40.
    /// </summary>
    public string Time
    {
        get
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(lifeTime);
            DateTime dateTime = DateTime.Today.Add(timeSpan);
            return dateTime.ToString("mm:ss");
        }
    }

    public void Created()
    {
        if (script != null)
        {
            script.OnCreated();
        }
    }

    public void Removed()
    {
        if (script != null)
        {
            script.OnRemoved();
        }
    }

    public void Remove()
    {
        EGame.i.getOverworld().worldEventManager.Remove(this);
    }

    public void Update()
    {
        lifeTime -= UnityEngine.Time.deltaTime;

        // Only a non-client ends the event on expiry; clients keep counting down and wait for the
        // Remove packet. The script still gets OnUpdate in the frame the event is removed.
        if (gc.net.IsClient == false && lifeTime < 0f)
        {
            EGame.i.getOverworld().worldEventManager.Remove(this);
        }

        if (script != null)
        {
            script.OnUpdate();
        }
    }

    public void Save(BinaryWriter writer)
    {
        // lifeTime is stored in customData before the flush, and the script's bytes follow it,
        // which is the order Load reads them back.
        customData.set("lifeTime", lifeTime);
        customData.Flush(writer);

        if (script != null)
        {
            script.OnPreSave(writer);
        }
    }

    public void Load(BinaryReader reader)
    {
        customData.Load(reader);
        customData.get("lifeTime", out lifeTime);

        if (script != null)
        {
            script.OnPostLoad(reader);
        }
    }

    #region INetworkSubject implementation
    public NetworkSubjectInfo info { get { return _info; } }
    public virtual byte SubjectTypeID { get { return (byte)NetSubjects.WorldEventSubject; } }
    public int SubjectChannelID { get { return 1; } }

    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                // Written as id, script payload, lifeTime; ReceivePacket reads the id with
                // ReadUInt32, then the script's payload, then lifeTime.
                evt.message.Write(data.uniqueID);
                script.OnCreateAddPacket((NetOutgoingMessage)evt.message);
                evt.message.Write(lifeTime);
                break;
        }
    }

    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                // The client rebuilds data and script from the id instead of going through Create.
                // It links the script back to this instance before the script reads its payload.
                data = EGame.i.getDatabase().getTangible<WorldEventData>(evt.message.ReadUInt32());
                EGame.i.getWorldEventFactory().Create(data.behaviour, out script);
                script.worldEvent = this;
                script.OnReceiveAddPacket((NetIncomingMessage)evt.message);
                lifeTime = evt.message.ReadFloat();
                break;
            case SubjectEvent.Message:
                if (script != null)
                {
                    script.OnReceiveMessage((NetIncomingMessage)evt.message);
                }
                break;
            case SubjectEvent.Remove:
                Remove();
                break;
        }
    }
    #endregion

    #region INetworkingConnectable implementation
    public void OnDisconnected()
    {
    }
    #endregion
}
