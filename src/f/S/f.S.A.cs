using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using f.A;

namespace f.S 
{
	/// <summary>
	/// Decrypts strings by id from an embedded resource and caches the results.
	/// </summary>
	internal static class A
	{
		/// <summary>
		/// Open-addressing table keyed by int id with linear probing; its size is always a power of
		/// two, so id &amp; (size - 1) is a valid slot.
		/// </summary>
		internal sealed class StringTable
		{
			public StringTable()
			{
				entries = new Entry[16];
			}
			/// <summary>
			/// Size is the smallest power of two from 16 up that reaches twice the capacity;
			/// capacity 20 gives 40, so 64. If shifting overflows to negative, 16 is used.
			/// </summary>
			public StringTable(int capacity)
			{
				int size = 16;
				capacity <<= 1;
				for (; size < capacity &&
					size > 0; size <<= 1) { }
				if (size < 0)
					size = 16;
				entries = new Entry[size];
			}
			public int Count { get { return count; } }
			private void Grow()
			{
				Entry[] oldEntries = entries;
				int oldSize = oldEntries.Length;
				int newSize = oldSize <<1;
				// At int overflow the table stops growing.
				if (newSize <= 0)
					return;
				Entry[] newEntries = new Entry[newSize];
				int newCount = 0;
				for( int index = 0; index < oldSize;
					index++)
				{
					string text = oldEntries[index].Text;
                    if (text != null)
					{
						int id = oldEntries[index].Id,
							slot = id & newSize -1;
						for(;;)
						{
							if(newEntries[slot].Text == null)
							{
								newEntries[slot].Text = text;
								newEntries[slot].Id = id;
								newCount++;
                                break;
							}
							slot++;
							if (slot >= newSize) slot = 0;
						}
					}
				}
				entries = newEntries;
				count = newCount;
			}
			public string this[int id]
			{
				get
				{
					Entry[] table = entries;
					int size = table.Length;
					int slot = id &
						(size -1);
					string result = null;
					for(;;)
					{
						// An empty slot has Id 0 and null Text, so a miss for id 0 still yields
						// null.
						if (table[
							slot].Id == id)
						{
							result = table[
								slot].Text;
							break;
						}
						if (table[
							slot].Text == null)
							break;
						slot++;
						if (slot >= size)
							slot = 0;
					}
					return result;
				}
				set
				{
					Entry[] table = entries;
					int size = table.Length;
					int limit = size >> 1;
					int slot = id & (size - 1);
					for(;;)
					{
						int slotId = table[slot].Id;
						bool isEmpty = table[slot].Text == null;
						if (slotId == id || isEmpty)
						{
							table[slot].Text = value;
							if (isEmpty)
							{
								table[slot].Id = id;
								count++;
								// Keeping count at most half the size means an empty slot always
								// exists, so both probe loops end.
								if (count > limit)
									Grow();
							}
							return;
						}
						slot++;
						if (slot >= size)
							slot = 0;
					}
				}
			}

			private Entry[] entries;
			private int count;

