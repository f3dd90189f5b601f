/// <summary>
/// Per-tile access to foreground and background terrain types and to placeables at integer x,y;
/// both setters take an optional batched flag that defaults to false.
/// </summary>
public interface ITerrain
{
	TerrainType GetForeground(int x, int y);

	TerrainType GetBackground(int x, int y);

	void SetForeground(int x, int y, TerrainType terrainType, bool batched = false);

	void SetBackground(int x, int y, TerrainType terrainType, bool batched = false);

	Placeable GetPlaceable(int x, int y);
}
