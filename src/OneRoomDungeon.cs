/*
 * Sets up a dungeon with no generated layout: the root room becomes the deepest room, and the
 * ready callback runs right away with the dungeon's ID.
 */
using UnityEngine;

[Factory("Dungeons", "OneRoomDungeon")]
public class OneRoomDungeon : DungeonScript {

	public override void Generate(Dungeon dungeon, DungeonRoom rootRoom, OnDungeonReady dungeonReady)
	{
		Debug.Log("This is when there is not actually a dungeon");
		dungeon.deepestRoom = rootRoom;
		dungeonReady(dungeon.ID);
	}
}