			private struct Entry
			{
				public int Id;
				public string Text;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string jn(int id)
		{
			int seed = 1184467056;
			int seed2 = seed + 144504410;
			// One lock serializes the cache, the stream position and all static key state.
			lock(strings)
			{
				// The loop repeats only when a block redirects to another id.
				for(;;)
				{
					string cached = strings[id];
					if(cached != null)
						return cached;
					int key;
					if (reader == null)
					{
						Assembly executing = Assembly.GetExecutingAssembly();
						state |= (seed ^ -159671352) + seed2;
						StringBuilder name = new StringBuilder();
						int chunk = 681842275 + seed - seed2;
						name.Append((char)(chunk >> 16)).Append((char)chunk);
						chunk = -1244272837 - seed ^ seed2;
						name.Append((char)chunk).Append((char)(chunk >> 16));
						chunk = seed + -1975904054 + seed2;
						name.Append((char)chunk).Append((char)(chunk >> 16));
						chunk = -1244453054 - seed - seed2;
						name.Append((char)chunk).Append((char)(chunk >> 16));
						chunk = (-1773459151 ^ seed) + seed2;
						name.Append((char)chunk).Append((char)(chunk >> 16));
						chunk = seed + 144496218 ^ seed2;
						name.Append((char)chunk);
						Stream stream = executing.GetManifestResourceStream(name.ToString());
						int skip = 1;
						StackTrace trace = new StackTrace(skip, false);
						state ^= -144497940 - seed + seed2 | skip;
						skip--;
						StackFrame frame = trace.GetFrame(skip);
						MethodBase method = frame == null ? null : frame.GetMethod();
						state ^= skip + ((seed ^ 162527034) - seed2);
						Type callerType = method == null ? null : method.DeclaringType;
						if (frame == null)
							state ^= -1781616919 - seed ^ seed2;
						bool suspicious = callerType == typeof(RuntimeMethodHandle);
						state ^= 1781528934 + seed + seed2;
						if (!suspicious)
						{
							suspicious = callerType == null;
							if (suspicious)
								state ^= seed ^ 162311721 ^ seed2;
						}
						if (suspicious == (trace != null))
							state = 32 ^ state;
						state ^= 144510912 + seed - seed2 | 1 + skip;
						reader = new BlockReader(stream);
						// A non-zero length means one key shared by all blocks. Otherwise a fixed
						// per-block key length follows, where -1 means each block stores its own
						// length.
						short sharedKeyLength = (short)(reader.ReadInt16() ^
							(short)(-(seed ^ -162511581 ^ seed2) - 2));
						if (sharedKeyLength == 0)
							fixedKeyLength = (short)(reader.ReadInt16() ^
								(short)(1 - (-1781560963 - seed - seed2)));
						else
							sharedKey = reader.ReadBytes(sharedKeyLength);
						AssemblyName assemblyName;
						try
						{
							assemblyName = executing.GetName();
						}
						catch
						{
							assemblyName = new AssemblyName(executing.FullName);
						}
						publicKeyToken = assemblyName.GetPublicKeyToken();
						if (publicKeyToken != null && publicKeyToken.Length == 0)
							publicKeyToken = null;
						// callerCheck, set by the static constructor, is consumed once and reset,
						// so it feeds only this first derivation.
						key = callerCheck;
						callerCheck = 0;
						key ^= -1854379033 + seed + seed2;
						// A 0 from C.A, when its caller check fails, yields a different key.
						long hash = f.A.C.A();
						key ^= (int)(uint)hash;
						key ^= -936847626 - seed - seed2;
						key ^= seed + -1982374518 + seed2;
						key ^= -1780813716 - seed - seed2 + (1 - (-162527115 ^ seed | seed2));
						key ^= -(-208539981 - seed ^ seed2) - 2;
						streamKey = key;
						state = state & seed + 412939724 - seed2 ^ (-1781535554 - seed ^ seed2);
						if (((int)callerFlags & (-(1781528756 + seed | seed2) - 2)) == 0)
							state = seed ^ 162487552 ^ seed2;
					}
					else
					{
						key = streamKey;
					}
					// In this state a fixed three-character string is returned and nothing is
					// read.
					if (state == seed + 144548372 - seed2)
					{
						char[] marker = new char[3];
						marker[0] = (char)(-144504322 - seed + seed2);
						marker[1] = '0';
						marker[2] = (char)(144504354 + seed ^ seed2);
						return new string(marker);
					}
					int position = id ^ (1803403608 ^ seed) + seed2 ^ key;
					position ^= seed + -416566362 ^ seed2;
					// The position comes from id and key, so the resource stream must be seekable.
					reader.BaseStream.Position = position;
					byte[] blockKey;
					if (sharedKey != null)
					{
						blockKey = sharedKey;
					}
					else
					{
						short keyLength;
						if (fixedKeyLength == -1)
							keyLength = (short)(reader.ReadInt16() ^ -1781539067 - seed - seed2 ^ position);
						else
							keyLength = fixedKeyLength;
						if (keyLength == 0)
						{
							blockKey = null;
						}
						else
						{
							blockKey = reader.ReadBytes(keyLength);
							// Per-block keys are XORed with streamKey's four bytes in turn, lowest
							// first.
							for (int index = 0; index != blockKey.Length; index++)
								blockKey[index] ^= (byte)(streamKey >> ((3 & index) << 3));
						}
					}
					int header = reader.ReadInt32() ^ position ^
						(-((738488280 ^ seed) + seed2) - 3) ^ key;
					// A redirect block holds a 4-byte id in shuffled byte order, and lookup
					// restarts with it, so a chain of redirects must end at a data block.
					if (header == (1781528772 + seed | seed2))
					{
						byte[] redirect = reader.ReadBytes(4);
						id = 1334079281 ^ seed ^ seed2 ^ key;
						id = (redirect[2] |
							redirect[3] << 16 |
							redirect[0] << 8 |
							redirect[1] << 24) ^ -id;
						continue;
					}
					bool noIntern = (header & -2002979238 + seed - seed2) != 0;
					bool compressed = (header & 392366502 - seed + seed2) != 0;
					bool narrow = (header & seed + 1218246234 - seed2) != 0;
					// Masking off the flag bits leaves the block's byte count.
					header &= (seed ^ -2041575099) + seed2;
					byte[] decrypted = f.S.B.StringDecoder.Decode(blockKey, reader.ReadBytes(header));
					if ((publicKeyToken != null) == (state == -1779920960 - seed - seed2))
					{
						for (int index = 0; index < header; index++)
						{
							// 7 & index cycles over the first eight token bytes, each rotated left
							// by 3.
							byte rotated = publicKeyToken[7 & index];
							rotated = (byte)(rotated << 3 | rotated >> 5);
							decrypted[index] = (byte)(decrypted[index] ^ rotated);
						}
					}
					int check = state - 12;
					int length;
					byte[] plain;
					if (!compressed)
					{
						length = header;
						plain = decrypted;
					}
					else
					{
						// A compressed block starts with its unpacked length in shuffled byte
						// order; packed data begins at offset 4.
						length = decrypted[2] |
							decrypted[0] << 16 |
							decrypted[3] << 8 |
							decrypted[1] << 24;
						plain = new byte[length];
						Decompress(decrypted, 4, plain);
					}
					string result;
					// Narrow text stores one byte per char; otherwise bytes are UTF-16
					// little-endian.
					if (narrow && check == 1783136576 + seed + seed2)
					{
						char[] chars = new char[length];
						for (int index = 0; index < length; index++)
							chars[index] = (char)plain[index];
						result = new string(chars);
					}
					else
					{
						result = Encoding.Unicode.GetString(plain, 0, plain.Length);
					}
					check += (162526917 ^ seed ^ seed2) + (check & 3) << 5;
					if (check != seed + 1783140704 + seed2)
					{
						int number = header + id ^ (seed ^ 165495090) - seed2 ^
							check & -144503117 - seed + seed2;
						StringBuilder format = new StringBuilder();
						int formatChar = 162526946 ^ seed ^ seed2;
						format.Append((char)(byte)formatChar);
						result = number.ToString(format.ToString());
					}
					// Strings flagged not to intern are never cached and are decrypted on every
					// call.
					if (!noIntern)
					{
						result = string.Intern(result);
						strings[id] = result;
						// Once the cache reaches a set size, the stream and key material are
						// released.
						if (strings.Count == 1781533097 + seed + seed2)
						{
							reader.Close();
							reader = null;
							publicKeyToken = null;
							sharedKey = null;
						}
					}
					return result;
				}
			}
		}

