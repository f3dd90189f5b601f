using UnityEngine;
using Xunit;

[Collection("gc")]
public class RespawnTests
{
	// Cryopod.Respawn warps the player (a Humanoid, 1.1 x 2.75 tiles from its top left) to the pod's Middle; the player then
	// falls with the speed its standing gravity gathered while it respawned (2.5 tiles a fixed step in a run), and must land
	// on the pod's floor, not a row into it, and walk on.
	[Fact]
	public void PlayerWarpedToTheShippedCryopodLandsOnItsFloorAndWalks()
	{
		gc.net = new Net();
		ThreadEvents.Reset();
		BuildSettings.Load();
		var db = new TangibleDatabase();
		db.loadTangibles(BuildSettings.Tangibles, () => { });
		EGame.i = null; // the world's images load once a game runs
		var world = new EdgeDynamicWorld(string.Empty, 32, db);
		var tiles = new Tile[12, 12];
		for (int x = 0; x < 12; x++)
			tiles[10, x].foreground = tiles[11, x].foreground = TerrainType.Rock;
		world.SetTerrain(tiles);
		world.width = world.height = 12;

		PlaceableData pod = db.getTangible<PlaceableData>("SimpleCryopod");
		Point[] area = new Point[(int)(pod.requiredArea.x * pod.requiredArea.y)], fixture = null;
		// Row 9 sits just above the rock, so the pod fits there on the floor.
		Assert.True(Placeable.GetValidFixtureArea(world, pod, FixtureType.Floor, 4, 9, ref area, ref fixture));
		Vector2 middle = EdgeDynamicWorld.placeableFactory.Create(pod, world, area, fixture, FixtureType.Floor, false, new CustomData()).Middle;

		// init has to run before the map is built with the default tile definitions.
		CollisionMap.init();
		var map = new CollisionMap(1, tiles, 12, 12, CollisionMap.defaultTileDef);
		TraceResult fall = map.trace(middle.x, middle.y, 0, 2.5f, 1.1f, 2.75f);
		// The player's top stops at the floor's top minus its height: 10 − 2.75 = 7.25.
		Assert.Equal(10 - 2.75f, fall.pos.y);
		TraceResult walk = map.trace(fall.pos.x, fall.pos.y, 0.2f, 0, 1.1f, 2.75f);
		// Moving 0.2 sideways must not be blocked, which would happen if the player ended up
		// inside the floor.
		Assert.Equal(fall.pos.x + 0.2f, walk.pos.x, 3);
	}
}
