using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Coherent.UI;
using UnityEngine;
using Xunit;

[Collection("Unity scene")]
public class StartTests
{
	static void StepUntil(Func<bool> done, double minutes)
	{
		var clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalMinutes < minutes) { FrameLoop.Step(); Thread.Sleep(5); }
	}

	[Fact]
	public void StartReachesTheMainMenuAndANewAvatarSpawnsAtTheMasterPodOfANewWorld()
	{
		string home = Path.Combine(Path.GetTempPath(), "eos-start-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("HOME", home);
		FrameLoop.Reset();
		EGame.i = null; // other tests leave a game and customization parts behind
		Customizations.maleHeads.Clear(); Customizations.maleHairs.Clear(); Customizations.femaleHeads.Clear();
		Customizations.femaleHairs.Clear(); Customizations.accessories.Clear();

		// the scene start/Program.cs builds
		var system = new GameObject("uSystem");
		system.SetActive(false);
		uSystem sys = system.AddComponent<uSystem>();
		sys.netClass = "ENet"; sys.gameClass = "EGame"; sys.appDataName = "EdgeOfSpace";
		sys.scale = 32; sys.zoom = 18; sys.soundChannels = 20;
		system.SetActive(true);
		var ui = new GameObject("UIManager");
		ui.SetActive(false);
		ui.AddComponent<Camera>(); ui.AddComponent<UIManager>(); ui.AddComponent<CoherentUIView>();
		ui.SetActive(true);
		new GameObject("__Load");
		try
		{
			StepUntil(() => EGame.i != null, 2);
			View page = ui.GetComponent<CoherentUIView>().View;
			page.Raise("READY");
			page.Raise("UI_BINDINGS_READY");
			for (int i = 0; i < 8; i++) page.Raise("itemsOnRegisterItemSlot", "\"toolbar" + i + "\" \"" + SlotInfo.toolbarSlots[i] + "\"");
			StepUntil(() => GameObject.Find("__Load") == null, 1);
			Assert.Null(GameObject.Find("__Load"));
			Assert.Equal("MainMenu", EGame.i.currentWorld.name);

			page.Raise("CreateAvatar", "true \"Ann\" false [0,0,0,0]");
			page.Raise("OnCreateWorld", "\"Alpha\"");
			StepUntil(() => EGame.i.getLocalPlayer() != null, 15);
			Assert.True(Vector2.Distance(EGame.i.GetMasterPod().placeable.Middle, EGame.i.getLocalPlayer().pos) < 2f);
			Assert.True(File.Exists(Path.Combine(home, ".config", "EdgeOfSpace", "worlds", "Alpha.dat")));
		}
		finally
		{
			Application.Quit();
			FrameLoop.Step();
			FrameLoop.Reset();
			Directory.Delete(home, true); // a world file is 80 MB
		}
	}
}
