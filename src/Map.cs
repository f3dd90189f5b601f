/*
 * A grid of ushort tile IDs addressed in world units. Get and set divide coordinates by tileSize
 * to find the cell and index data as [row, column]. Reads outside width by height return 0; writes
 * outside are ignored.
 */
using UnityEngine;
public class Map {

	public ushort[,] data;
	public int tileSize = 8;
	public int width = 1;
	public int height = 1;
	public string name;

	public Map(){
		
	}
	
	public Map(int tileSize, ushort[,] data, int width, int height)
	{
		this.tileSize = tileSize;
		this.data = data;
		this.height = height;
		this.width = width; 
	}

	public int getTile (int x, int y)
	{


		// The division is integer division before FloorToInt: x = 20 with tileSize 8 gives column
		// 2.
		int nx = Mathf.FloorToInt (x / tileSize);
		int ny = Mathf.FloorToInt (y / tileSize);

		if (nx < 0 || nx >= width || ny < 0 || ny >= height)
			return 0;
		return data [ny, nx];
	}

	public void setTile (int x, int y, ushort tile)
	{

		int nx = Mathf.FloorToInt (x / tileSize);
		int ny = Mathf.FloorToInt (y / tileSize);
		if (nx < 0 || nx >= width || ny < 0 || ny >= height)
			return;
		data [ny, nx] = tile;
	}
}
