/*
 * Keeps a string-keyed bag of loosely typed values and moves it over the network with Send and
 * Receive on Lidgren messages, and to and from binary streams with Flush and Load. Each entry is
 * written as its key, then a CustomDataType byte chosen by enumFromType, then a payload for that
 * type. The readers switch on that byte to pick the matching read. Receive and NewLoad keep any
 * value already stored under a key: they consume the incoming payload but put the old value back.
 * The static OLD_VERSION flag picks the stream layout for every Load call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Jurassic.Library;


using Lidgren.Network;

/// <summary>
/// These numbers are written as a single byte on every path, so they must stay stable and below
/// 256. Unknown marks an entry that carries no payload.
/// </summary>
public enum CustomDataType
{
    Unknown = 0, Byte = 1, Short = 2, UShort = 3, Int = 4, UInt = 5, Float = 6, Double = 7, 
    Long = 8, String = 9, Boolean = 10, Item = 11, Point = 12, PointArray = 13, ByteArray = 14
}

public class CustomData
{
    /// <summary>
    /// Flush writes this as the leading ushort of a stream. NewLoad reads that ushort but does not
    /// act on it.
    /// </summary>
    const ushort CURRENT_VERSION = 0;

    /// <summary>
    /// This field is public, so callers can bypass add and set. Any value whose exact type is not
    /// listed in enumFromType is written as Unknown with no payload and does not survive a round
    /// trip.
    /// </summary>
    public Dictionary<string, object> _data = new Dictionary<string, object>();

    public CustomData() {}

    public CustomData(CustomData source)
    {
        // The pairs are copied into a new dictionary, so adding or removing keys on one copy
        // leaves the other alone. Reference values such as Item, Point[] and byte[] are the same
        // objects in both copies.
        _data = source._data.ToDictionary(entry => entry.Key, entry => entry.Value);
    }

    /// <summary>
    /// Because this flag is static, it switches Load between OldLoad and NewLoad for every instance
    /// at once.
    /// </summary>
    public static bool OLD_VERSION = false;

    // keys SkiffPad keeps its dungeon in
    public const string DungeonID = "DungeonID", DungeonUUID = "DungeonUUID", Lifetime = "Lifetime";

    /// <summary>
    /// Succeeds only when the key exists, the value is non-null and its runtime type is exactly T.
    /// For example, an int stored under a key makes get&lt;long&gt; return false, and a derived
    /// type does not match its base. On any failure val is default(T).
    /// </summary>
    public bool get<T> (string key, out T val)
    {
        val = default (T);
        if (!_data.ContainsKey(key))
            return false;

        object data = _data[key];
        if (data == null)
            return false;

        if (data.GetType() != typeof(T))
            return false;

        val = (T)data;
        return true;
    }

    /// <summary>
    /// Returns false and leaves the old value in place when the key is already present.
    /// </summary>
    public bool add (string key, object value)
    {
        if (_data.ContainsKey(key))
            return false;
        _data.Add(key, value);
        return true;
    }

    /// <summary>
    /// Inserts or overwrites, so it returns true in every case.
    /// </summary>
    public bool set (string key, object value)
    {
        if (!_data.ContainsKey(key))
            return add(key, value);
        _data[key] = value;
        return true;
    }

    public void empty()
    {
        _data.Clear();
    }

    public bool contains(string key)
    {
        return _data.ContainsKey(key);
    }

    /// <summary>
    /// Builds one line per entry; for example, Lifetime holding 30 gives "Lifetime is 30". A null
    /// value prints nothing after "is ".
    /// </summary>
    public string dump ()
    {
        string str = string.Empty;
        foreach (KeyValuePair<string, object> kvp in _data)
        {
            str += kvp.Key + " is " + kvp.Value + '\n';
        }
        return str;
    }

    /// <summary>
    /// Reads the layout Send writes: a ushort entry count, then for each entry the key, the type
    /// byte and the payload. When a key is already present, its payload is still read so the
    /// message position stays correct, but the stored value wins.
    /// </summary>
    public void Receive(NetIncomingMessage reader)
    {
        int count = reader.ReadUInt16();
        for (int i = 0; i < count; i++)
        {
            string key = reader.ReadString();
            CustomDataType type = (CustomDataType)reader.ReadByte();
            object existing;
            bool hadKey = _data.TryGetValue(key, out existing);
            if (hadKey)
                _data.Remove(key); // we can't add twice to a dictionary; the stored value is put back below
            switch(type)
            {
                case CustomDataType.Byte: _data.Add(key, reader.ReadByte()); break;
                case CustomDataType.Short: _data.Add(key, reader.ReadInt16()); break;
                case CustomDataType.UShort: _data.Add(key, reader.ReadUInt16()); break;
                case CustomDataType.Int: _data.Add(key, reader.ReadInt32()); break;
                case CustomDataType.UInt: _data.Add(key, reader.ReadUInt32()); break;
                case CustomDataType.Float: _data.Add(key, reader.ReadSingle()); break;
                case CustomDataType.Double: _data.Add(key, reader.ReadDouble()); break;
                case CustomDataType.Long: _data.Add(key, reader.ReadInt64()); break;
                case CustomDataType.String: _data.Add(key, reader.ReadString()); break;
                // Send writes pad bits after a bool so the next field starts on a byte boundary.
                // Skipping them here keeps both sides aligned.
                case CustomDataType.Boolean: _data.Add(key, reader.ReadBoolean()); reader.ReadPadBits(); break;
                case CustomDataType.Item:
                    Item itm = new Item();
                    itm.Receive(reader);
                    _data.Add(key, itm);
                    break;
                case CustomDataType.Point: _data.Add(key, new Point(reader.ReadInt32(), reader.ReadInt32())); break;
                case CustomDataType.PointArray:
                    int count2 = reader.ReadInt32();
                    // Each point is two Int32s, 64 bits. A count of 10 needs 640 unread bits, and
                    // a negative or larger count stops reading the rest of the message before
                    // anything is allocated.
                    if (!FitsInMessage(reader, count2, 64))
                        return;
                    Point[] points = new Point[count2];
                    for (int j = 0; j < count2; j++)
                    {
                        points[j] = new Point(reader.ReadInt32(), reader.ReadInt32());
                    }
                    _data.Add(key, points);
                    break;
                case CustomDataType.ByteArray:
                    uint len = reader.ReadUInt32();
                    // Each byte takes 8 bits, so len must not exceed the unread bits divided by 8.
                    if (!FitsInMessage(reader, len, 8))
                        return;
                    byte[] array = reader.ReadBytes((int)len);
                    _data.Add(key, array);
                    break;
                // Unknown and unlisted types carry no payload, so nothing is read here and a key
                // that was not already present stays absent.
                default: break;
            }
            if (hadKey)
                _data[key] = existing;
        }
    }

    /// <summary>
    /// Compares the bits the array would need against the bits left between the read position and
    /// the end of the message. Because count is a long, multiplying an int or uint count by 64
    /// cannot overflow.
    /// </summary>
    private static bool FitsInMessage(NetIncomingMessage reader, long count, int bitsPerElement)
    {
        return count >= 0 && count * bitsPerElement <= (long)reader.LengthBits - (long)reader.Position;
    }

    /// <summary>
    /// Both branches read from the current stream position without checking the layout, so the
    /// caller must set OLD_VERSION to match the stream.
    /// </summary>
    public void Load(BinaryReader reader)
    {
        if (OLD_VERSION)
            OldLoad(reader);
        else
            NewLoad(reader);
    }

    /// <summary>
    /// This layout has a single-byte entry count and no version prefix. Booleans have no padding
    /// because a BinaryReader is already byte-aligned.
    /// </summary>
    public void OldLoad (BinaryReader reader)
    {
        int count = reader.ReadByte();
        for (int i = 0; i < count; i++)
        {
            string key = reader.ReadString();
            CustomDataType type = (CustomDataType)reader.ReadByte();
            if (_data.ContainsKey(key))
                continue;
            switch(type)
            {
                case CustomDataType.Byte: _data.Add(key, reader.ReadByte()); break;
                case CustomDataType.Short: _data.Add(key, reader.ReadInt16()); break;
                case CustomDataType.UShort: _data.Add(key, reader.ReadUInt16()); break;
                case CustomDataType.Int: _data.Add(key, reader.ReadInt32()); break;
                case CustomDataType.UInt: _data.Add(key, reader.ReadUInt32()); break;
                case CustomDataType.Float: _data.Add(key, reader.ReadSingle()); break;
                case CustomDataType.Double: _data.Add(key, reader.ReadDouble()); break;
                case CustomDataType.Long: _data.Add(key, reader.ReadInt64()); break;
                case CustomDataType.String: _data.Add(key, reader.ReadString()); break;
                case CustomDataType.Boolean: _data.Add(key, reader.ReadBoolean()); break;
                case CustomDataType.Item:
                    Item itm = new Item();
                    itm.Load(reader);
                    _data.Add(key, itm);
                    break;
                case CustomDataType.Point: _data.Add(key, new Point(reader.ReadInt32(), reader.ReadInt32())); break;
                case CustomDataType.PointArray:
                    int count2 = reader.ReadInt32();
                    Point[] points = new Point[count2];
                    for (int j = 0; j < count2; j++)
                    {
                        points[j] = new Point(reader.ReadInt32(), reader.ReadInt32());
                    }
                    _data.Add(key, points);
                    break;
                case CustomDataType.ByteArray:
                    uint len = reader.ReadUInt32();
                    byte[] array = reader.ReadBytes((int)len);
                    _data.Add(key, array);
                    break;
                default: break;
            }
        }
    }

    /// <summary>
    /// Reads the layout Flush writes: a ushort version, a ushort count, then the same key, type and
    /// payload entries as Send, but with no pad bits after booleans. As in Receive, existing keys
    /// keep their value.
    /// </summary>
    public void NewLoad (BinaryReader reader)
    {
        reader.ReadUInt16(); // no version check
        
        int count = reader.ReadUInt16();
        for (int i = 0; i < count; i++)
        {
            string key = reader.ReadString();
            CustomDataType type = (CustomDataType)reader.ReadByte();
            object existing;
            bool hadKey = _data.TryGetValue(key, out existing);
            if (hadKey)
                _data.Remove(key);
            switch(type)
            {
                case CustomDataType.Byte: _data.Add(key, reader.ReadByte()); break;
                case CustomDataType.Short: _data.Add(key, reader.ReadInt16()); break;
                case CustomDataType.UShort: _data.Add(key, reader.ReadUInt16()); break;
                case CustomDataType.Int: _data.Add(key, reader.ReadInt32()); break;
                case CustomDataType.UInt: _data.Add(key, reader.ReadUInt32()); break;
                case CustomDataType.Float: _data.Add(key, reader.ReadSingle()); break;
                case CustomDataType.Double: _data.Add(key, reader.ReadDouble()); break;
                case CustomDataType.Long: _data.Add(key, reader.ReadInt64()); break;
                case CustomDataType.String: _data.Add(key, reader.ReadString()); break;
                case CustomDataType.Boolean: _data.Add(key, reader.ReadBoolean()); break;
                case CustomDataType.Item:
                    Item itm = new Item();
                    itm.Load(reader);
                    _data.Add(key, itm);
                    break;
                case CustomDataType.Point: _data.Add(key, new Point(reader.ReadInt32(), reader.ReadInt32())); break;
                case CustomDataType.PointArray:
                    int count2 = reader.ReadInt32();
                    Point[] points = new Point[count2];
                    for (int j = 0; j < count2; j++)
                    {
                        points[j] = new Point(reader.ReadInt32(), reader.ReadInt32());
                    }
                    _data.Add(key, points);
                    break;
                case CustomDataType.ByteArray:
                    uint len = reader.ReadUInt32();
                    byte[] array = reader.ReadBytes((int)len);
                    _data.Add(key, array);
                    break;
                default: break;
            }
            if (hadKey)
                _data[key] = existing;
        }
    }

    /// <summary>
    /// Matches the exact runtime type only. Classes derived from Item and any type not listed map
    /// to Unknown, which Send and Flush write with no payload.
    /// </summary>
    public static CustomDataType enumFromType (Type type)
    {
        if (type == typeof(byte))
            return CustomDataType.Byte;
        else if (type == typeof(short))
            return CustomDataType.Short;
        else if (type == typeof(ushort))
            return CustomDataType.UShort;
        else if (type == typeof(float))
            return CustomDataType.Float;
        else if (type == typeof(int))
            return CustomDataType.Int;
        else if (type == typeof(uint))
            return CustomDataType.UInt;
        else if (type == typeof(double))
            return CustomDataType.Double;
        else if (type == typeof(long))
            return CustomDataType.Long;
        else if (type == typeof(string))
            return CustomDataType.String;
        else if (type == typeof(bool))
            return CustomDataType.Boolean;
        else if (type == typeof(Item))
            return CustomDataType.Item;
        else if (type == typeof(Point))
            return CustomDataType.Point;
        else if (type == typeof(Point[]))
            return CustomDataType.PointArray;
        else if (type == typeof(byte[]))
            return CustomDataType.ByteArray;
        // Send and Flush write Unknown as the type byte alone, and the readers' default case then
        // reads nothing for it.
        return CustomDataType.Unknown;
    }

    /// <summary>
    /// Writes the entry count as a ushort, then the key, type byte and payload for each entry. A
    /// null value is sent as Unknown with no payload, and the receiver drops it unless it already
    /// holds that key.
    /// </summary>
    public void Send(NetOutgoingMessage writer)
    {   
        writer.Write((ushort)_data.Count);
        foreach (string key in _data.Keys)
        {
            object value = _data[key];
            writer.Write(key);
            CustomDataType type = value == null ? CustomDataType.Unknown : enumFromType(value.GetType());
            writer.Write((byte)type);
            switch(type)
            {
                case CustomDataType.Byte: writer.Write((byte)value); break;
                case CustomDataType.Short: writer.Write((short)value); break;
                case CustomDataType.UShort: writer.Write((ushort)value); break;
                case CustomDataType.Int: writer.Write((int)value); break;
                case CustomDataType.UInt: writer.Write((uint)value); break;
                case CustomDataType.Float: writer.Write((float)value); break;
                case CustomDataType.Double: writer.Write((double)value); break;
                case CustomDataType.Long: writer.Write((long)value); break;
                case CustomDataType.String: writer.Write((string)value); break;
                // A bool takes a single bit, so the pad bits realign the message to a byte;
                // Receive matches them with ReadPadBits.
                case CustomDataType.Boolean: writer.Write((bool)value); writer.WritePadBits(); break;
                case CustomDataType.Item:
                    Item itm = (Item)value;
                    itm.Send(writer);
                    break;
                case CustomDataType.Point:
                    Point pntValue = (Point)value;
                    writer.Write(pntValue.x);
                    writer.Write(pntValue.y);
                    break;
                case CustomDataType.PointArray:
                    Point[] pntArr = (Point[])value;
                    // The point count is written as an Int32 and read back with ReadInt32. The
                    // ByteArray length below uses UInt32 on both sides instead.
                    writer.Write(pntArr.Length);
                    for (int i = 0; i < pntArr.Length; i++)
                    {
                        writer.Write(pntArr[i].x);
                        writer.Write(pntArr[i].y);
                    }
                    break;
                case CustomDataType.ByteArray:
                    byte[] byteArrValue = (byte[])value;
                    writer.Write((uint)byteArrValue.Length);
                    writer.Write(byteArrValue);
                    break;
                default: break;
            }
        }
    }

    /// <summary>
    /// Mirrors NewLoad: the version ushort comes first, then the same entry layout, so any change
    /// to one side must be made to the other.
    /// </summary>
    public void Flush (BinaryWriter writer)
    {

        writer.Write((ushort)CURRENT_VERSION); // no version check
        writer.Write((ushort)_data.Count);
        foreach (string key in _data.Keys)
        {
            object value = _data[key];
            writer.Write(key);
            // Handles null the same way as Send: it becomes Unknown with no payload, and NewLoad
            // then skips it.
            CustomDataType type = value == null ? CustomDataType.Unknown : enumFromType(value.GetType());
            writer.Write((byte)type);
            switch(type)
            {
                case CustomDataType.Byte: writer.Write((byte)value); break;
                case CustomDataType.Short: writer.Write((short)value); break;
                case CustomDataType.UShort: writer.Write((ushort)value); break;
                case CustomDataType.Int: writer.Write((int)value); break;
                case CustomDataType.UInt: writer.Write((uint)value); break;
                case CustomDataType.Float: writer.Write((float)value); break;
                case CustomDataType.Double: writer.Write((double)value); break;
                case CustomDataType.Long: writer.Write((long)value); break;
                case CustomDataType.String: writer.Write((string)value); break;
                case CustomDataType.Boolean: writer.Write((bool)value); break;
                case CustomDataType.Item:
                    Item itm = (Item)value;
                    itm.Flush(writer);
                    break;
                case CustomDataType.Point:
                    Point pntValue = (Point)value;
                    writer.Write(pntValue.x);
                    writer.Write(pntValue.y);
                    break;
                case CustomDataType.PointArray:
                    Point[] pntArr = (Point[])value;
                    writer.Write(pntArr.Length);
                    for (int i = 0; i < pntArr.Length; i++)
                    {
                        writer.Write(pntArr[i].x);
                        writer.Write(pntArr[i].y);
                    }
                    break;
                case CustomDataType.ByteArray:
                    byte[] byteArrValue = (byte[])value;
                    writer.Write((uint)byteArrValue.Length);
                    writer.Write(byteArrValue);
                    break;
                default: break;
            }
        }
    }
}
