// Replacement for the Lidgren.Network library (NetBuffer: a bit stream, least significant bit first, that the game writes and reads in the same order).
using System;
using System.Text;

namespace Lidgren.Network
{
	public class NetBuffer
	{
		internal byte[] data;
		int bitLength;
		long position;

		internal NetBuffer(int capacity = 16) { data = new byte[Math.Max(capacity, 1)]; }
		internal NetBuffer(byte[] bytes, int bits) { data = bytes; bitLength = bits; }

		/// <summary>
		/// Read only here; Lidgren's setter also resizes the buffer.
		/// </summary>
		public int LengthBits { get { return bitLength; } }
		public int LengthBytes { get { return (bitLength + 7) >> 3; } }
		public long Position { get { return position; } set { position = value; } }
		public int PositionInBytes { get { return (int)(position >> 3); } }

		void Ensure(int bits)
		{
			int bytes = (bits + 7) >> 3;
			if (bytes > data.Length) Array.Resize(ref data, Math.Max(bytes, data.Length * 2));
		}

		void WriteBits(ulong value, int count)
		{
			Ensure(bitLength + count);
			for (int i = 0; i < count; i++, bitLength++)
				if (((value >> i) & 1) != 0) data[bitLength >> 3] |= (byte)(1 << (bitLength & 7));
		}

		ulong ReadBits(int count)
		{
			if (position + count > bitLength) throw new IndexOutOfRangeException("Trying to read past the buffer size");
			ulong value = 0;
			for (int i = 0; i < count; i++, position++)
				if (((data[position >> 3] >> (int)(position & 7)) & 1) != 0) value |= 1UL << i;
			return value;
		}

		public void Write(bool value) { WriteBits(value ? 1UL : 0UL, 1); }
		public void Write(byte value) { WriteBits(value, 8); }
		public void Write(sbyte value) { WriteBits((byte)value, 8); }
		public void Write(short value) { WriteBits((ushort)value, 16); }
		public void Write(ushort value) { WriteBits(value, 16); }
		public void Write(int value) { WriteBits((uint)value, 32); }
		public void Write(uint value) { WriteBits(value, 32); }
		public void Write(long value) { WriteBits((ulong)value, 64); }
		public void Write(ulong value) { WriteBits(value, 64); }
		public void Write(float value) { WriteBits(BitConverter.SingleToUInt32Bits(value), 32); }
		public void Write(double value) { WriteBits(BitConverter.DoubleToUInt64Bits(value), 64); }
		public void Write(byte[] source) { Write(source, source.Length, 0); }
		public void Write(NetBuffer buffer) { Write(buffer.data, buffer.LengthBytes, buffer.bitLength); }

		void Write(byte[] source, int bytes, int bits)
		{
			if (bits == 0) bits = bytes * 8;
			if ((bitLength & 7) == 0)
			{
				Ensure(bitLength + bits);
				Buffer.BlockCopy(source, 0, data, bitLength >> 3, bytes);
				bitLength += bits;
				return;
			}
			for (int i = 0; bits > 0; i++, bits -= 8) WriteBits(source[i], Math.Min(8, bits));
		}

		public void Write(string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
			WriteVariableUInt32((uint)bytes.Length);
			Write(bytes);
		}

		void WriteVariableUInt32(uint value)
		{
			for (; value >= 0x80; value >>= 7) Write((byte)(value | 0x80));
			Write((byte)value);
		}

		uint ReadVariableUInt32()
		{
			uint value = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = ReadByte();
				value |= (uint)(b & 0x7f) << shift;
				if (b < 0x80) return value;
			}
		}

		public void WriteVariableInt32(int value) { WriteVariableUInt32((uint)((value << 1) ^ (value >> 31))); }
		public int ReadVariableInt32() { uint v = ReadVariableUInt32(); return (int)(v >> 1) ^ -(int)(v & 1); }

		public void WritePadBits() { bitLength = (bitLength + 7) & ~7; Ensure(bitLength); }
		public void ReadPadBits() { position = (position + 7) & ~7; }

		public bool ReadBoolean() { return ReadBits(1) != 0; }
		public byte ReadByte() { return (byte)ReadBits(8); }
		public short ReadInt16() { return (short)ReadBits(16); }
		public ushort ReadUInt16() { return (ushort)ReadBits(16); }
		public int ReadInt32() { return (int)ReadBits(32); }
		public uint ReadUInt32() { return (uint)ReadBits(32); }
		public long ReadInt64() { return (long)ReadBits(64); }
		public ulong ReadUInt64() { return ReadBits(64); }
		public float ReadSingle() { return BitConverter.UInt32BitsToSingle((uint)ReadBits(32)); }
		public float ReadFloat() { return ReadSingle(); }
		public double ReadDouble() { return BitConverter.UInt64BitsToDouble(ReadBits(64)); }

		public byte[] ReadBytes(int count)
		{
			if (position + count * 8L > bitLength) throw new IndexOutOfRangeException("Trying to read past the buffer size");
			byte[] result = new byte[count];
			if ((position & 7) == 0) { Buffer.BlockCopy(data, (int)(position >> 3), result, 0, count); position += count * 8L; }
			else for (int i = 0; i < count; i++) result[i] = ReadByte();
			return result;
		}

		public string ReadString()
		{
			return Encoding.UTF8.GetString(ReadBytes((int)ReadVariableUInt32()));
		}
	}
}
