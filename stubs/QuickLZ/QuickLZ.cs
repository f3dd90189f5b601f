// Working replacement for QuickLZ (byte-array compress/decompress), handing on to System.IO.Compression's Deflate:
// what compress gives, decompress gives back. Level 1 is the fast setting, higher levels the smaller one.
using System.IO;
using System.IO.Compression;

public static class QuickLZ
{
	public static byte[] compress(byte[] source, int level)
	{
		MemoryStream output = new MemoryStream();
		using (DeflateStream deflate = new DeflateStream(output, level <= 1 ? CompressionLevel.Fastest : CompressionLevel.SmallestSize))
			deflate.Write(source, 0, source.Length);
		return output.ToArray();
	}

	public static byte[] decompress(byte[] source)
	{
		MemoryStream output = new MemoryStream();
		using (DeflateStream inflate = new DeflateStream(new MemoryStream(source), CompressionMode.Decompress))
			inflate.CopyTo(output);
		return output.ToArray();
	}
}