		private static CallerFlags callerFlags;

		private static byte[] publicKeyToken;

		private static int callerCheck;

		private static byte[] sharedKey;

		private static short fixedKeyLength;

		private static StringTable strings;

		private static int state;

		private static BlockReader reader;

		private static int streamKey;

		/// <summary>
		/// Each flag byte governs the next eight items. A set bit means a 2-byte back reference:
		/// top 6 bits give length plus 3 and low 10 bits give distance, so 0x0C 0x05 copies 6 bytes
		/// from 5 back. A clear bit means one literal byte.
		/// </summary>
		private static void Decompress(byte[] source,
			int sourceIndex, byte[] target)
		{
			int targetIndex, copyLength, mask = 128,
				flags = 0, targetLength = target.Length, copyIndex;
			targetIndex = 0;
			while (targetIndex < targetLength)
			{
				// mask starts at 128, so the first pass shifts it to 256 and loads the first flag
				// byte.
				if ((mask <<= 1) == 256)
				{
					mask = 1;
					flags =
						source[sourceIndex++];
				}
				if ((flags & mask) != 0)
				{
					copyLength =
						(source[sourceIndex] >> 2) + 3;
					int distance = ((source[
						sourceIndex] << 8) |
						source[
						sourceIndex + 1]) & 1023;
					sourceIndex += 2;
					copyIndex = targetIndex - distance;
					// A reference before the output start ends decoding, leaving the remaining
					// bytes zero.
					if (copyIndex < 0)
						return;
					// Copying one byte at a time lets a distance shorter than the length repeat
					// recent output.
					for (; --copyLength >= 0 &&
						targetIndex < targetLength;
						target[targetIndex++] =
						target[copyIndex++]) { }
				}
				else
					target[targetIndex++] =
						source[sourceIndex++];
			}
		}


