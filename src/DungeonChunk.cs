/*
 * Fills a new dungeon chunk world with the static terrain type in both layers. It then clears the
 * foreground in a 10 by 10 block covering indices 45 to 54 and places an exit portal at 50, 54.
 * Changing terrainType affects every chunk generated afterwards.
 */
using UnityEngine;

[Factory("WorldGenerators", "DungeonChunk")]
public class DungeonChunk : AlternateWorldGenerator {
    
    
    public static TerrainType terrainType = TerrainType.Rock;

    public override void DoProcess(object userData)
    {
        for (int x = 0; x < this.width; x++)
        {
            for (int y = 0; y < this.height; y++)
            {
            
                this.terrain[y, x].foreground = DungeonChunk.terrainType;
                this.terrain[y, x].background = DungeonChunk.terrainType;
            }
        }

        // The carved block needs the terrain to be at least 55 cells in each direction.
        for (int x = 45; x < 55; x++)
        {
            for (int y = 45; y < 55; y++)
            {
                this.terrain[x, y].foreground = TerrainType.Empty;
            }
        }
        createExitPortal(userData, 50, 54);
    }
}
