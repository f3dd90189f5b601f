using Xunit;

// the item jobs with the shipped tangibles (src/Resources/OutputSettings.json)
[Collection("gc")]
public class ItemsTests
{
	[Fact]
	public void ResearchRankBoughtWithScienceXPTeachesItsSchematic()
	{
		Research.LoadKnowledges(ContentTests.ShippedGame());
		var research = new Research();
		var schematics = new SchematicList();
		// Exactly the XP for the next rank must take Utilities from rank 0 to 1 and teach its
		// schematic.
		research.AddXP(KnowledgeCategory.Utilities, (uint)research.GetNextRankXPRequired(KnowledgeCategory.Utilities), true, schematics);
		Assert.Equal(1, research.GetCurrentRank(KnowledgeCategory.Utilities));
		Assert.Contains(schematics.get(), s => s.guid == "Schem.MinerHelmet");
	}

	[Fact]
	public void GearSlotsTakeTheWearablesWhereTheyBelong()
	{
		ContentTests.ShippedGame();
		// Slots are registered under their names, so each needs its own name, and the finally
		// block unregisters them for later tests.
		var helmet = new ItemSlot("items-test-helmet", GameSlot.Inventory_Slot_0);
		helmet.SetItem(new Item { TangibleGUID = "Helmet.Miner", Charges = 1 });
		var pet = new ItemSlot("items-test-pet", GameSlot.Inventory_Slot_1);
		pet.SetItem(new Item { TangibleGUID = "Pet.Glowbug", Charges = 1 });
		try
		{
			Assert.True(ItemDropRules.ValidateDropToSlot(helmet, new ItemSlot("items-test-gear-helmet", GameSlot.Gear_Slot_Helmet)));
			Assert.False(ItemDropRules.ValidateDropToSlot(helmet, new ItemSlot("items-test-gear-legs", GameSlot.Gear_Slot_Legs)));
			Assert.True(ItemDropRules.ValidateDropToSlot(pet, new ItemSlot("items-test-gear-pet", GameSlot.Gear_Slot_Pet)));
		}
		finally { ItemSlot.UnregisterAllSlots(); ThreadEvents.Reset(); }
	}

	[Fact]
	public void AvatarsMadeWithDifferentPartIndexesDiffer()
	{
		ContentTests.ShippedGame();
		Customizations.init();
		try
		{
			// Index 0 and index 1 must select different parts in every list.
			AvatarInfo first = AvatarSaveUIAPI.getAvatarBlob(false, 0, 0, 0, 0), second = AvatarSaveUIAPI.getAvatarBlob(false, 1, 1, 1, 1);
			Assert.True(first.head != second.head && first.hair != second.hair && first.accessory != second.accessory && first.hairColor != second.hairColor);
		}
		finally
		{
			// The part lists are static and filled by init; clearing them keeps later tests from
			// seeing them.
			Customizations.maleHeads.Clear(); Customizations.maleHairs.Clear(); Customizations.femaleHeads.Clear();
			Customizations.femaleHairs.Clear(); Customizations.accessories.Clear(); Customizations.hairColors.Clear();
		}
	}

	[Fact]
	public void AvatarListKeepsItsAvatarsBesideAnEmptySaveFile()
	{
		ContentTests.ShippedGame();
		System.Environment.SetEnvironmentVariable("HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "eos-avatars-" + System.Guid.NewGuid().ToString("N")));
		gc.system = new UnityEngine.GameObject().AddComponent<uSystem>();
		string saves = gc.system.appDataPath + "saves/";
		System.IO.Directory.CreateDirectory(saves);
		// An empty file has to be skipped, not make LoadAvatars fail or return null.
		System.IO.File.WriteAllBytes(saves + "Broken.save", new byte[0]);
		var ada = new AvatarSave { name = "Ada", head = "", hair = "", hairColor = "", accessory = "" };
		Assert.True(AvatarSave.SaveToStream(new System.IO.BinaryWriter(System.IO.File.OpenWrite(saves + "Ada.save")), ada));
		AvatarSave[] list = AvatarSave.LoadAvatars();
		Assert.NotNull(list);
		Assert.Equal("Ada", Assert.Single(list).name);
	}

	[Fact]
	public void GearTakenOffWhileTheEnergyShieldIsUpLeavesTheStatAsItWas()
	{
		var stats = new PlayerAttributes();
		var gear = new PlayerAttributes();
		stats[PlayerAttribute.EnergyRegeneration] = 10;
		gear[PlayerAttribute.EnergyRegeneration] = 4;
		// Base 10 is halved while the shield is up; gear adds 4 and is then taken off again.
		stats.AddModifier(PlayerAttribute.EnergyRegeneration, -0.5f); // the energy shield halves it while up
		stats.Add(gear);
		stats.Subtract(gear);
		// Undoing the shield must give back exactly 10: gear added and removed under the modifier
		// cancels out.
		stats.AddModifier(PlayerAttribute.EnergyRegeneration, 0.5f);
		Assert.Equal(10f, stats[PlayerAttribute.EnergyRegeneration]);
	}
}
