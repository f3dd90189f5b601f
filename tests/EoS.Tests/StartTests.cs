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

		GameObject ui = Program.BuildScene(); // the scene the start builds; its page stand-in sends READY once the game is up
		try
		{
			StepUntil(() => GameObject.Find("__Load") == null, 3);
			View page = ui.GetComponent<CoherentUIView>().View;
			Assert.Null(GameObject.Find("__Load"));
			Assert.Equal("MainMenu", EGame.i.currentWorld.name);

			page.Raise("CreateAvatar", "true \"Ann\" false [0,0,0,0]");
			page.Raise("OnCreateWorld", "\"Alpha\"");
			StepUntil(() => EGame.i.getLocalPlayer() != null, 15);
			Assert.True(Vector2.Distance(EGame.i.GetMasterPod().placeable.Middle, EGame.i.getLocalPlayer().pos) < 2f);
			Assert.True(File.Exists(Path.Combine(home, ".config", "EdgeOfSpace", "worlds", "Alpha.dat")));

			// the story: a new avatar's first quest, the Boss at its post in the start outpost, the billboard, a tracked schematic
			Quests quests = EGame.i.getLocalPlayer().Stats.quests;
			Assert.NotNull(quests.GetActiveQuest("Q_START01"));
			Assert.Equal("BossPost", EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID("BOSSNPC136").GetAnchor().data.guid);
			Billboard billboard = EGame.i.getLocalPlayer().Container.billboard;
			StepUntil(() => billboard.GetQuestListings().Length > 0, 1);
			page.Raise("BillboardTake", "\"Q_BB_PLATES\" " + billboard.GetQuestListings()[0].seed);
			Assert.True(quests.HasQuest("Q_BB_PLATES"));
			page.Raise("craftTrackSchematic", "\"Schem.IronPlate\"");
			Assert.Equal("Gather Metal: 1/1", quests.GetActiveQuest("Q_TRACK_SCHEMATIC").GetGoalText(0));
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
