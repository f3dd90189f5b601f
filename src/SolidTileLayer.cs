/*
 * Draws damage overlays on solid tiles. While the base renderer draws each tile, OnDrawTile
 * records the tiles that tileHealther reports as damaged. OnPostDrawAll then draws those tiles in
 * one GL quad batch per damage type, picking a crack frame from the remaining health. It then
 * draws an animated cooling overlay on heat-damaged tiles and clears the list so the next frame
 * starts empty.
 */
using UnityEngine;

public class SolidTileLayer : nTileRenderer
{
    Image[] tileDamageTypes;
    Image tileCooling;

    BetterList<TileRender> damagedTiles = new BetterList<TileRender>();

    public SolidTileLayer(EdgeMap map, string spriteSheet, int tileSize, EdgeWorld world, ushort[,] data, int width, int height)
        :
        base(map, spriteSheet, tileSize, world, data, width, height)
    {
        // There are five images, indexed by casting the loop counter to TileDamageType; each is
        // loaded from "gui/" plus that enum member's name.
        tileDamageTypes = new Image[5];
        for (int i = 0; i < 5; i++)
        {
            tileDamageTypes[i] = new Image("gui/" + (TileDamageType)i);
        }
        tileCooling = new Image("gui/TileCooling");
    }

    protected override void OnDrawTile(ushort tileIndex, ushort stackIndex, ushort x, ushort y)
    {
        //If the tile healther has an entry for this tile then it has been damaged and we want to show it's state
        if (map.tileHealther != null
            && map.tileHealther.HasDamagedState(x, y))
            damagedTiles.Add(new TileRender() { x = x, y = y, tileIndex = tileIndex });
    }

    protected override void OnPostDrawAll()
    {
        base.OnPostDrawAll();

        if (damagedTiles.size == 0)
        {
            damagedTiles.Clear();
            return;
        }

        //Render each type of damage on the tiles
        for (int type = 0; type < 5; type++)
        {
            if (tileDamageTypes[type].material == null) continue;

            // The material pass is set once per batch, so each damage type needs its own Begin/End
            // pair.
            GL.Begin(GL.QUADS);
            GL.Color(Color.white);
            tileDamageTypes[type].material.SetPass(0);
            for (int i = 0; i < damagedTiles.size; i++)
            {
                TileRender tile = damagedTiles[i];
                int X = tile.x;
                int Y = tile.y;

                //If the damage type isn't the one to draw then skip it
                if (map.tileHealther.GetDamageType(X, Y) != (TileDamageType)type) continue;
                //A tile never gets a damaged state if its disabled
                if (world.GetDisabled(X, Y)) continue;

                int health = map.tileHealther.GetHealth(X, Y);
                TerrainType tile2 = world.GetForeground(X, Y);
                // Empty foreground means the damage belongs to the background tile, so the
                // starting health comes from that tile.
                if (tile2 == TerrainType.Empty) tile2 = world.GetBackground(X, Y);

                float percentage = (float)health / (float)map.tileHealther.GetStartHealth(tile2);

                // The frame grows as health falls: full health (1.0) gives 0, half health gives 11
                // - 5 = 6, and zero health gives 11.
                int drawnTile = 11 - Mathf.FloorToInt(percentage * 11);

				tileDamageTypes[type].drawTile((float)X + 0.5f, (float)Y + 0.5f, drawnTile, tileSize, tileSize, false, false, GetFudgeValue(), 0, (float)(X * Y), -0.5f, -0.5f);
            }
            GL.End();
        }

        //Render any other damage states
        if (tileCooling.material != null)
        {
            GL.Begin(GL.QUADS);
            tileCooling.material.SetPass(0);

            for (int i = 0; i < damagedTiles.size; i++)
            {
                TileRender tile = damagedTiles.buffer[i];
                int X = tile.x;
                int Y = tile.y;

                if (map.tileHealther.GetDamageType(X, Y) != TileDamageType.Heat) continue;

                // The frame cycles through 12 frames at 11 frames per second. The X*Y offset keeps
                // neighbouring tiles from animating in step.
                tileCooling.drawTile((float)X, (float)Y, (int)Mathf.Repeat((Time.time + (X * Y)) * 11f, 12f), 32, 32, 0, 0, false, false, 0f, 1f, 1f);
            }
            GL.End();
        }

        damagedTiles.Clear();
    }
}
