// Build tool: writes the string resource that f.S.A.jn (src/f/S/f.S.A.cs) reads, in its layout, for the
// assembly just compiled. jn finds a string at offset id ^ (a key that f.A.C.A() derives from the assembly's
// name, public-key token and the metadata tokens of f.A.C and its Mix classes). Those offsets must be small
// and apart, so the tool picks the public key the assembly is then public-signed with (counting up from 0
// until the offsets fit), writes it, and writes the resource: at each id's offset a redirect to its text.
// Usage: StringTable <compiled dll> <strings.tsv> <assembly name> <out key file> <out resource file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using System.Text;

public static class Program
{
	static readonly int seed = 1184467056, seed2 = seed + 144504410;
	static readonly Dictionary<string, int> tokens = new Dictionary<string, int>();

	static int M(int i) { return tokens["C/Mix" + i]; }
	static int C1(int l, int r) { return l ^ r - 1044712696; }
	static int C2(int l, int r) { return unchecked(l + 1064364960 ^ r + 748942256); }
	static int C3(int l, int r) { return l ^ (r - 1710062558 ^ l - r); }
	static int Mix4() { return C3(M(4), C1(M(1), C2(M(3), C3(M(2), C1(M(5), M(6)))))); }
	static int Mix3() { return C1(M(2), M(4) ^ C2(M(3), C3(M(6), Mix4()))); }
	static int Mix2() { return unchecked(C3(C1(Mix3() ^ 527758446, M(4)), C2(M(1) ^ M(6), -136588416))); }
	static int Mix5() { return C2(C2(Mix2(), C1(M(5), Mix3())), M(6)); }
	static int Mix6() { return C1(M(6), C3(C2(M(5), M(1)), C3(M(2) ^ -250309571, Mix5()))); }
	static int Mix1() { return C3(C2(M(3), C3(M(1), M(5))), Mix6()); }

	// f.A.C.A()
	static long Hash(byte[] token, string name, int mixed)
	{
		var data = new List<byte>(token);
		data.AddRange(Encoding.Unicode.GetBytes(name));
		int t = tokens["f.A.C"];
		data.AddRange(new[] { (byte)(t >> 24), (byte)(mixed >> 16), (byte)(t >> 8), (byte)mixed, (byte)(t >> 16), (byte)(mixed >> 8), (byte)t, (byte)(mixed >> 24) });
		ulong acc = 0;
		foreach (byte b in data) { acc += b; acc += acc << 20; acc ^= acc >> 12; }
		acc += acc << 6; acc ^= acc >> 22; acc += acc << 30;
		return (long)acc ^ -1013935418016198246L;
	}

	// f.S.A.jn's stream key, with callerCheck as f.S.A's static constructor sets it for a caller of its own assembly
	static int StreamKey(long hash)
	{
		int s = 1889168079, offset = 1341523563 - s;
		int check = (-((s ^ -711727965) - offset) - 3) ^ (1 - (s + -1655727182 + offset));
		check ^= -((s ^ -1136922281) - offset) - 4;
		check ^= -((s ^ 1346268339) + offset) - 4;
		int key = check;
		key ^= -1854379033 + seed + seed2;
		key ^= (int)(uint)hash;
		key ^= -936847626 - seed - seed2;
		key ^= seed + -1982374518 + seed2;
		key ^= -1780813716 - seed - seed2 + (1 - (-162527115 ^ seed | seed2));
		key ^= -(-208539981 - seed ^ seed2) - 2;
		return key;
	}

	static int Position(int id, int key)
	{
		int position = id ^ (1803403608 ^ seed) + seed2 ^ key;
		return position ^ (seed + -416566362 ^ seed2);
	}

	// the inverse of f.S.B.StringDecoder.Decode
	static byte[] Encode(byte[] seedKey, byte[] plain)
	{
		byte salt = seedKey[1];
		byte previous = (byte)(plain.Length + 11 ^ salt + 7);
		uint state = (seedKey[0] | (uint)seedKey[2] << 8) + ((uint)previous << 3);
		ushort bits = 0;
		var cipher = new byte[plain.Length];
		for (int index = 0; index < plain.Length; index++)
		{
			if ((index & 1) == 0) { state = state * 214013u + 2531011u; bits = (ushort)(state >> 16); }
			byte keyByte = (byte)bits;
			bits >>= 8;
			cipher[index] = (byte)(plain[index] ^ salt ^ previous + 3 ^ keyByte);
			previous = cipher[index];
		}
		return cipher;
	}

