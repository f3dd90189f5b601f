using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Coherent.UI;
using UnityEngine;
using Xunit;

[Collection("Unity scene")]
public class StartTests
{
	/// <summary>
	/// Steps frames until done or the time runs out; it does not fail itself, so callers assert
	/// afterwards.
	/// </summary>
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

		// __Load exists while the game is loading, which StepUntil waits on.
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
			// The avatar must spawn within 2 tiles of the master pod's middle.
			Assert.True(Vector2.Distance(EGame.i.GetMasterPod().placeable.Middle, EGame.i.getLocalPlayer().pos) < 2f);
			Assert.True(File.Exists(Path.Combine(home, ".config", "EdgeOfSpace", "worlds", "Alpha.dat")));

			// in the first life: the page's stats complete; the outpost's podium raises the rank the page asks for;
			// the starter kit fires with its Action key; a dug dirt tile drops its item, which crafts a cryorod at the workbench
			PlayerEntity player = EGame.i.getLocalPlayer();
			page.Raise("GET_ALL_STATS");
			Placeable pod = EGame.i.GetMasterPod().placeable;
			EdgeDynamicWorld world = pod.world;
			// The podium is 3 tiles left of the pod's first area tile; the workbench is 4 tiles
			// right.
			Placeable podium = world.placeableLayer.GetPlaceable(new Point(pod.area[0].x - 3, pod.area[0].y));
			StepUntil(() => world.predefinedEventManager.GetPredefinedEvent(podium.area[0].x, podium.area[0].y).IsComplete(), 1);
			Assert.Equal(0, ((UpgradeInfo)page.Raise("onRequestUpgrade", "\"Weapon\"")).current);
			podium.Activate(player);
			Assert.Equal(1, ((UpgradeInfo)page.Raise("onRequestUpgrade", "\"Weapon\"")).current);

			global::Action kit = player.Container.actionSet.GetAction(0);
			StepUntil(kit.IsReady, 1);
			// H fires action 0 for one frame; afterwards the kit is cooling down.
			FrameLoop.SetKey(KeyCode.H, true);
			FrameLoop.Step();
			FrameLoop.SetKey(KeyCode.H, false);
			Assert.False(kit.IsReady());

			Point dirt = new Point();
			for (int x = pod.area[0].x - 100; x < pod.area[0].x + 100; x++)
				for (int y = pod.area[0].y - 20; y < pod.area[0].y + 60; y++)
					if (world.GetForeground(x, y) == TerrainType.Dirt && world.CanDig(true, x, y)) dirt = new Point(x, y);
			Assert.True(world.Dig(true, true, dirt.x, dirt.y));
			WorldItem dug = (WorldItem)world.entities.Find(e => e is WorldItem && ((WorldItem)e).item.TangibleGUID == "tile_dirt");
			player.insertItem(dug.item);
			Placeable workbench = world.placeableLayer.GetPlaceable(new Point(pod.area[0].x + 4, pod.area[0].y));
			player.pos.x = workbench.area[0].x;
			StepUntil(() => player.occupyingPlaceables.Contains(workbench), 0.2);
			page.Raise("craftSelectSchematic", "\"Schem.Cryorod\"");
			Inventory inventory = player.Container.inventory;
			page.Raise("craftSelectItemBySlot", "1 0 " + Enumerable.Range(0, inventory.Count).First(i => inventory[i].TangibleGUID == "tile_dirt"));
			page.Raise("craftItem", "\"Schem.Cryorod\" 1");
			// One dirt tile crafts 2 cryorods.
			Assert.Equal(2, inventory.getTotal("Cryorod"));

			// fighting: the crafted Gauss rifle, held from the toolbar, shoots a spawned zombie until it dies and drops its loot
			page.Raise("craftSelectSchematic", "\"Schem.GaussRifle\"");
			page.Raise("craftItem", "\"Schem.GaussRifle\" 1");
			int rifle = Enumerable.Range(0, inventory.Count).First(i => inventory[i].TangibleGUID == "GaussRifle");
			page.Raise("itemsOnRegisterItemSlot", "\"inv\" \"Inventory_Slot_" + rifle + "\"");
			page.Raise("itemsOnDrop", "\"inv\" \"toolbar3\"");
			player.Container.toolbar.SetSelectedSlot(3); // what Alpha5 (TOOLBAR_5) does: toolbar3
			StepUntil(() => player.Container.getActiveTool() is GaussRifle, 0.1);
			Assert.True(player.Container.getActiveTool() is GaussRifle);
			Creature zombie = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("Zombie"), player.EOSWorld, player.pos.x + 2, player.pos.y);
			int ore = inventory.getTotal("IronOre");
			// Converts the world offset to screen pixels at 768/36 ≈ 21.3 per tile around (512,
			// 384); a zombie 2 tiles right is aimed at x ≈ 554.7.
			System.Action aim = () => FrameLoop.SetMousePosition(512 + (zombie.pos.x - player.pos.x) * 768 / 36f, 384 + (zombie.pos.y - player.pos.y) * 768 / 36f);
			aim();
			FrameLoop.SetKey(KeyCode.Mouse0, true);
			// Aim is refreshed every frame because the zombie moves.
			StepUntil(() => { aim(); return zombie.health <= 0; }, 0.2);
			FrameLoop.SetKey(KeyCode.Mouse0, false);
			Assert.True(zombie.health <= 0);
			// The loot counts either once picked up or while lying on the ground.
			Assert.True(inventory.getTotal("IronOre") > ore || player.EOSWorld.entities.Exists(e => e is WorldItem && ((WorldItem)e).item.TangibleGUID == "IronOre"));

			// the outpost's wormhole generates a world; once that world is put away (saved), the wormhole takes the player back to it
			Placeable hole = world.placeableLayer.GetAllPlaceables().Find(p => p.script is WormHole);
			hole.customData.get("output", out string exit); // the tag of the generated world's wormhole back
			Func<bool> arrived = () => player.EOSWorld is EdgeAlternateWorld w && w.placeableLayer.getPlaceableByTag(exit) != null;
			hole.Activate(player);
			StepUntil(arrived, 1);
			var generated = (EdgeAlternateWorld)player.EOSWorld;
			generated.placeableLayer.getPlaceableByTag(exit).Activate(player);
			StepUntil(() => player.EOSWorld == world, 1);
			// Deallocating forces the next visit to read the world back from its file.
			EGame.i.getWorldManager().DeallocateWorld(generated.worldID);
			hole.Activate(player);
			StepUntil(arrived, 1); // its wormhole back, read from its file
			Assert.Equal(generated.systemName, ((EdgeAlternateWorld)player.EOSWorld).systemName);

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
			// Quit is only handled on the next step, before the frame loop is reset.
			FrameLoop.Step();
			FrameLoop.Reset();
			Directory.Delete(home, true); // a world file is 80 MB
		}
	}
}
