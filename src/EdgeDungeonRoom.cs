/*
 * Dynamic world for dungeon rooms, created with biome set to None.
 */
using UnityEngine;

public class EdgeDungeonRoom : EdgeDynamicWorld
{
	public EdgeDungeonRoom(string name, int tileSize, TangibleDatabase database) : base(name, tileSize, database)
	{
		biomeMapping.setBiome(Biome.None);
	}
}
