using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

// the shipped world things: the start outpost's chest, door, ore processor and PIOS circuit, the rover kit
[Collection("gc")]
public class WorldThingsTests
{
	// a game with the shipped tangibles, with or without an overworld
	static TangibleDatabase Game(bool overworld)
	{
		var db = ContentTests.ShippedGame();
		if (!overworld) Set("overWorld", null);
		EGame.i.eventMarkerRenderer = (EventMarkerRenderer)RuntimeHelpers.GetUninitializedObject(typeof(EventMarkerRenderer)); // its image loads once a game runs
		gc.game = EGame.i;
		return db;
	}

	static void Set(string field, object value)
	{
		typeof(EGame).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EGame.i, value);
	}

	static void Until(Func<bool> done)
	{
		var clock = Stopwatch.StartNew();
		while (!done() && clock.ElapsedMilliseconds < 5000) Thread.Sleep(10);
	}

	[Fact]
	public void StartOutpostLoadsWhole()
	{
		Game(false); // a new world's outposts load before its overworld exists
		var generator = new OverworldGenerator(EGame.i.getDatabase());
		generator.LoadOutposts();

		List<string> guids = generator.outpostWorlds["StartOutpost"].placeableLayer.GetPlaceableValues().Select(p => p.data.guid).ToList();
		Assert.Equal(new[] { "AndGate", "BossPost", "Chest", "ExitWormHole", "HackableDoor", "Lamp", "MachineUpgrade", "OreProcessor", "PowerGenerator", "PowerSwitch", "PowerSwitch", "SimpleCryopod", "SkiffPad", "Workbench" }, guids.OrderBy(g => g, StringComparer.Ordinal));
	}

	[Fact]
	public void CircuitPowersTheLampOnlyWhileBothSwitchesAreOn()
	{
		var db = Game(true);
		ThreadEvents.Start(); // links pass power on the PIOS thread
		try
		{
			PIOSNode generator = PIOSNode.Create("Node.Generator", db), a = PIOSNode.Create("Node.Switch", db), b = PIOSNode.Create("Node.Switch", db);
			PIOSNode gate = PIOSNode.Create("Node.AndGate", db), lamp = PIOSNode.Create("Node.Lamp", db);
			Link(generator, "Push0", a, "In");
			Link(generator, "Push1", b, "In");
			Link(a, "OutputTwo", gate, "InputA");
			Link(b, "OutputTwo", gate, "InputB");
			Link(gate, "Output", lamp, "In");
			Until(() => a.IsOutputPowered("OutputOne") && b.IsOutputPowered("OutputOne")); // the switches took the power

			((SwitchNode)a.script).Toggle();
			Until(() => gate.IsInputPowered("InputA"));
			Assert.False(lamp.Powered);
			((SwitchNode)b.script).Toggle();
			Until(() => lamp.Powered);
			Assert.True(lamp.Powered);
			((SwitchNode)a.script).Toggle();
			Until(() => !lamp.Powered);
			Assert.False(lamp.Powered);
		}
		finally { ThreadEvents.Reset(); }
	}

	// what UIOnLinkPins does with an output pin and an input pin
	static void Link(PIOSNode from, string output, PIOSNode to, string input)
	{
		Array.Find(from._outputs, l => l.nickName == output).LinkChild(Array.Find(to._inputs, l => l.nickName == input));
	}

	[Fact]
	public void ChestKeepsAnItemThroughASaveAndLoad()
	{
		var db = Game(true);
		EdgeOverworld world = EGame.i.getOverworld();
		Placeable chest = EdgeDynamicWorld.placeableFactory.Create(db.getTangible<PlaceableData>("Chest"), world,
			new[] { new Point(10, 10), new Point(10, 9), new Point(11, 10), new Point(11, 9) }, new[] { new Point(10, 11), new Point(11, 11) }, FixtureType.Floor);
		((Chest)chest.script).sack[0].Set(new Item() { TangibleGUID = "IronOre", Charges = 1 }, false);

		var saved = new MemoryStream();
		chest.Save(world, new BinaryWriter(saved));
		saved.Position = 0;
		Placeable loaded = Placeable.Load(world, new BinaryReader(saved), EdgeDynamicWorld.placeableFactory);
		Assert.Equal("IronOre", ((Chest)loaded.script).sack[0].TangibleGUID);
	}

	[Fact]
	public void RoverFromTheKitIsLoadedWhereItWasLeft()
	{
		var db = Game(true);
		EGame.i.entityFactory.RegisterClass((int)EntityType.Vehicle, typeof(Vehicle));
		Set("vehicleFactory", new VehicleFactory());
		EdgeOverworld world = EGame.i.getOverworld();
		Vehicle rover = EGame.i.getVehicleFactory().Create(db.getTangible<VehicleData>(db.getTangible<ConsumableData>("RoverKit").targetTag), world, 10, 20);
		Assert.IsType<RaptorMount>(rover.script);
		rover.pos = new Vector2(30, 20);

		var saved = new MemoryStream();
		world.vehicleManager.Flush(new BinaryWriter(saved));
		var next = new EdgeOverworld("overworld", 1, db);
		saved.Position = 0;
		next.vehicleManager.Load(new BinaryReader(saved));
		var vehicles = (List<Vehicle>)typeof(VehicleManager).GetField("vehicles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(next.vehicleManager);
		Assert.Equal(new Vector2(30, 20), Assert.Single(vehicles).pos);
	}

	[Fact]
	public void RoverWhoseChestAnotherPlayerHasOpenShowsTheLock()
	{
		var db = Game(true);
		EGame.i.entityFactory.RegisterClass((int)EntityType.Vehicle, typeof(Vehicle));
		Set("vehicleFactory", new VehicleFactory());
		Set("packFactory", new Factory<string, Pack>("Packs"));
		gc.system ??= new GameObject().AddComponent<uSystem>(); // the client's effects are sized by its scale
		EdgeOverworld world = EGame.i.getOverworld();
		Vehicle rover = EGame.i.getVehicleFactory().Create(db.getTangible<VehicleData>(db.getTangible<ConsumableData>("RoverKit").targetTag), world, 10, 20);
		rover.Opener = new PlayerEntity(world, 12, 20, null); // not the local player
		world.entities.Add(rover.Opener);
		rover.update();
		Assert.NotNull(typeof(Vehicle).GetField("lockFX", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rover));
	}

	[Fact]
	public void OreProcessorTurnsIronOreIntoAnIronPlate()
	{
		var db = Game(true);
		Placeable processor = EdgeDynamicWorld.placeableFactory.Create(db.getTangible<PlaceableData>("OreProcessor"), EGame.i.getOverworld(),
			new[] { new Point(10, 10), new Point(10, 9), new Point(10, 8), new Point(11, 10), new Point(11, 9), new Point(11, 8) }, new[] { new Point(10, 11), new Point(11, 11) }, FixtureType.Floor);
		var player = (PlayerEntity)RuntimeHelpers.GetUninitializedObject(typeof(PlayerEntity)); // a player standing in it
		player.occupyingPlaceables = new List<Placeable> { processor };
		((PlayerEntity[])typeof(EGame).GetField("players", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EGame.i))[0] = player;
		ItemSlot input = ItemSlot.RegisterSlot("processor-in", GameSlot.Factory_Input_1), output = ItemSlot.RegisterSlot("processor-out", GameSlot.Factory_Output);
		try
		{
			Timer.time += 1;
			processor.script.OnActivate(player);
			input.Item.Set(new Item() { TangibleGUID = "IronOre", Charges = 1 }); // the page drops the ore in
			processor.OnGUIMessage("make_thing");
			Timer.time += 3;
			processor.script.OnActivate(player);
			Assert.Equal(("IronPlate", 1), (output.Item.TangibleGUID, output.Item.Charges));
			Assert.True(input.Item.isEmpty());
		}
		finally { ItemSlot.UnregisterSlot("processor-in"); ItemSlot.UnregisterSlot("processor-out"); }
	}

	[Fact]
	public void FabricatorWithoutAllowedBiomesCanBePlaced()
	{
		Game(true);
		var fabricator = new FabricatorData(LitJson.JsonMapper.ToObject("{\"guidstring\":\"Fab\",\"type\":\"fabricator\",\"name\":\"Fabricator\"}"));
		Assert.True(fabricator.CanPlace(null, EGame.i.getOverworld(), 10, 10));
	}

	[Fact]
	public void WorldLoadSkipsASavedWorldEventThatNoLongerExists()
	{
		Game(true);
		var saved = new MemoryStream();
		var writer = new BinaryWriter(saved);
		writer.Write(true); // what WorldEventManager.Save writes for a running event
		writer.Write("NoSuchWorldEvent");
		var data = new CustomData();
		data.set("lifeTime", 60f);
		data.Flush(writer);
		writer.Write(1234); // what the save holds next
		saved.Position = 0;
		var reader = new BinaryReader(saved);
		CustomData.OLD_VERSION = false; // a current save
		EGame.i.getOverworld().worldEventManager.Load(reader);
		Assert.Equal(1234, reader.ReadInt32());
	}

	// rock at (-1,9) and (-1,10) only: the wall beside a two-tall thing's rows
	class WallTerrain : ITerrain
	{
		public TerrainType GetForeground(int x, int y) { return x == -1 && (y == 9 || y == 10) ? TerrainType.Rock : TerrainType.Empty; }
		public TerrainType GetBackground(int x, int y) { return TerrainType.Empty; }
		public void SetForeground(int x, int y, TerrainType terrainType, bool batched = false) { }
		public void SetBackground(int x, int y, TerrainType terrainType, bool batched = false) { }
		public Placeable GetPlaceable(int x, int y) { return null; }
	}

	[Fact]
	public void TwoTallThingMountsOnTheWallBesideItsRows()
	{
		var data = (PlaceableData)RuntimeHelpers.GetUninitializedObject(typeof(PlaceableData));
		data.requiredArea = new Vector2(1, 2);
		Point[] area = new Point[2], fixture = null;
		Assert.True(Placeable.GetValidFixtureArea(new WallTerrain(), data, FixtureType.Left, 0, 10, ref area, ref fixture));
		Assert.Equal(new[] { new Point(0, 10), new Point(0, 9) }, area);
		Assert.Equal(new[] { new Point(-1, 10), new Point(-1, 9) }, fixture);
	}
}