		 [MethodImpl(MethodImplOptions.NoInlining)]
		static A()
		{
			int seed = 1889168079;
			int offset = 1341523563 - seed;
			strings = new StringTable(seed + -1341519240 + offset);
			int skip = 1;
			StackTrace trace = new StackTrace(skip + 2, false); // .NET 10 runs a class constructor through two helper frames
			skip--;
			StackFrame frame = trace.GetFrame(skip);
			int check = (-((seed ^ -711727965) - offset) - 3) ^
				(1 - (seed + -1655727182 + offset));
			MethodBase method = frame == null ?
				null : frame.GetMethod();
			if (frame != null)
				check ^= -((seed ^ -1136922281) - offset) - 4;
			Type callerType = method == null ? null :
				method.DeclaringType;

			// Reflection, no caller, another assembly and this assembly each set a different flag
			// and alter check differently.
			if (callerType == typeof(RuntimeMethodHandle))
			{
				check ^= seed + -1341522756 + offset + skip;
				callerFlags |= CallerFlags.ReflectionCaller;
			}
			else if (callerType == null)
			{
				callerFlags |= CallerFlags.NoCaller;
				check ^= -(-1858117719 - seed ^ offset) - 4;
			}
			else if (callerType.Assembly != typeof(A).Assembly)
			{
				callerFlags |= CallerFlags.ForeignCaller;
				check ^= -1712610378 + seed - offset;
			}
			else
			{
				callerFlags = CallerFlags.OwnCaller | callerFlags;
				check ^= -((seed ^ 1346268339) + offset) - 4 - skip;
			}

			callerCheck = check + callerCheck;
		}
#region types
		private sealed class BlockReader
		{
			public BlockReader(Stream source)
			{
				stream = source;
				buffer = new byte[4];
			}

			public Stream BaseStream
			{
				get { return stream; }
			}

			public short ReadInt16()
			{
				FillBuffer(2);
				return (short)(buffer[0] |
					(buffer[1] << 8));
			}

			public int ReadInt32()
			{
				FillBuffer(4);
				return buffer[0] |
					buffer[1] << 8 |
					buffer[2] << 16 |
					buffer[3] << 24;
			}

 		   private void ThrowEndOfStream()
		    {
        		throw new EndOfStreamException();
		    }

			private void FillBuffer(int length)
			{
				int filled = 0,
					read = 0;
				if (length == 1)
				{
					read = stream.ReadByte();
					if (read == -1)
						ThrowEndOfStream();
					buffer[0] = (byte)read;
					return;
				}
				do
				{
					read = stream.Read(
						buffer, filled,
						length - filled);
					// Read may return fewer bytes than asked; only 0 means end of stream.
					if (read == 0)
						ThrowEndOfStream();
					filled += read;
				}while(filled < length);
			}

			public void Close()
			{
				Stream source = stream;
				stream = null;
				if(source != null)
					source.Close();
				buffer = null;
			}

			/// <summary>
			/// Unlike ReadInt16 and ReadInt32, this returns a shorter array at end of stream
			/// instead of throwing.
			/// </summary>
			public byte[] ReadBytes(int count)
			{
				if(count < 0)
					throw new ArgumentOutOfRangeException();
				byte[] result = new byte[count];
				int total = 0;
				do
				{
					int read = stream.Read(
						result, total,
						count);
					if (read == 0)
						break;
					total += read;
					count -= read;
				} while (count > 0);
				if(total != result.Length)
				{
					byte[] trimmed = new byte[total];
					Buffer.BlockCopy(result,
						0, trimmed, 0, total);
					result = trimmed;
				}
				return result;
			}

			private Stream stream;
			private byte[] buffer;
		}

		/// <summary>
		/// Values are single bits, so flags can be combined with |.
		/// </summary>
		private enum CallerFlags : ushort
		{
			None = 0,
			NoCaller = 1,
			ForeignCaller = 2,
			ReflectionCaller = 4,
			OwnCaller = 16
		}
#endregion

	}
}
