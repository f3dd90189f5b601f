using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("gc")]
public class InputTests
{
	[Fact]
	public void EveryKeyActionTheUIManagerReadsHasADefaultKey()
	{
		Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "eos-keys-" + Guid.NewGuid().ToString("N")));
		gc.system = new GameObject().AddComponent<uSystem>();
		Directory.CreateDirectory(gc.system.appDataPath);
		var keys = new KeyMapper();
		Settings.Load(keys);

		// the names UIManager.OnUpdate hands to IsPressed: each "ldstr name; callvirt KeyMapper.IsPressed" in its IL
		MethodInfo update = typeof(UIManager).GetMethod("OnUpdate");
		byte[] il = update.GetMethodBody().GetILAsByteArray();
		int read = 0;
		// Each match spans 10 bytes: ldstr (0x72) with a user-string token (top byte 0x70), then
		// callvirt (0x6F) with a MethodDef token (top byte 0x06).
		for (int i = 0; i + 10 <= il.Length; i++)
			if (il[i] == 0x72 && il[i + 4] == 0x70 && il[i + 5] == 0x6F && il[i + 9] == 0x06
				&& update.Module.ResolveMethod(BitConverter.ToInt32(il, i + 6)) == typeof(KeyMapper).GetMethod("IsPressed"))
			{
				// Tokens are little-endian, read just after each opcode.
				string name = update.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
				Assert.True(keys.GetMainKey(name) != KeyCode.None, name + " has no default key");
				read++;
			}
		// Names passed through variables are not found; adding or removing a literal IsPressed
		// call in OnUpdate changes this count.
		Assert.Equal(10, read);
	}
}
