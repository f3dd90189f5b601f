/*
 * Keeps a registry of placeables keyed by their placeable script name, alongside a flat list, and
 * replicates it from server to clients as a network subject. On the server, RegisterPlaceable and
 * UnregisterPlaceable change both collections and then broadcast AddPlaceable or RemovePlaceable
 * messages; on a client those calls return at once. Clients fill the registry only in
 * ReceivePacket, either from the compressed snapshot that CreatePacket builds for the Add event or
 * from single subject messages whose first byte selects add, remove or forward. When a received
 * placeable's world is loaded and already holds a placeable with the same UniqueID, that world
 * object is registered instead of the deserialized copy. ReplaceUniversalWithReal performs the
 * same swap for a placeable the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lidgren.Network;


/// <summary>
/// Responsible for networking Universal Placeables across Server and Client.
/// </summary>
public class UniversalPlaceables : INetworkSubject
{

    // INetwork Subject Variables.
    private NetworkSubjectInfo _info = new NetworkSubjectInfo();

    // Universal Placeable lookup.
    private Dictionary<string, List<Placeable>> registeredPlaceables = new Dictionary<string,List<Placeable>>();
    /// <summary>
    /// Flat list mirroring the contents of the per-script lists; CreatePacket serializes this list,
    /// so every add, remove or swap must update both collections.
    /// </summary>
    private List<Placeable> placeables = new List<Placeable>();

    // Placeables Network Subject messages.
    private enum UniverseralPlaceableMessage : byte
    {
        /// <summary>
        /// These values are written as the first byte of each subject message and read back in
        /// ReceivePacket, so the numbers are part of the wire format.
        /// </summary>
        AddPlaceable = 0,
        RemovePlaceable = 1,
        MessagePlaceable = 2
    }

    /// <summary>
    /// Only the server registers this object as a network subject; on a client the constructor does
    /// nothing.
    /// </summary>
    public UniversalPlaceables()
    {
        if (gc.net.IsServer)
        {
            gc.net.RegisterSubject(this);
        }
    }

    /// <summary>
    /// Attempts to replace all placeables with the World's placeable version.
    /// </summary>
    /// <param name="placeable"></param>
    public bool ReplaceUniversalWithReal(Placeable placeable)
    {
        // A null list means no placeable with that script name is registered, and the method
        // returns false.
        List<Placeable> placeables = this.GetPlaceables(placeable.data.placeableScript);

        if (placeables == null)
        {
            return false;
        }

        for (int i=0; i<placeables.Count; i++)
        {
            // An entry matches only if both its UniqueID and its recorded uniWorldID equal the
            // given placeable's, so equal UniqueIDs in different worlds stay distinct.
            if (placeables[i].UniqueID == placeable.UniqueID && placeables[i].uniWorldID == placeable.world.worldID)
            {
              
                // placeable.world must be non-null here, as the match test above already
                // dereferences it.
                placeable.uniWorldID = placeable.world.worldID;
                // The flat list is searched by reference for the old entry; if it is absent there,
                // only the per-script list is updated.
                int flatIndex = this.placeables.IndexOf(placeables[i]);
                if (flatIndex >= 0)
                {
                    this.placeables[flatIndex] = placeable;
                }
                // The per-script slot is overwritten after the flat-list lookup, because that
                // lookup needs the old object still in placeables[i].
                placeables[i] = placeable;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Retrieves a list of Placeables that are using the same PlaceableScript object.
    /// </summary>
    /// <param name="behaviour"></param>
    public List<Placeable> GetPlaceables(string behaviour)
    {
        List<Placeable> value = null;
        // TryGetValue leaves value null for an unknown script name, so callers get null rather
        // than an empty list.
        registeredPlaceables.TryGetValue(behaviour, out value);
        return value;
    }

    /// <summary>
    /// Attempts to retrieve a Universal Placeable that is using the same Placeable Script.
    /// </summary>
    /// <param name="behaviour"></param>
    /// <param name="worldID"></param>
    /// <param name="uniqueID"></param>
    public Placeable GetPlaceable(string behaviour, ushort worldID, int uniqueID)
    {
        List<Placeable> placeables = GetPlaceables(behaviour);
        if (placeables == null)
        {
            return null;
        }
        for (int i=0; i< placeables.Count; i++)
        {
            // The first entry matching both UniqueID and uniWorldID is returned; no match returns
            // null.
            if (placeables[i].UniqueID == uniqueID && placeables[i].uniWorldID == worldID)
            {
                return placeables[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Registers a new Placeable in the system. If the server, it sends this information to the Clients.
    /// </summary>
    /// <param name="placeable"></param>
    public void RegisterPlaceable(Placeable placeable)
    {
        // Clients never register locally; their registry is filled only from server packets in
        // ReceivePacket.
        if (gc.net.IsClient)
        {
            return;
        }

        List<Placeable> value = null;

        // The per-script list is created on the first registration of a script name.
        if (registeredPlaceables.ContainsKey(placeable.data.placeableScript))
        {
            value = registeredPlaceables[placeable.data.placeableScript];
        } else
        {
            value = new List<Placeable>();
            registeredPlaceables.Add(placeable.data.placeableScript, value);

        }

        // No duplicate check is made; each call appends the placeable to both lists.
        value.Add(placeable);
        placeables.Add(placeable);

        // A placeable without a world keeps whatever uniWorldID it already had.
        if (placeable.world != null)
        {
            placeable.uniWorldID = placeable.world.worldID;
        }
        

        // The registry is updated whenever the caller is not a client, but the broadcast goes out
        // only if it is also the server, so a process that is neither updates locally without
        // sending.
        if (gc.net.IsServer)
        {
            AddPlaceable(placeable);
        }
    }

    /// <summary>
    /// Removes a Universal Placeable from the list. If the server, it sends this information to the Clients.
    /// </summary>
    /// <param name="placeable"></param>
    public void UnregisterPlaceable(Placeable placeable)
    {
        if (gc.net.IsClient)
        {
            return;
        }

        // The per-script list is searched by UniqueID only, not world ID, so the first entry with
        // that ID is the one removed.
        if (registeredPlaceables.ContainsKey(placeable.data.placeableScript))
        {
            Placeable foundPlaceable = null;
            List<Placeable> value = registeredPlaceables[placeable.data.placeableScript];
            for (int i= 0; i < value.Count; i++)
            {
                if (value[i].UniqueID == placeable.UniqueID)
                {
                    foundPlaceable = value[i];
                    break;
                }
            }
            if (foundPlaceable != null)
            {
                value.Remove(foundPlaceable);
                this.placeables.Remove(placeable);
                // An emptied per-script list is dropped so GetPlaceables returns null for that
                // script name again.
                if (value.Count == 0)
                {
                    registeredPlaceables.Remove(foundPlaceable.data.placeableScript);
                }
            }

        }

        // The remove message is sent even when no matching placeable was found in the registry.
        if (gc.net.IsServer)
        {
            RemovePlaceable(placeable);
        }
    }

    /// <summary>
    /// Sends information about a new universal Placeable to the clients.
    /// </summary>
    /// <param name="placeable"></param>
    public void AddPlaceable(Placeable placeable)
    {
        // Message layout: type byte, then an Int32 length and the bytes of the placeable's saved
        // state followed by its UInt16 world ID, with 0 when it has no world; the client
        // AddPlaceable case reads it in this order.
        NetOutgoingMessage msg = gc.net.CreateMessage(0);
        msg.Write((byte)UniverseralPlaceableMessage.AddPlaceable);
        MemoryStream mem = new MemoryStream();
        BinaryWriter output = new BinaryWriter(mem);

        placeable.Save(placeable.world, output); // save placeable state

        if (placeable.world != null)
        {
            output.Write(placeable.world.worldID);
        }
        else
        {
            output.Write((ushort)0);
        }
        // The state is written to a separate MemoryStream so its size is known and can go out as
        // the length prefix, which the client checks against the unread message bytes.
        byte[] data = mem.ToArray();
        msg.Write(data.Length);
        msg.Write(data);


        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Sends information about removing a Universal Placeable to the Clients.
    /// </summary>
    /// <param name="placeable"></param>
    public void RemovePlaceable(Placeable placeable)
    {
        // Carries only the type byte, UniqueID and script name, in the order the client
        // RemovePlaceable case reads them.
        NetOutgoingMessage msg = gc.net.CreateMessage(0);
        msg.Write((byte)UniverseralPlaceableMessage.RemovePlaceable);
        msg.Write(placeable.UniqueID);
        msg.Write(placeable.data.placeableScript);
    
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// Sends a message to the Clients about a Universal Placeable.
    /// </summary>
    /// <param name="placeable"></param>
    /// <param name="msg"></param>
    /// <param name="replicated"></param>
    public void SendMessage(Placeable placeable, NetOutgoingMessage msg, bool replicated = false)
    {
        // The caller's message is wrapped after a header of type byte, UniqueID, script name and
        // world ID, in the order the client MessagePlaceable case reads them.
        NetOutgoingMessage message = gc.net.CreateMessage(0);
        message.Write((byte)UniverseralPlaceableMessage.MessagePlaceable);
        message.Write(placeable.UniqueID);
        message.Write(placeable.data.placeableScript);
        // placeable.world must be non-null here; unlike AddPlaceable there is no fallback ID of 0.
        message.Write(placeable.world.worldID);
        message.Write(msg);

        info.SendSubjectMessage(this, replicated, message);
    }

    /// <summary>
    /// Receives a message from the Server about a Universal Placeable using the same behaviour.
    /// </summary>
    /// <param name="placeableUniqueID"></param>
    /// <param name="behaviour"></param>
    /// <param name="msg"></param>
    public void ReceiveMessage(int placeableUniqueID, string behaviour, NetIncomingMessage msg)
    {
        // Delivers msg to the first placeable with that script name and UniqueID, without checking
        // the world ID; unknown names or IDs are ignored.
        if (registeredPlaceables.ContainsKey(behaviour))
        {
            List<Placeable> placeables = registeredPlaceables[behaviour];
            for (int i = 0; i < placeables.Count; i++)
            {
                if (placeables[i].UniqueID == placeableUniqueID)
                {
                    placeables[i].ReceiveUniversalMessage(msg);
                    break;
                }
            }
        }
    }

    #region Network
    
    #region Server
 
    public NetworkSubjectInfo info
    {
        get { return _info; }
    }
    
    public byte SubjectTypeID
    {
        get { return (byte)NetSubjects.UPlaceablesNet; }
    }
    
    public int SubjectChannelID
    {
        get { return 1; }
    }
    
    /// <summary>
    /// Only SubjectEvent.Add writes data; any other event leaves the message untouched.
    /// </summary>
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case (SubjectEvent.Add):
                {
                    MemoryStream mem = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(mem);

                    // Snapshot layout before compression: Int32 count, then for each placeable its
                    // flushed state and a UInt16 world ID, 0 without a world; the client Add case
                    // reads the same layout.
                    writer.Write(placeables.Count);
                    for (int i = 0; i < placeables.Count; i++)
                    {
                        // Flush is given the overworld rather than the placeable's own world,
                        // matching the client, which loads each entry with the overworld.
                        placeables[i].Flush(EGame.i.getOverworld(), writer, false);
                        if (placeables[i].world != null)
                        {
                            writer.Write(placeables[i].world.worldID);
                        } else
                        {
                            writer.Write((ushort)0);
                        }
                    }
         
                    byte[] data = mem.ToArray();
                    // The whole snapshot is QuickLZ-compressed; the message carries the compressed
                    // length and then the compressed bytes, and ReceivePacket decompresses before
                    // parsing.
                    data = QuickLZ.compress(data, 1);

                    evt.message.Write(data.Length);
                    evt.message.Write(data);
                    break;
                }
        }
    }

    #endregion


    #region Client
 
    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case (SubjectEvent.Add):
                {
                    // The length prefix is checked against the unread bytes, so a negative or
                    // oversized value abandons the snapshot instead of reading past the message;
                    // for example 500 claimed with 200 left breaks out.
                    int bufferSize = evt.message.ReadInt32();
                    if (bufferSize < 0 || bufferSize > evt.message.LengthBytes - evt.message.PositionInBytes)
                    {
                        break;
                    }
                    byte[] data = evt.message.ReadBytes(bufferSize);
                    data = QuickLZ.decompress(data);

                    BinaryReader inputStream = new BinaryReader(new MemoryStream(data));

                    // This count comes from the decompressed data and sets how many
                    // placeable-plus-world-ID entries are read.
                    int length = inputStream.ReadInt32();
                    for (int i = 0; i < length; i++)
                    {
                        Placeable placeable = Placeable.Load(EGame.i.getOverworld(), inputStream, null, false);
                        placeable.uniWorldID = inputStream.ReadUInt16();
                        // If that world is loaded and already holds a placeable with this
                        // UniqueID, the world's object is registered instead of the freshly loaded
                        // copy and takes over the uniWorldID; otherwise the copy from the packet
                        // is kept.
                        EdgeDynamicWorld world = EGame.i.getWorldByID(placeable.uniWorldID) as EdgeDynamicWorld;
                        if (world != null)
                        {
                            Placeable realPlaceable = world.placeableLayer.GetPlaceable(placeable.UniqueID);
                            if (realPlaceable != null)
                            {
                                realPlaceable.uniWorldID = placeable.uniWorldID;
                                placeable = realPlaceable;
                            }
                        }

                        // Same insertion as RegisterPlaceable, done inline because
                        // RegisterPlaceable returns early on a client.
                        List<Placeable> value = null;

                        if (registeredPlaceables.ContainsKey(placeable.data.placeableScript))
                        {
                            value = registeredPlaceables[placeable.data.placeableScript];
                        }
                        else
                        {
                            value = new List<Placeable>();
                            registeredPlaceables.Add(placeable.data.placeableScript, value);
                        }
                        value.Add(placeable);
                        this.placeables.Add(placeable);
                    }

                    break;
                }
            case (SubjectEvent.Message):
                {
                    // The first byte was written by AddPlaceable, RemovePlaceable or SendMessage;
                    // a value matching none of the cases is ignored.
                    UniverseralPlaceableMessage messageType = (UniverseralPlaceableMessage)evt.message.ReadByte();
                    switch (messageType)
                    {
                        case (UniverseralPlaceableMessage.AddPlaceable):
                        {
                            // Same length check as the snapshot, but this single-placeable payload
                            // is not compressed.
                            int bufferSize = evt.message.ReadInt32();
                            if (bufferSize < 0 || bufferSize > evt.message.LengthBytes - evt.message.PositionInBytes)
                            {
                                break;
                            }
                            byte[] data = evt.message.ReadBytes(bufferSize);
                            BinaryReader inputStream = new BinaryReader(new MemoryStream(data));

                            // After the placeable's state the payload holds the UInt16 world ID
                            // written by AddPlaceable.
                            Placeable placeable = Placeable.Load(EGame.i.getOverworld(), inputStream, null, false);
                            placeable.uniWorldID = inputStream.ReadUInt16();
                            EdgeDynamicWorld world = EGame.i.getWorldByID(placeable.uniWorldID) as EdgeDynamicWorld;
                            if (world != null)
                            {
                                Placeable realPlaceable = world.placeableLayer.GetPlaceable(placeable.UniqueID);
                                if (realPlaceable != null)
                                {
                                    realPlaceable.uniWorldID = placeable.uniWorldID;
                                    placeable = realPlaceable;
                                }
                            }

                            List<Placeable> value = null;

                            if (registeredPlaceables.ContainsKey(placeable.data.placeableScript))
                            {
                                value = registeredPlaceables[placeable.data.placeableScript];
                            }
                            else
                            {
                                value = new List<Placeable>();
                                registeredPlaceables.Add(placeable.data.placeableScript, value);
                            }

                            value.Add(placeable);
                            this.placeables.Add(placeable);
                            break;
                        }
                        case (UniverseralPlaceableMessage.RemovePlaceable):
                        {
                            // UniqueID and script name are read in the order RemovePlaceable wrote
                            // them; an unregistered name or an ID missing from its list is
                            // ignored.
                            int uniqueID = evt.message.ReadInt32();
                            string placeableScriptName = evt.message.ReadString();
                            if (registeredPlaceables.ContainsKey(placeableScriptName))
                            {
                                Placeable foundPlaceable = null;
                                List<Placeable> value = registeredPlaceables[placeableScriptName];
                                for (int i = 0; i < value.Count; i++)
                                {
                                    if (value[i].UniqueID == uniqueID)
                                    {
                                        foundPlaceable = value[i];
                                        break;
                                    }
                                }
                                if (foundPlaceable != null)
                                {
                                    value.Remove(foundPlaceable);
                                    this.placeables.Remove(foundPlaceable);
                                    // An emptied list is dropped, as in UnregisterPlaceable.
                                    if (value.Count == 0)
                                    {
                                        registeredPlaceables.Remove(foundPlaceable.data.placeableScript);
                                    }
                                }

                            }
                            break;
                        }
                        case (UniverseralPlaceableMessage.MessagePlaceable):
                        {
                                int uniqueID = evt.message.ReadInt32();
                                string placeableScriptName = evt.message.ReadString();
                                ushort worldID = evt.message.ReadUInt16();
                                EdgeDynamicWorld world = null;
                                Placeable foundPlaceable = null;
                                // When the world and its placeable with this UniqueID exist, that
                                // placeable reads the payload first through ReceiveMessage.
                                world = EGame.i.getWorldByID(worldID) as EdgeDynamicWorld;
                                if (world != null)
                                {
                                    foundPlaceable = world.placeableLayer.GetPlaceable(uniqueID);
                                }

                                if (foundPlaceable != null)
                                {
                                    foundPlaceable.ReceiveMessage((NetIncomingMessage)evt.message);
                                }

                                // For the matching registry entry: if a world placeable was found,
                                // the entry is replaced by it and the payload is not delivered
                                // again; otherwise the registry copy reads the payload through
                                // ReceiveUniversalMessage.
                                if (this.registeredPlaceables.ContainsKey(placeableScriptName))
                                {
                                    List<Placeable> placeables = registeredPlaceables[placeableScriptName];
                                    for (int i = 0; i < placeables.Count; i++)
                                    {
                                        if (placeables[i].UniqueID == uniqueID)
                                        {
                                            if (world != null && foundPlaceable != null)
                                            {
                                                placeables[i] = foundPlaceable;
                                            } else
                                            {
                                                placeables[i].ReceiveUniversalMessage((NetIncomingMessage)evt.message);
                                            }
                                            break;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    break;
                }
        }
    }

    #endregion
 
    /// <summary>
    /// Empty, so the registry is left as it is on disconnect.
    /// </summary>
    public void OnDisconnected()
    {

    }

    #endregion
}