	static void Put(MemoryStream stream, long at, byte[] bytes)
	{
		if (stream.Length < at + bytes.Length) stream.SetLength(at + bytes.Length);
		stream.Position = at;
		stream.Write(bytes, 0, bytes.Length);
	}

	static void WriteIfChanged(string path, byte[] bytes)
	{
		if (File.Exists(path) && File.ReadAllBytes(path).AsSpan().SequenceEqual(bytes)) return;
		File.WriteAllBytes(path, bytes);
	}

	public static int Main(string[] args)
	{
		using (var pe = new PEReader(File.OpenRead(args[0])))
		{
			var md = pe.GetMetadataReader();
			foreach (var handle in md.TypeDefinitions)
			{
				var type = md.GetTypeDefinition(handle);
				var outer = type.GetDeclaringType();
				string name = outer.IsNil ? md.GetString(type.Namespace) + "." + md.GetString(type.Name)
					: md.GetString(md.GetTypeDefinition(outer).Name) + "/" + md.GetString(type.Name);
				tokens[name] = MetadataTokens.GetToken(handle);
			}
		}
		var strings = new List<KeyValuePair<int, string>>();
		foreach (string line in File.ReadAllLines(args[1]))
		{
			if (line.Length == 0 || line[0] == '#') continue;
			int tab = line.IndexOf('\t');
			string text = line.Substring(tab + 1).Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
			strings.Add(new KeyValuePair<int, string>(int.Parse(line.Substring(0, tab)), text));
		}
		int mixed = Mix1();
		// RSA public key blob (PUBLICKEYBLOB, 1024 bits); the first modulus bytes count up
		var blob = new byte[160];
		new byte[] { 0, 0x24, 0, 0, 4, 0x80, 0, 0, 0x94, 0, 0, 0, 6, 2, 0, 0, 0, 0x24, 0, 0, 0x52, 0x53, 0x41, 0x31, 0, 4, 0, 0, 1, 0, 1, 0 }.CopyTo(blob, 0);
		for (int index = 36; index < 160; index++) blob[index] = (byte)(index * 37 + 101);
		blob[159] |= 0x80;
		using var sha1 = SHA1.Create();
		byte[] token = null;
		int key = 0;
		var positions = new int[strings.Count];
		for (uint count = 0; ; count++)
		{
			BitConverter.GetBytes(count).CopyTo(blob, 32);
			byte[] digest = sha1.ComputeHash(blob);
			token = new byte[8];
			for (int index = 0; index < 8; index++) token[index] = digest[19 - index];
			key = StreamKey(Hash(token, args[2], mixed));
			for (int index = 0; index < positions.Length; index++) positions[index] = Position(strings[index].Key, key);
			var sorted = positions.OrderBy(p => p).ToArray();
			bool fits = sorted.Length == 0 || sorted[0] >= 5 && sorted[sorted.Length - 1] < 1 << 20;
			for (int index = 1; fits && index < sorted.Length; index++) fits = sorted[index] - sorted[index - 1] >= 8;
			if (fits) break;
		}
		var stream = new MemoryStream();
		byte[] sharedKey = { 0x5a, 0xc3, 0x17 };
		Put(stream, 0, BitConverter.GetBytes((short)(3 ^ (short)(-(seed ^ -162511581 ^ seed2) - 2))));
		Put(stream, 2, sharedKey);
		int headerMask = -((738488280 ^ seed) + seed2) - 3;
		int redirect = 1781528772 + seed | seed2;
		long end = (positions.Length == 0 ? 5 : positions.Max() + 8);
		for (int index = 0; index < strings.Count; index++)
		{
			int at = positions[index];
			int target = (int)end;
			int newId = Position(target, key);
			int value = newId ^ -(1334079281 ^ seed ^ seed2 ^ key);
			Put(stream, at, BitConverter.GetBytes(redirect ^ at ^ headerMask ^ key));
			Put(stream, at + 4, new[] { (byte)(value >> 8), (byte)(value >> 24), (byte)value, (byte)(value >> 16) });
			byte[] plain = Encoding.Unicode.GetBytes(strings[index].Value);
			for (int i = 0; i < plain.Length; i++)
			{
				byte rotated = token[7 & i];
				plain[i] ^= (byte)(rotated << 3 | rotated >> 5);
			}
			Put(stream, target, BitConverter.GetBytes(plain.Length ^ target ^ headerMask ^ key));
			Put(stream, target + 4, Encode(sharedKey, plain));
			end = stream.Length;
		}
		WriteIfChanged(args[3], blob);
		WriteIfChanged(args[4], stream.ToArray());
		return 0;
	}
}
