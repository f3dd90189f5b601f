using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

/// <summary>
/// Tests in this collection share static game state (gc, EGame.i). xUnit never runs one
/// collection's tests in parallel, so one test cannot see another's half-built game.
/// </summary>
[Collection("gc")]
public class ContentTests
{
	// a game whose database holds these tangibles and whose overworld is ready for PIOS nodes
	internal static TangibleDatabase Game(params string[] tangibles)
	{
		// The network and ThreadEvents are static and shared by every test, so each test resets
		// them first.
		gc.net = new Net();
		ThreadEvents.Reset();
		var db = new TangibleDatabase();
		db.loadTangibles(tangibles, () => { });
		EGame.i = null; // the world's images load once a game runs
		// The overworld is built while EGame.i is still null. Only after that is the new game made
		// and given the world and database.
		var overworld = new EdgeOverworld("overworld", 1, db);
		EGame.i = new EGame();
		// These are EGame's private field names. If either is renamed, GetField gives null and
		// this line throws NullReferenceException instead of failing an assertion.
		typeof(EGame).GetField("tangibleDatabase", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EGame.i, db);
		typeof(EGame).GetField("overWorld", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EGame.i, overworld);
		return db;
	}

	// a game whose database holds the shipped tangibles (src/Resources/OutputSettings.json)
	internal static TangibleDatabase ShippedGame()
	{
		BuildSettings.Load();
		return Game(BuildSettings.Tangibles);
	}

	// what an input link's PIOS thread message does when the link it hangs from changes power
	static void PowerInput(PIOSNode node, string input, bool powered)
	{
		// Array.Find gives null when no input link has that nickname, so a wrong input name throws
		// here. The link's flag is set before the node is told of the change.
		Array.Find(node._inputs, link => link.nickName == input)._powered = powered;
		node.OnInputPowerChanged(input, powered);
	}

	const string andGate = "{\"guidstring\":\"and\",\"type\":\"structNode\",\"behaviour\":\"AndGate\",\"inputs\":[\"InputA\",\"InputB\"],\"outputs\":[\"Output\"]}";

	[Fact]
	public void AndGatePowersItsOutputOnlyWhileBothInputsArePowered()
	{
		var db = Game(andGate);
		PIOSNode node = PIOSNode.Create("and", db);
		Assert.Same(node, EGame.i.getOverworld().piosManager.getNode(node.uniqueID));

		PowerInput(node, Strings.Puzzle.input_a, true);
		// One powered input is not enough.
		Assert.False(node.IsOutputPowered(Strings.Puzzle.output));
		PowerInput(node, Strings.Puzzle.input_b, true);
		Assert.True(node.IsOutputPowered(Strings.Puzzle.output) && node.Powered);
		PowerInput(node, Strings.Puzzle.input_a, false);
		// Unpowering A alone turns off both the output and the node again.
		Assert.False(node.IsOutputPowered(Strings.Puzzle.output) || node.Powered);
	}

	[Fact]
	public void PiosCircuitIsLoadedBackAsItWasSaved()
	{
		var db = Game(andGate);
		PIOSNode node = PIOSNode.Create("and", db);
		PowerInput(node, Strings.Puzzle.input_a, true);
		PowerInput(node, Strings.Puzzle.input_b, true);

		var saved = new MemoryStream();
		EGame.i.getOverworld().piosManager.Save(new BinaryWriter(saved));
		// This fresh, empty manager means everything asserted below must come from the stream, not
		// from nodes left over.
		EGame.i.getOverworld().piosManager = new PIOSManager();
		// Save left the stream at its end, so it is rewound before loading.
		saved.Position = 0;
		EGame.i.getOverworld().piosManager.Load(new BinaryReader(saved));

		PIOSNode loaded = EGame.i.getOverworld().piosManager.getNode(node.uniqueID);
		Assert.True(loaded.Powered && loaded.IsOutputPowered(Strings.Puzzle.output));
		// The loaded node's output link must be the very object the manager indexes by that ID,
		// not an equal copy.
		Assert.Same(loaded._outputs[0], EGame.i.getOverworld().piosManager.getLink(node._outputs[0].uniqueID));
	}

	[Fact]
	public void RiftLootIsBoughtFromItsLootTableWithinTheBuyingPower()
	{
		// Take the buying power as 35 or 36 from purchaseRange. Three ore (3 × 10 = 30) plus the
		// one map (4) cost 34. A fourth ore would make 44, a gem alone costs 100, and map may not
		// be taken twice. So ore 3 and map 1 is the only end state where nothing more fits.
		Game("{\"guidstring\":\"ore\",\"type\":\"item\",\"maxStack\":99}",
			"{\"guidstring\":\"map\",\"type\":\"item\",\"maxStack\":99}",
			"{\"guidstring\":\"gem\",\"type\":\"item\",\"maxStack\":99}",
			"{\"guidstring\":\"finds\",\"type\":\"lootTable\",\"loot\":[{\"lootGUID\":\"ore\",\"cost\":10},{\"lootGUID\":\"gem\",\"cost\":100},{\"lootGUID\":\"map\",\"cost\":4,\"duplicatable\":false}]}",
			"{\"guidstring\":\"cave\",\"type\":\"rift\",\"lootTables\":[\"finds\"],\"purchaseRange\":{\"x\":35,\"y\":36},\"purchaseCount\":10}");

		List<Item> loot = EGame.i.getDatabase().getTangible<RiftData>("cave").getLoot();
		var charges = new Dictionary<string, int>();
		foreach (Item item in loot)
			charges[item.TangibleGUID] = item.Charges;
		// Counts are keyed by GUID. Three ore read as 3 only if they arrive as one stack; separate
		// items would leave just the last one's count.
		Assert.Equal(new Dictionary<string, int> { { "ore", 3 }, { "map", 1 } }, charges);
	}

