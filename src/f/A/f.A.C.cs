using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Diagnostics;

namespace f.A 
{ 
	/// <summary>
	/// Builds a 64-bit value from this assembly's public key token, its name and metadata tokens of
	/// nested types, computed once and cached.
	/// </summary>
	internal static class C
	{
		private static ProtectedLong cachedHash = new ProtectedLong();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long A()
		{
			// Callers from another assembly or failing the stack check get 0, which is also the
			// cache's "not yet computed" value, so they never fill the cache.
			if (Assembly.GetCallingAssembly() != typeof(C).Assembly)
				return 0;
			if (!IsCallerTrusted())
				return 0;
			long hash;
			lock (cachedHash)
			{
				hash = cachedHash.Value;
				// Zero marks "not computed"; a result that happens to be 0 is recomputed on each
				// call, giving the same value.
				if (hash != 0)
					return hash;
				Assembly assembly;
				assembly = Assembly.GetExecutingAssembly();
				List<byte> data;
				data = new List<byte>();
				AssemblyName assemblyName;
				try
				{
				    assemblyName = assembly.GetName();
				}
                catch
				{
					assemblyName = new AssemblyName(assembly.FullName);
				}
				byte[] publicKeyToken;
				publicKeyToken = assemblyName.GetPublicKeyToken();
				// An empty token counts as no token, so an unsigned assembly contributes only its
				// name bytes.
				if (publicKeyToken != null && publicKeyToken.Length == 0)
					publicKeyToken = null;
				if (publicKeyToken != null)
					data.AddRange(publicKeyToken);
				data.AddRange(System.Text.Encoding.Unicode.GetBytes(assemblyName.Name));
				int typeToken;
				typeToken = TokenOf(typeof(C));
				int mixed;
				mixed = Mix1.Compute();
				// The two ints are interleaved byte by byte in this fixed order; reordering these
				// lines changes every result.
				data.Add((byte)(typeToken >> 24));
				data.Add((byte)(mixed >> 16));
				data.Add((byte)(typeToken >> 8));
				data.Add((byte)mixed);
				data.Add((byte)(typeToken >> 16));
				data.Add((byte)(mixed >> 8));
				data.Add((byte)typeToken);
				data.Add((byte)(mixed >> 24));
				int count;
				count = data.Count;
				ulong accumulator;
				accumulator = 0;
				for (int index = 0; index != count; index++)
				{
					accumulator += data[index];
					accumulator += accumulator << 20;
					accumulator ^= accumulator >> 12;
					// Input bytes are zeroed as they are consumed, so the list holds no copy after
					// the loop.
					data[index] = 0;
				}
				accumulator += accumulator << 6;
				accumulator ^= accumulator >> 22;
				accumulator += accumulator << 30;
				hash = (long)accumulator;
				hash ^= -1013935418016198246L;
				cachedHash.Value = hash;
			}
			return hash;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsCallerTrusted()
		{
	        if (!CallerIsInAssembly())
	            return false;
			return true;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool CallerIsInAssembly()
		{
			StackTrace trace = new StackTrace();
			// Frame 3 skips this method, IsCallerTrusted and the entry point (A or a Value
			// accessor), reaching that entry point's caller. NoInlining on all three keeps the
			// count right.
			StackFrame frame = trace.GetFrame(3);
			MethodBase method = frame == null ? null :
				frame.GetMethod();
			Type callerType = method == null ? null :
				method.DeclaringType;
			// A call made through reflection shows this type as the caller and is rejected.
			if (callerType == typeof(RuntimeMethodHandle))
				return false;
			if (callerType == null)
				return false;
			if (callerType.Assembly != typeof(C).Assembly)
				return false;
			return true;
		}
#region runtime
		private static int TokenOf(Type type)
		{
			return type.MetadataToken;
		}

        private static class Mixer
        {
            internal static int Combine1(int left, int right)
            {
                // Subtraction binds tighter than XOR, so this is left ^ (right - constant).
                return left ^ right - 1044712696;
            }

            internal static int Combine2(int left, int right)
            {
                return unchecked(left + 1064364960 ^ right + 748942256);
            }

            internal static int Combine3(int left, int right)
            {
                return left ^ (right - 1710062558 ^ left - right);
            }
        }
#endregion
		/// <summary>
		/// Keeps the long only in enciphered form; the getter runs the setter's 32 rounds in
		/// reverse.
		/// </summary>
		private sealed class ProtectedLong
		{
			internal ProtectedLong()
			{
				Value = 0L;
			}

			internal long Value
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					// Foreign or untrusted callers read a fixed non-zero value, and their writes
					// are dropped.
					if (Assembly.GetCallingAssembly() != typeof(ProtectedLong).Assembly)
						return 2918384L;
					if (!IsCallerTrusted())
						return 2918384L;
				    int[] key = new int[4] { 0x01010101, 0x02020202, 0x03030303, 0x04040404 };
					int low = encryptedLow;
					int high = encryptedHigh;
					int delta = -1640531527;
					// This is delta * 32 wrapped to int, the sum the setter ends with, so the
					// rounds undo it in reverse order.
					int sum = -957401312;
					for (int round = 0; round != 32; round++)
					{
						high -= (low << 4 ^ low >> 5) + low ^ sum + key[sum >> 11 & 3];
						sum -= delta;
						low -= (high << 4 ^ high >> 5) + high ^ sum + key[sum & 3];
					}
					for (int index = 0; index != 4; index++)
						key[index] = 0;
					// The low half is cast to uint so sign extension does not overwrite the high
					// half.
					ulong result = (ulong)high << 32;
					result |= (uint)low;
					return (long)result;
                }
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					if (Assembly.GetCallingAssembly() != typeof(ProtectedLong).Assembly)
						return;
					if (!IsCallerTrusted())
						return;
				    int[] key = new int[4] { 0x01010101, 0x02020202, 0x03030303, 0x04040404 };
					int delta = -1640531527;
					int low = (int)value;
					int high = (int)(value >> 32);
					int sum = 0;
					for (int round = 0; round != 32; round++)
					{
						low += (high << 4 ^ high >> 5) + high ^ sum + key[sum & 3];
						sum += delta;
						high += (low << 4 ^ low >> 5) + low ^ sum + key[sum >> 11 & 3];
					}
					for (int index = 0; index != 4; index++)
						key[index] = 0;
					encryptedLow = low;
					encryptedHigh = high;
                }
			}
			private int encryptedLow;
			private int encryptedHigh;
		}

#region types
		/// <summary>
		/// Results depend on the metadata tokens of these nested types, so adding, removing or
		/// reordering types changes them. The Compute chain ends at Mix4, which calls no other
		/// Compute; a call back into the chain would recurse forever.
		/// </summary>
		private sealed class Mix1
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return Mixer.Combine3(Mixer.Combine2
                    (TokenOf(typeof(Mix3)), Mixer.Combine3
                    (TokenOf(typeof(Mix1)), TokenOf
                    (typeof(Mix5)))), Mix6.Compute());
			}

		}
		private sealed class Mix2
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return unchecked(Mixer.Combine3(Mixer.Combine1
                    (Mix3.Compute() ^ 527758446, TokenOf(typeof(Mix4))),
                    Mixer.Combine2(TokenOf(typeof(Mix1)) ^
                    TokenOf(typeof(Mix6)), -136588416)));
			}

		}
		private sealed class Mix3
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return Mixer.Combine1(TokenOf(typeof(Mix2)),
                    TokenOf(typeof(Mix4)) ^ Mixer.Combine2
                    (TokenOf(typeof(Mix3)), Mixer.Combine3
                    (TokenOf(typeof(Mix6)), Mix4.Compute())));
			}
		}

		private sealed class Mix4
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return Mixer.Combine3(TokenOf(typeof(Mix4)),
                    Mixer.Combine1(TokenOf(typeof(Mix1)),
                    Mixer.Combine2(TokenOf(typeof(Mix3)),
                    Mixer.Combine3(TokenOf(typeof(Mix2)),
                    Mixer.Combine1(TokenOf(typeof(Mix5)),
                    TokenOf(typeof(Mix6)))))));
			}
		}

		private sealed class Mix5
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return Mixer.Combine2(Mixer.Combine2
                    (Mix2.Compute(), Mixer.Combine1
                    (TokenOf(typeof(Mix5)), Mix3.Compute())),
                    TokenOf(typeof(Mix6)));
			}
		}

		private sealed class Mix6
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return Mixer.Combine1(TokenOf(typeof(Mix6)),
                    Mixer.Combine3(Mixer.Combine2
                    (TokenOf(typeof(Mix5)), TokenOf(typeof(Mix1))),
                    Mixer.Combine3(TokenOf(typeof(Mix2))
                    ^ -250309571, Mix5.Compute())));
			}
		}
#endregion
	}
}
