using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("gc")]
public class InfraTests
{
	[Fact]
	public void SingletonSetHoldsOneInstanceOfEachClassMarkedForIt()
	{
		// Keys are class names; one shared instance per marked class, checked with Same below.
		var defines = new SingletonSet<string, ItemDefine>("ItemDefines");
		Assert.IsType<PackDefine>(defines["PackDefine"]);
		Assert.IsType<ArmorDefine>(defines["ArmorDefine"]);
		Assert.Same(defines["KitDefine"], defines["KitDefine"]);
		// A class that is not marked for the set gives null rather than throwing.
		Assert.Null(defines["Kinetic"]);
	}

	[Fact]
	public void FactoryCreatesTheClassRegisteredUnderAKey()
	{
		var quests = new Factory<string, QuestScript>("Quests");
		QuestScript quest;
		Assert.True(quests.Create("BillboardBaseQuest", out quest));
		Assert.IsType<BillboardBaseQuest>(quest);
		// An unknown key reports false instead of throwing.
		Assert.False(quests.Create("NoSuchQuest", out quest));
	}

	[Fact]
	public void KeysTheMapperChangesAreSavedAndLoadedBack()
	{
		// A fresh HOME means no settings from an earlier run or from the user are read.
		Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "eos-settings-" + Guid.NewGuid().ToString("N")));
		gc.system = new GameObject().AddComponent<uSystem>();
		Directory.CreateDirectory(gc.system.appDataPath);

		var keys = new KeyMapper();
		Settings.Load(keys);
		keys.DefineMainKey(KeyActions.JUMP_JETPACK, KeyCode.J);

		// A second mapper loading again only sees J if DefineMainKey stored it, since nothing is
		// saved explicitly.
		var again = new KeyMapper();
		Settings.Load(again);
		Assert.Equal(KeyCode.J, again.GetMainKey(KeyActions.JUMP_JETPACK));
		// Keys that were not changed keep the same binding after reloading.
		Assert.Equal(keys.GetMainKey(KeyActions.MOVE_LEFT), again.GetMainKey(KeyActions.MOVE_LEFT));
	}

	[Fact]
	public void TheWebPanelsLogControllerReadsWhatTheGameLogs()
	{
		// The controller is created before the message is logged, so it must catch messages logged
		// after it exists.
		var log = new WebLogController();
		Debug.Log("reactor online");
		Assert.Contains("reactor online", log.debug(new Dictionary<string, string>(), -1));
	}
}
