/*
 * Fills the whole map with rock, then carves a single winding tunnel in the foreground. The tunnel
 * comes from a random walk that starts at (200, 200) and stops once it comes within 100 cells of
 * any edge.
 */
using System;
using UnityEngine;

public class DungeonGenerator : WorldGenerator
{
    private Vector2 position;
    private Vector2 moveDirection = new Vector2(1, 0);
    private System.Random random = new System.Random();

    public override void DoProcess(object userData)
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                terrain[y, x].foreground = TerrainType.Rock;
                terrain[y, x].background = TerrainType.Rock;
            }
        }

        position = new Vector2(200f, 200f);

        while (true)
        {
            bool done = false;
            // Clears a 4 by 4 block per step: for x = 200 the loop covers 198 to 201.
            for (int xx = (int)position.x - 2; xx < position.x + 2; xx++)
            {
                for (int yy = (int)position.y - 2; yy < position.y + 2; yy++)
                {
                    terrain[yy, xx].foreground = TerrainType.Empty;
                }
            }

            if (done)
            {
                break;
            }

            position += moveDirection;
            moveDirection.x += random.Range(-0.4f, 0.4f);
            moveDirection.y += random.Range(-0.4f, 0.4f);
            // Each axis is nudged by up to 0.4 and the vector is normalized, so every step has
            // length one in a slowly turning direction.
            moveDirection.Normalize();

            if (position.x > width - 100 || position.x <= 100f || position.y > height - 100 || position.y <= 100f)
            {
                break;
            }
        }
    }
}