	[Fact]
	public void RaptorFromTheCreaturesFactoryWandersUntilItHatesThenAttacks()
	{
		var db = Game("{\"guidstring\":\"raptor\",\"type\":\"creature\",\"behaviour\":\"Raptor\"}");
		gc.game = EGame.i;
		// This registers on the fresh EGame made by Game, before any creature is created.
		EGame.i.entityFactory.RegisterClass((int)EntityType.Creature, typeof(Creature));
		var creatures = new CreatureFactory();
		Creature raptor = creatures.Create(db.getTangible<CreatureData>("raptor"), EGame.i.getOverworld(), 10, 10, true);
		Creature prey = creatures.Create(db.getTangible<CreatureData>("raptor"), EGame.i.getOverworld(), 14, 10, true);

		// Raptor states are single shared instances (.i), so the check is by reference.
		var brain = Assert.IsType<Raptor>(raptor.script);
		Assert.Same(RaptorWander.i, brain.FSM.CurrentState);
		// The state changes at once, with no update tick in between.
		brain.SetMostHated(prey);
		Assert.Same(RaptorAttack.i, brain.FSM.CurrentState);
	}

	// a world file shipped in Resources, read as the game reads the start outpost and static worlds
	static EdgeDynamicWorld Shipped(string path, Func<EdgeDynamicWorld> make)
	{
		EGame game = EGame.i;
		EGame.i = null; // made as the game's worlds are, before the game marks events on them
		EdgeDynamicWorld world = make();
		// The test's game is restored right away, so the load and everything after it see it.
		EGame.i = game;
		WorldSave save;
		// LoadFromStream reports failure by returning false, which fails the test here.
		Assert.True(WorldSave.LoadFromStream(new BinaryReader(new MemoryStream(((UnityEngine.TextAsset)UnityEngine.Resources.Load(path)).bytes)), world, out save));
		return world;
	}

	[Fact]
	public void StartOutpostWormholeOpensAGeneratedWorldWhoseWormholeLeadsBack()
	{
		var db = ShippedGame();
		gc.game = EGame.i; // images load on the game's main thread
		EdgeDynamicWorld outpost = Shipped("worlds/outposts/StartOutpost", () => new EdgeDynamicWorld(string.Empty, 32, db));
		Placeable hole = outpost.placeableLayer.GetAllPlaceables().Find(p => p.script is WormHole);
		AlternateWorldType type; string input, tag; int portal;
		Assert.True(WormHole.GetData(hole, out type, out input, out tag, out portal));

		// These are private EGame fields set by name, as in Game, and must match those names. The
		// generator and the generated world's placeables are made through them.
		typeof(EGame).GetField("worldGeneratorFactory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EGame.i, new Factory<string, AlternateWorldGenerator>("WorldGenerators"));
		typeof(EGame).GetField("placeableFactory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EGame.i, new PlaceableFactory());
		AlternateWorldGenerator generator;
		Assert.True(EGame.i.getWorldGenerators().Create(input, out generator));
		EdgeDynamicWorldSettings generated = null;
		// The generated settings are read right after this call, so the callback must run before
		// Generate returns. Otherwise generated stays null.
		generator.Generate(db, 1, "alt", "TilesetSprites", new Tile[1000, 1000], 1000, 1000, s => generated = s, new object[] { EGame.i.getOverworld(), tag });
		Placeable exit = null; // where MoveToWorld puts the player: the placeable tagged as the wormhole says
		// If several placeables carry the tag, the last one wins. If none does, exit stays null.
		foreach (Placeable p in generated.createdLayer.placeableHomes.Values)
			if (p.customData.get("tag", out string t) && t == tag) exit = p;
		WormHole.GetData(exit, out type, out input, out tag, out portal); // as the wormhole reads it when activated
		// The exit leads back: it is a System wormhole routed through WormHole.routing.
		Assert.Equal((AlternateWorldType.System, WormHole.routing), (type, input));
	}

	[Fact]
	public void StarterDungeonMakesADungeonWhoseEntryRoomIsTheShippedStaticWorld()
	{
		var db = ShippedGame();
		gc.game = EGame.i; // images load on the game's main thread
		EdgeDynamicWorld outpost = Shipped("worlds/outposts/StartOutpost", () => new EdgeDynamicWorld(string.Empty, 32, db));
		Assert.Contains(outpost.placeableLayer.GetAllPlaceables(), p => p.script is SkiffPad);

		var dungeons = new DungeonManager();
		ushort id = 0;
		EGame.i = null; // the dungeon's script generates at once, as without a game's main thread
		// Find takes the first starter tangible that is DungeonData. The id callback must have run
		// before CreateDungeon returns, or GetDungeon below is asked for id 0.
		dungeons.CreateDungeon(db.getStarter().Find(t => t is DungeonData).guid, d => id = d, db);
		Dungeon dungeon = dungeons.GetDungeon(id);
		// The room's path comes from its world file name, and the room is read into an
		// EdgeAlternateWorld, unlike the outpost.
		EdgeDynamicWorld room = Shipped("Worlds/" + dungeon.rootRoom.roomInfo.worldFileName, () => new EdgeAlternateWorld(string.Empty, 32, db));
		Assert.IsType<DungeonDoor>(room.placeableLayer.getPlaceableByTag("EntryDoor0").script);
		Assert.Contains(room.placeableLayer.GetAllPlaceables(), p => p.script is HackableDoor); // outside any predefined event, so hackable
	}
}
