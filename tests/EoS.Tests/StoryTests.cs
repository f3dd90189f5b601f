using System.Reflection;
using Xunit;

[Collection("gc")]
public class StoryTests
{
	// a game whose database holds the shipped tangibles, with its quest scripts' factory
	static TangibleDatabase Game()
	{
		var db = ContentTests.ShippedGame();
		gc.net = new ENet();
		gc.game = EGame.i;
		// EGame keeps its quest script and pack factories in private fields, so they are set by
		// reflection before any quest or pack is made
		foreach (var field in new[] { ("questScripts", (object)new Factory<string, QuestScript>("Quests")), ("packFactory", new Factory<string, Pack>("Packs")) })
			typeof(EGame).GetField(field.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EGame.i, field.Item2);
		return db;
	}

	[Fact]
	public void FirstQuestsGoalIsMetByCraftingAnIronPlate()
	{
		var db = Game();
		var save = new AvatarSave();
		save.quests.AddQuest("Q_START01", 0); // as EGame.CreateNewAvatar gives it
		Quest quest = save.quests.GetActiveQuest("Q_START01");
		Assert.False(quest.GetGoalComplete(0));

		// ValidateCraft both answers whether the craft may go ahead and counts it towards the
		// goal, which moves it from not complete to "1 / 1"
		Assert.True(save.quests.ValidateCraft(db.getTangible<SchematicData>("Schem.IronPlate"), 1)); // as CraftUIAPI asks before crafting
		Assert.Equal("1 / 1 Iron plate crafted", quest.GetGoalText(0));
		Assert.True(quest.GetGoalComplete(0));
	}

	[Fact]
	public void BossOffersTheIronPlateReplyOnlyOnceTheFirstQuestIsComplete()
	{
		var db = Game();
		var save = new AvatarSave();
		EGame.i.SetAvatarSave(save);
		var player = new PlayerEntity(EGame.i.getOverworld(), 0, 0, null);
		player.Stats.quests = save.quests;
		GlobalHook.Setup(EGame.i.javaEngine);

		Conversation.Start(db.getTangible<ConversationData>(db.getTangible<NPCData>("BOSSNPC136").conversationGUID), player, null);
		// of the boss's three replies only the second is hidden while Q_START01 is not among the
		// completed quests
		Assert.Equal(new[] { false, true, false }, player.Container.currentConversation.Open().hideResponse);

		save.quests.completedQuests.Add(db.getTangible<QuestData>("Q_START01"));
		// Open is called again, so the hidden replies are worked out anew after the quest is
		// marked complete
		Assert.Equal(new[] { false, false, false }, player.Container.currentConversation.Open().hideResponse);
	}

	[Fact]
	public void PlaceListQuestKeepsItsPlacedCountThroughASaveAndLoad()
	{
		var db = Game();
		// the shipped tangibles are loaded again with one more, a quest wanting two Chests placed
		db.loadTangibles(new System.Collections.Generic.List<string>(db.getTangiblesDatabase()) { "{\"guidstring\":\"Q_PLACE\",\"type\":\"quest\",\"name\":\"Place\",\"behaviour\":\"PlaceListQuest\",\"goals\":[{\"GUID\":\"Chest\",\"count\":2}]}" }.ToArray(), () => { });
		var quests = new Quests();
		quests.AddQuest("Q_PLACE");
		// the constructor is skipped and only data is set, since the chest never goes into a world
		var chest = (Placeable)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Placeable));
		chest.data = db.getTangible<PlaceableData>("Chest");
		quests.SendGameEvent(QuestGameEvent.PlacedPlaceable, chest);

		var file = new System.IO.MemoryStream();
		quests.Flush(new System.IO.BinaryWriter(file));
		var loaded = new Quests();
		loaded.Load(new System.IO.BinaryReader(new System.IO.MemoryStream(file.ToArray())));
		loaded.activeQuests[0]._Reloaded(); // as Quests.Setup does when the avatar comes in
		// one of the two placements survives the round trip
		Assert.Equal("1 / 2 Chest has been placed.", loaded.activeQuests[0].GetGoalText(0));
	}
}
