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
		research.AddXP(KnowledgeCategory.Utilities, (uint)research.GetNextRankXPRequired(KnowledgeCategory.Utilities), true, schematics);
		Assert.Equal(1, research.GetCurrentRank(KnowledgeCategory.Utilities));
		Assert.Contains(schematics.get(), s => s.guid == "Schem.MinerHelmet");
	}

	[Fact]
	public void GearSlotsTakeTheWearablesWhereTheyBelong()
	{
		ContentTests.ShippedGame();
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
			AvatarInfo first = AvatarSaveUIAPI.getAvatarBlob(false, 0, 0, 0, 0), second = AvatarSaveUIAPI.getAvatarBlob(false, 1, 1, 1, 1);
			Assert.True(first.head != second.head && first.hair != second.hair && first.accessory != second.accessory && first.hairColor != second.hairColor);
		}
		finally
		{
			Customizations.maleHeads.Clear(); Customizations.maleHairs.Clear(); Customizations.femaleHeads.Clear();
			Customizations.femaleHairs.Clear(); Customizations.accessories.Clear(); Customizations.hairColors.Clear();
		}
	}
}
