/*
 * Turns changes to the terrain, tiles and placeables of one 64×64 tile area of a world into
 * network messages, and applies those messages on the receiving side. SetWorld fixes the area's
 * tile origin, and every per-tile message stores coordinates as one-byte offsets from that origin.
 * CreatePacket builds a compressed snapshot of the whole area when a peer joins. ReceivePacket
 * rebuilds the area from that snapshot, removes its placeables on Remove, and for Message reads
 * back each small message the factory methods wrote. The reader for each message kind has to
 * consume fields in exactly the order its writer put them in.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Jurassic;
using Jurassic.Library;
using Lidgren.Network;

/// <summary>
/// Network subject that is responsible for transmitting world changes to clients
/// </summary>
public class WorldNetChunk : INetworkSubject
{
    /// <summary>
    /// Set by SetWorld on the sending side, or looked up by ID in ReceivePacket on join.
    /// CreatePacket and every message handler dereference it.
    /// </summary>
    private EdgeDynamicWorld world;

    //local area this chunk is responsible for
    public int sectorX;
    /// <summary>
    /// sectorX and sectorY hold the area's tile origin, already multiplied by 64, not the sector
    /// index. Every byte offset sent is relative to them, so x must lie in sectorX..sectorX+63 for
    /// the offset to fit one byte and round-trip.
    /// </summary>
    public int sectorY;
    public ushort worldID;
    /// <summary>
    /// Becomes true only after ReceivePacket has applied an Add snapshot, just before
    /// ENet.i.CheckWorldReady is called for this world.
    /// </summary>
    public bool chunkReady = false;
    
    private NetworkSubjectInfo _info = new NetworkSubjectInfo();

    public WorldNetChunk ()
    {
        // Sector scope ties this subject to the area whose position SetWorld stores in info.
        info.networkScope = NetworkScope.Sector;
    }
    
    public NetworkSubjectInfo info
    {
        get
        {
            return _info;
        }
    }
    
    public byte SubjectTypeID
    {
        get
        {
            return (byte)NetSubjects.WorldNetChunk;
        }
    }
    
    public int SubjectChannelID
    {
        get
        {
            return (int)NetChannel.World;
        }
    }

    #region Terrain Message Factories

    //terrain
    public void DamageTile (bool foreground, TileDamageType damageType, bool spawnResources, int x, int y, int amount)
    {
        // Layout: kind byte, x and y offsets, two bools, padding, damage type byte, ushort amount.
        // The DamageTile case in ReceivePacket reads exactly this sequence.
        NetOutgoingMessage msg = gc.net.CreateMessage(0);
        msg.Write((byte)WorldChunkMessage.DamageTile);
        // Offset from the chunk origin. For example, x = 130 with sectorX = 128 is sent as 2.
        msg.Write((byte)(x - sectorX));
        msg.Write((byte)(y - sectorY));
        msg.Write (foreground);
        msg.Write (spawnResources);
        // The two bools take single bits. Padding realigns to a byte boundary, and the receiver's
        // ReadPadBits must mirror it or every later field shifts.
        msg.WritePadBits();

        msg.Write ((byte)damageType);
        // Sent as ushort and widened back to int by the receiver, so only 0..65535 round-trips.
        msg.Write ((ushort)amount);
        info.SendSubjectMessage(this, true, msg);
    }


    public void FillTile (bool foreground, TerrainType type, int x, int y)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(0);
        // Layout: kind, offsets, foreground bit, padding, terrain type byte.
        msg.Write((byte)WorldChunkMessage.FillTile);
        msg.Write((byte)(x - sectorX));
        msg.Write((byte)(y - sectorY));
        msg.Write (foreground);
        msg.WritePadBits();
        msg.Write ((byte)type);
        info.SendSubjectMessage(this, true, msg);
    }

    public void DigTile (bool foreground, bool spawnResources, int x, int y)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(0);
        // Carries only the position and two flags. The receiver calls world.Dig with them.
        msg.Write((byte)WorldChunkMessage.DigTile);
        msg.Write((byte)(x - sectorX));
        msg.Write((byte)(y - sectorY));
        msg.Write (foreground);
        msg.Write (spawnResources);
        msg.WritePadBits();
        info.SendSubjectMessage(this, true, msg);
    }

    public void SetDisableTile (int x, int y, bool disabled)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage (0);
        // The disabled bit is followed by padding so the message ends on a byte boundary.
        msg.Write ((byte)WorldChunkMessage.DisableTile);
        msg.Write ((byte)(x - sectorX));
        msg.Write ((byte)(y - sectorY));
        msg.Write (disabled);
        msg.WritePadBits();
        info.SendSubjectMessage(this, true, msg);
    }

    public void RepairTile (int x, int y, int amount)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(0);
        msg.Write((byte)WorldChunkMessage.RepairTile);
        msg.Write((byte)(x - sectorX));
        msg.Write((byte)(y - sectorY));
        // The receiver reads the amount with ReadByte.
        msg.Write((byte)amount);
        info.SendSubjectMessage(this, true, msg);
    }
    #endregion

    #region Placeable Message Factories

    public void RepairPlaceable(Placeable placeable, int amount, EoSEntity eoSEntity)
    {
        // A placeable is addressed by its anchor tile area[0], offset from the chunk origin.
        // Receivers find it again with placeableLayer.GetPlaceable on that point.
        NetOutgoingMessage msg = gc.net.CreateMessage(9);
        msg.Write((byte)WorldChunkMessage.RepairPlaceable);
        msg.Write((byte)(placeable.area[0].x - sectorX));
        msg.Write((byte)(placeable.area[0].y - sectorY));
        // Written as Int32 to match ReadInt32 in the RepairPlaceable case.
        msg.Write (amount);
        // The receiver reads the entity ID as a UInt16 and resolves it through
        // ENet.i.GetNetworkSubject.
        if (eoSEntity != null) msg.Write (eoSEntity.info.uniqueID);
        else msg.Write (0);
        info.SendSubjectMessage (this, true, msg);
    }
    
    public void DamagePlaceable(Placeable placeable, DamageType damageType, int amount, EoSEntity eoSEntity)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(10);
        msg.Write((byte)WorldChunkMessage.DamagePlaceable);
        msg.Write((byte)(placeable.area[0].x - sectorX));
        msg.Write((byte)(placeable.area[0].y - sectorY));
        // The field order here, type byte then Int32 amount then entity ID, matches the
        // DamagePlaceable reader.
        msg.Write ((byte)damageType);
        msg.Write (amount);
        if (eoSEntity != null) msg.Write (eoSEntity.info.uniqueID);
        else msg.Write (0);
        info.SendSubjectMessage (this, true, msg);
    }

    public void PlaceableConversationInvoke (PlayerEntity caller, Placeable placeable, string method)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(3);
        msg.Write((byte)WorldChunkMessage.PlaceableConversationInvoke);
        msg.Write((byte)(placeable.area[0].x - sectorX));
        msg.Write((byte)(placeable.area[0].y - sectorY));
        // The receiver reads this as a UInt16 and skips the invocation if either the caller or the
        // placeable cannot be found.
        msg.Write (caller.info.uniqueID);
        msg.Write (method);
        info.SendSubjectMessage(this, true, msg);
    }
    
    public void EditPlaceableField(Placeable placeable, string key, CustomDataType type, string data)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(3);
        msg.Write((byte)WorldChunkMessage.EditPlaceableField);
        msg.Write((byte)(placeable.area[0].x - sectorX));
        msg.Write((byte)(placeable.area[0].y - sectorY));
        // The value travels as text and is parsed by the receiver according to the type byte that
        // follows the key.
        msg.Write (key);
        msg.Write ((byte)type);
        msg.Write (data);
        info.SendSubjectMessage (this, true, msg);
    }
    
    public void RemovePlaceableField(Placeable placeable, string key)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(3);
        msg.Write((byte)WorldChunkMessage.RemovePlaceableField);
        msg.Write((byte)(placeable.area[0].x - sectorX));
        msg.Write((byte)(placeable.area[0].y - sectorY));
        msg.Write (key);
        info.SendSubjectMessage (this, true, msg);
    }
    
    public void MessagePlaceable(Placeable placeable, bool replicatedToClients, NetOutgoingMessage placeableMessage)
    {
        // The receiver hands the rest of the incoming message to the placeable's ReceiveMessage,
        // so the embedded message must be the last thing written.
        NetOutgoingMessage msg = gc.net.CreateMessage(3);
        msg.Write((byte)WorldChunkMessage.MessagePlaceable);
        msg.Write((byte)(placeable.area[0].x - sectorX));
        msg.Write((byte)(placeable.area[0].y - sectorY));
        msg.Write (placeableMessage);
        // Unlike the other factories, this one lets the caller choose the second argument of
        // SendSubjectMessage.
        info.SendSubjectMessage (this, replicatedToClients, msg);
    }
    
    public void AddPlaceable(Placeable placeable, PlayerEntity placer = null, bool loaded = true)
    {
        // Sends the whole serialized placeable rather than a position, because the receiver has to
        // construct it.
        NetOutgoingMessage msg = gc.net.CreateMessage(0);
        msg.Write((byte)WorldChunkMessage.AddPlaceable);
        
        //placer
        EoSEntity.Send(placer, msg);
        msg.Write (loaded);
        msg.WritePadBits();
        
        MemoryStream memoryStream = new MemoryStream();
        // Placeable.Save writes into this in-memory buffer. The buffer is then embedded as a
        // length-prefixed byte array.
        BinaryWriter bitStream = new BinaryWriter(memoryStream);

        //serialize placeable
        placeable.Save(placeable.world, bitStream);
        
        //write size
        byte[] array = memoryStream.ToArray();
        // The receiver reads this Int32 and then exactly that many bytes before handing them to
        // Placeable.Load.
        msg.Write(array.Length);
        msg.Write(array);
        info.SendSubjectMessage(this, false, msg);
    }

    public void RemovePlaceable (ushort x, ushort y, PlayerEntity remover = null)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage (0);
        msg.Write ((byte)WorldChunkMessage.RemovePlaceable);
        msg.Write ((byte)(x - sectorX));
        msg.Write ((byte)(y - sectorY));
        // On receipt, whether the remover resolves to null decides which flag combination
        // RemovePlaceable is called with.
        EoSEntity.Send (remover, msg);
        info.SendSubjectMessage (this, true, msg);
    }
    #endregion
    
    public void UpdateTileState(ushort x, ushort y, TileState tileState)
    {
        NetOutgoingMessage msg = gc.net.CreateMessage(4);
        // The tile state is narrowed to one byte, and the receiver applies it with world.SetState.
        msg.Write ((byte)WorldChunkMessage.SetState);
        msg.Write ((byte)(x - sectorX));
        msg.Write ((byte)(y - sectorY));
        msg.Write ((byte)tileState);
        info.SendSubjectMessage (this, true, msg);
    }
    
    /// <summary>
    /// Must run before any message is built, because every factory subtracts sectorX and sectorY.
    /// Sector (2, 3), for example, gives the tile origin (128, 192).
    /// </summary>
    public void SetWorld(EdgeDynamicWorld world, int sectorX, int sectorY)
    {
        //store it to lookup later
        this.world = world;
        
        //scale sectors correctly
        this.sectorX = sectorX * 64;
        this.sectorY = sectorY * 64;
        this.worldID = world.worldID;
        
        // Copies the tile origin and world ID into info, which SendSubjectMessage receives
        // together with this subject.
        info.position = new Vector2 (this.sectorX, this.sectorY);
        info.worldID = world.worldID;
    }
    
    public void UpdateGas(int x, int y, float mass, ParticleType particleType)
    {
        // Layout: kind, offsets, particle type byte, then mass as a float.
        NetOutgoingMessage msg = gc.net.CreateMessage (4);
        msg.Write ((byte)WorldChunkMessage.UpdateGas);
        msg.Write ((byte)(x - sectorX));
        msg.Write ((byte)(y - sectorY));
        msg.Write ((byte)particleType);
        msg.Write (mass);
        info.SendSubjectMessage (this, true, msg);
    }
    
    /// <summary>
    /// Only SubjectEvent.Add produces content: a full snapshot of the area that ReceivePacket's Add
    /// case consumes. Other events write nothing here.
    /// </summary>
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType) {
            case SubjectEvent.Add:
                Tile[,] terrain = this.world.getTerrain();

                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter bitStream = new BinaryWriter(memoryStream);

                // The header stays uncompressed: world ID, then the origins as ushort, so origins
                // above 65535 do not survive.
                evt.message.Write(worldID);
                evt.message.Write((ushort)sectorX);
                evt.message.Write((ushort)sectorY);

                //sub-chunk size (the local area of this chunk)
                for (int x = sectorX; x < sectorX + 64; ++x) {
                    for (int y = sectorY; y < sectorY + 64; ++y) {
                        bool write_fg = terrain [y, x].foreground != TerrainType.Empty;
                        bool write_bg = terrain [y, x].background != TerrainType.Empty;
                        bool write_state = terrain [y, x].state != TileState.None;
                        bool write_placeable = world.placeableLayer.GetPlaceableHome (new Point (x, y)) != null;
                        bool write_disabled = terrain [y, x].disabled;
                        TileMask mask = TileMask.None;
                        if (write_fg) mask |= TileMask.Foreground;
                        if (write_bg) mask |= TileMask.Background;
                        if (write_state) mask |= TileMask.State;
                        if (write_placeable) mask |= TileMask.Placeable;
                        if (write_disabled) mask |= TileMask.Disabled;

                        // Tiles with nothing to send are left out. The receiver clears the whole
                        // area first, so any tile absent from the stream ends up empty.
                        if (mask == TileMask.None) continue;
                        // Record layout: mask, x offset, y offset, tile-info byte, then optional
                        // foreground, background, state and placeable data in that order. The
                        // Disabled bit carries no payload.
                        bitStream.Write ((byte)mask);
                        
                        bitStream.Write ((byte)(x - sectorX));
                        bitStream.Write ((byte)(y - sectorY));
                        
                        //network tile info flags
                        bitStream.Write ((byte)world.GetTileInfo (x, y));

                        if (write_fg) {
                            bitStream.Write ((byte)terrain [y, x].foreground);
                        }
                        if (write_bg) {
                            bitStream.Write ((byte)terrain [y, x].background);
                        }
                        if (write_state) {
                            bitStream.Write ((byte)terrain [y, x].state);
                        }
                        if (write_placeable) {
                            // The placeable layer writes its own payload. ReceivePlaceable must
                            // read back exactly what it writes, or every later record is misread.
                            world.placeableLayer.SendPlaceable (x, y, bitStream);
                        }
                    }
                }

                //terminate packet
                bitStream.Write ((byte)TileMask.LastTile);

                byte[] array = memoryStream.ToArray ();

                // QuickLZ at level 3. The length written next is that of the compressed array.
                array = QuickLZ.compress(array, 3);

                evt.message.Write (array.Length);
                evt.message.Write (array);
                break;
        }
        
    }

    public void UpdateGas()
    {
    }
    
    /// <summary>
    /// On Add, rebuilds this area from a snapshot and registers the chunk. On Remove, drops the
    /// area's placeables. On Message, dispatches on the kind byte written by the factory methods.
    /// </summary>
    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        int x = 0;
        int y = 0;

        switch (eventType)
        {
            #region Join
            case SubjectEvent.Add:
                //look up world by id
                worldID = evt.message.ReadUInt16();
                world = (EdgeDynamicWorld)EGame.i.getWorldByID(worldID);
                Tile[,] terrain = world.getTerrain();
                // The origins arrive already scaled by 64, so they are stored as they are instead
                // of going through SetWorld.
                sectorX = evt.message.ReadUInt16();
                sectorY = evt.message.ReadUInt16();

                //collect the placeables that were just placed, so that recipe checks can be performed on every placeable
                //in world network updates
                List<Placeable> justPlaced = new List<Placeable>();
               
                try
                {
                    //clear local area
                    for (x = sectorX; x < sectorX + 64; ++x)
                    {
                        for (y = sectorY; y < sectorY + 64; ++y)
                        {
                            world.SetForeground(x, y, TerrainType.Empty, true);
                            world.SetBackground(x, y, TerrainType.Empty, true);
                            world.SetState(x, y, TileState.None, true);
                            world.getTerrain()[y, x].dirty = true;
                        }
                    }

                    //decompress data
                    int decompressedSize = evt.message.ReadInt32();
                    byte[] array = evt.message.ReadBytes(decompressedSize);
                    array = QuickLZ.decompress(array);
                    
                    BinaryReader bitStream = new BinaryReader(new MemoryStream(array));
                    
                    try {
                    // Reads records in the order CreatePacket wrote them until it reaches the
                    // LastTile mask.
                    while (true) {
                        TileMask mask = (TileMask)bitStream.ReadByte ();
                        if (mask == TileMask.LastTile) break;
                        // CreatePacket never emits a None mask, because it skips empty tiles
                        // before writing anything.
                        if (mask == TileMask.None) continue;
                        
                        // Converts the offset back to an absolute tile. For example, 5 + 128 =
                        // 133.
                        x = bitStream.ReadByte () + sectorX;
                        y = bitStream.ReadByte () + sectorY;
                        
                        //network tile info flags
                        world.SetTileInfoFlag (x, y, (TileInfo)bitStream.ReadByte ());

                        if ((mask & TileMask.Foreground) == TileMask.Foreground) {
                            world.SetForeground (x, y, (TerrainType)bitStream.ReadByte (), true);
                        }
                        if ((mask & TileMask.Background) == TileMask.Background) {
                            world.SetBackground (x, y, (TerrainType)bitStream.ReadByte (), true);
                        }
                        if ((mask & TileMask.State) == TileMask.State) {
                            world.SetState (x, y, (TileState)bitStream.ReadByte (), true);
                        }
                        if ((mask & TileMask.Placeable) == TileMask.Placeable) {
                            Placeable placeable = world.placeableLayer.ReceivePlaceable (this.world, bitStream);
                            justPlaced.Add(placeable);
                        }
                        if ((mask & TileMask.Disabled) == TileMask.Disabled) {
                            // A missing Disabled bit explicitly re-enables the tile, so the flag
                            // always matches the snapshot for every tile that has a record.
                            world.SetDisabled(x, y, true, true);
                        } else {
                            world.SetDisabled(x, y, false, true);
                        }
                        world.getTerrain() [y, x].dirty = true;
                    }
                        
                        // Placeables are readied only after every record is decoded, so each one
                        // sees the fully rebuilt terrain.
                        foreach (var placeable in justPlaced) {
                            placeable.refreshPIOSNode ();
                            placeable.ready();

                            if (placeable.IsUniversalPlaceable()) {
                                EGame.i.GetUniversalPlaceables().ReplaceUniversalWithReal(placeable);
                            }
                        }

                    } catch (Exception e) {
                        // Decoding errors are logged but do not stop the code below. The chunk is
                        // still registered and marked ready with whatever was applied.
                        Debug.LogError (e);
                    }

                    //associate to local client
                    WorldNet worldNet = ENet.i.getWorldNet(worldID);
                    if (worldNet != null) {
                        worldNet.AddChunk (this);
                    }
                    
                    //notify our parent we have arrived
                    chunkReady = true;
                    ENet.i.CheckWorldReady(worldID);
                }
                catch (Exception e)
                {
                    Debug.Log (e);
                }
                break;
            #endregion
            #region Leave
            case SubjectEvent.Remove:
                // Leaving removes only placeables, found tile by tile through GetPlaceable, and
                // goes through SilentlyRemove. Terrain in the area is not touched.
                for (x = sectorX; x < sectorX + 64; ++x)
                {
                    for (y = sectorY; y < sectorY + 64; ++y)
                    {
                        Placeable placeable = world.placeableLayer.GetPlaceable(new Point(x, y));
                        if (placeable != null)
                        {
                            world.placeableLayer.SilentlyRemove(placeable);
                        }
                    }
                }
                break;
            #endregion
            #region Message
            case SubjectEvent.Message:
                // Each case below must read fields in exactly the order and widths its matching
                // factory method wrote them.
                WorldChunkMessage msg = (WorldChunkMessage)evt.message.ReadByte();

                
                switch (msg)
                {
                    case WorldChunkMessage.UpdateGas:
                    {
                        x = evt.message.ReadByte() + sectorX;
                        y = evt.message.ReadByte() + sectorY;
                        ParticleType particleType = (ParticleType)evt.message.ReadByte();
                        float mass = evt.message.ReadSingle();
                        break;
                    }
                        
                    case WorldChunkMessage.AddPlaceable:
                    {
                        // Mirrors AddPlaceable's writer: placer, loaded bit, padding, length, then
                        // serialized bytes.
                        PlayerEntity placedBy = EoSEntity.Receive<PlayerEntity> ((NetIncomingMessage)evt.message);
                        
                        bool loaded = evt.message.ReadBoolean ();
                        evt.message.ReadPadBits ();

                        int length = evt.message.ReadInt32();
                        byte[] data = evt.message.ReadBytes(length);
                        BinaryReader binaryReader = new BinaryReader(new MemoryStream(data));

                        Placeable placeable = Placeable.Load (world, binaryReader, null, false);
                        
                        // When a placeable with the same UniqueID already exists, it takes over
                        // the incoming customData. Clients also refresh its node.
                        Placeable found = world.placeableLayer.GetPlaceable (placeable.UniqueID);
                        if (found != null) {
                            found.customData = placeable.customData;
                            if (gc.net.IsClient) {
                                found.refreshPIOSNode();
                            }
                        }

                        // A false return means the layer rejected the placeable. Only the server
                        // logs this, as a UniqueID conflict.
                        if (!world.placeableLayer.AddPlaceable (placeable, loaded, placedBy)) {
                            if (gc.net.IsServer) {
                                UnityEngine.Debug.LogError ("Server UniqueID Creation Conflict");
                                System.Console.WriteLine ("Server UniqueID Creation Conflict");
                            }
                        }

                        //server needs to run everything state related on new placeables,
                        //as placeables are networked after their state is run
                        if (gc.net.IsServer) {

                            // Host setup runs before the broadcast, so the copy sent out is the
                            // post-setup state. The call uses AddPlaceable's default loaded =
                            // true.
                            placeable.OnHostSetup();

                            //reply back to all clients
                            AddPlaceable (placeable, placedBy);
                        }
                        break;
                    }

                    case WorldChunkMessage.SetFormation:
                    {
                        x = evt.message.ReadByte() + sectorX;
                        y = evt.message.ReadByte() + sectorY;
                        
                        int length = evt.message.ReadInt32();
                        byte[] data = evt.message.ReadBytes(length);
                        BinaryReader binaryReader = new BinaryReader(new MemoryStream(data));
                        break;
                    }

                    case WorldChunkMessage.SetState:
                    {
                        x = evt.message.ReadByte() + sectorX;
                        y = evt.message.ReadByte() + sectorY;
                        TileState tileState = (TileState)evt.message.ReadByte();

                        world.SetState (x, y, tileState, false);

                        break;
                    }
                        
                    case WorldChunkMessage.RemovePlaceable:
                    {
                        x = evt.message.ReadByte () + sectorX;
                        y = evt.message.ReadByte () + sectorY;
                        PlayerEntity remover = EoSEntity.Receive<PlayerEntity> ((NetIncomingMessage)evt.message);

                        // The coordinates name the placeable's anchor tile, the same tile the
                        // sender took from area[0].
                        Placeable toRemove = world.placeableLayer.GetPlaceable (new Point (x, y));

                        if (toRemove != null) {
                            if (remover == null) {
                                world.placeableLayer.RemovePlaceable (toRemove, true, false, null);
                            } else {
                                world.placeableLayer.RemovePlaceable (toRemove, false, true, remover);
                            }
                        }

                        break;
                    }

                    case WorldChunkMessage.MessagePlaceable:
                    {
                        x = evt.message.ReadByte() + sectorX;
                        y = evt.message.ReadByte() + sectorY;

                        Placeable placeableToMessage = world.placeableLayer.GetPlaceable(new Point(x, y));
                        if (placeableToMessage != null) {
                            // The placeable reads the remainder of the incoming message, which is
                            // the message MessagePlaceable embedded.
                            placeableToMessage.ReceiveMessage((NetIncomingMessage)evt.message);
                        }
                        break;
                    }
                    
                    case WorldChunkMessage.EditPlaceableField:
                    {
                        x = evt.message.ReadByte () + sectorX;
                        y = evt.message.ReadByte () + sectorY;
                        
                        string key = evt.message.ReadString ();
                        CustomDataType type = (CustomDataType)evt.message.ReadByte ();
                        string data = evt.message.ReadString ();
                        
                        Placeable placeable = world.placeableLayer.GetPlaceable(new Point(x, y));
                        
                        if (placeable != null) {
                            // Parses the text according to its type. For example, Int with "42"
                            // stores 42, and Int with "abc" fails TryParse and leaves the existing
                            // value unchanged.
                            switch (type) {
                                case CustomDataType.Int: {
                                    int value = 0;
                                    if (int.TryParse (data, out value)) {
                                        placeable.customData._data [key] = value;
                                    }
                                    break;
                                }
                                
                                case CustomDataType.Boolean: {
                                    bool value = false;
                                    if (bool.TryParse (data, out value)) {
                                        placeable.customData._data [key] = value;
                                    }
                                    break;
                                }
                                
                                case CustomDataType.Float: {
                                    float value = 0f;
                                    if (float.TryParse (data, out value)) {
                                        placeable.customData._data [key] = value;
                                    }
                                    break;
                                }
                                case CustomDataType.String: {
                                    placeable.customData._data [key] = data;
                                    break;
                                }
                            }
                            
                            // Called even when parsing failed or the type matched no case, so
                            // listeners fire without the field having changed.
                            placeable.onFieldChanged (key);
                        }
                        
                        break;
                    }
                    
                    case WorldChunkMessage.RemovePlaceableField:
                    {
                        x = evt.message.ReadByte () + sectorX;
                        y = evt.message.ReadByte () + sectorY;
                        Placeable placeable = world.placeableLayer.GetPlaceable(new Point(x, y));
                        string key = evt.message.ReadString();
                        
                        // Deletes only a key that exists, so removing a missing field does
                        // nothing.
                        if (placeable != null && placeable.customData._data.ContainsKey(key)) {
                            placeable.customData._data.Remove (key);
                        }
                        
                        break;
                    }
                    
                    case WorldChunkMessage.PlaceableConversationInvoke:
                    {
                        x = evt.message.ReadByte() + sectorX;
                        y = evt.message.ReadByte() + sectorY;
                        ushort callerID = evt.message.ReadUInt16();
                        string method = evt.message.ReadString();
                        // Resolves the caller by network ID. A subject that is not a PlayerEntity
                        // becomes null and the call is skipped.
                        PlayerEntity caller = ENet.i.GetNetworkSubject(callerID) as PlayerEntity;
                        Placeable placeable = world.placeableLayer.GetPlaceable(new Point(x, y));
                        if (caller != null && placeable != null) {
                            placeable.OnConversationInvoke(caller, method);
                        }
                        break;
                    }
                    
                    case WorldChunkMessage.DamagePlaceable:
                    {
                        x = evt.message.ReadByte() + sectorX;
                        y = evt.message.ReadByte() + sectorY;
                        
                        Placeable placeable = world.placeableLayer.GetPlaceable(new Point(x, y));
                        
                        // Leaving the remaining fields unread does no harm here, because nothing
                        // else is read from this message after the switch.
                        if (placeable == null) break;
                        
                        DamageType damageType = (DamageType)evt.message.ReadByte ();
                        int amount = evt.message.ReadInt32 ();
                        EoSEntity ps = ENet.i.GetNetworkSubject (evt.message.ReadUInt16 ()) as EoSEntity;
                        
                        placeable.receiveDamage (damageType, amount, ps, false);
                        break;
                    }
                    
                    case WorldChunkMessage.RepairPlaceable:
                    {
                        x = evt.message.ReadByte() + sectorX;
                        y = evt.message.ReadByte() + sectorY;
                        
                        Placeable placeable = world.placeableLayer.GetPlaceable(new Point(x, y));
                        int health = evt.message.ReadInt32 ();
                        EoSEntity ps = ENet.i.GetNetworkSubject (evt.message.ReadUInt16 ()) as EoSEntity;

                        if (placeable != null) {
                            placeable.receiveRepair (health, ps, false);
                        }
                        break;
                    }
                        
                    case WorldChunkMessage.DamageTile:
                    {
                        x = evt.message.ReadByte () + sectorX;
                        y = evt.message.ReadByte () + sectorY;
                        bool foreground = evt.message.ReadBoolean ();
                        bool spawnResources = evt.message.ReadBoolean ();
                        evt.message.ReadPadBits ();

                        TileDamageType damageType = (TileDamageType)evt.message.ReadByte();
                        // Reads back the ushort amount from DamageTile's writer.
                        int amount = evt.message.ReadUInt16 ();
                        world.DoDamageTile (foreground, damageType, spawnResources, amount, x, y, false, true);
                        break;
                    }

                    case WorldChunkMessage.DigTile:
                    {
                        x = evt.message.ReadByte () + sectorX;
                        y = evt.message.ReadByte () + sectorY;
                        bool foreground = evt.message.ReadBoolean ();
                        bool spawnResources = evt.message.ReadBoolean ();
                        evt.message.ReadPadBits ();
                        world.Dig (foreground, spawnResources, x, y, true, false);
                        break;
                    }

                    case WorldChunkMessage.FillTile:
                    {
                        x = evt.message.ReadByte () + sectorX;
                        y = evt.message.ReadByte () + sectorY;
                        bool foreground = evt.message.ReadBoolean ();
                        evt.message.ReadPadBits ();
                        TerrainType type = (TerrainType)evt.message.ReadByte ();
                        world.Fill (foreground, x, y, type, true);
                        break;
                    }

                    case WorldChunkMessage.DisableTile:
                    {
                        x = evt.message.ReadByte () + sectorX;
                        y = evt.message.ReadByte () + sectorY;
                        bool disabled = evt.message.ReadBoolean ();
                        evt.message.ReadPadBits ();
                        world.SetDisabled (x, y, disabled, false);
                        break;
                    }

                    case WorldChunkMessage.RepairTile:
                    {
                        x = evt.message.ReadByte () + sectorX;
                        y = evt.message.ReadByte () + sectorY;
                        // One byte, matching RepairTile's writer.
                        int amount = evt.message.ReadByte ();
                        world.DoRepairTile (x, y, amount, false);
                        break;
                    }
                        
                    default:
                        break;
                }
                break;
            #endregion
            default:
                break;
        }
    }
    
    public void OnDisconnected ()
    {   
    }
    
    
}
