/*
 * Draws a tile map straight through GL quads from a single tileset image, limited to a window
 * around a given tile. Stored values plus tileOffset are 1-based tile numbers; zero and below mean
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackgroundMap : Map {
    public Image tiles;
    public UnityEngine.Vector2 scroll = UnityEngine.Vector2.zero;
    public string tilesetName = "";
    public bool repeat;
    public bool enabled = true;
    public bool foreground;
    public bool preRender;
    public bool debugChunks;

    public int tileOffset;

    public int chunkSize = 512;

    public Dictionary<string, Animation> anims = new Dictionary<string, Animation>();

    public BackgroundMap(int tileSize, ushort[,] data, int width, int height, string tileset) : base(tileSize, data, width, height) {
        this.setTileset(tileset);
    }

    public Color Color {
        get { return tiles.color; } set { tiles.color = value; }
    }

    public void setTileset(string tileset) {
        this.tilesetName = tileset;
        this.tiles = new Image(this.tilesetName);
    }

    public void setScreenPosition(float x, float y) {
        scroll.x = x;
        scroll.y = y;
    }
    
    public virtual void drawTiled(int xstart, int ystart, int xrange, int yrange) {
        if (tiles.material == null) {
            return;
        }

        // The window is centred on (xstart, ystart) and clamped to the map: xstart 3 with xrange
        // 20 covers columns 0 to 12.
        var x0 = Mathf.Clamp(xstart - xrange / 2, 0,      width);
        var y0 = Mathf.Clamp(ystart - yrange / 2, 0, height);
        var x1 = Mathf.Clamp(xstart + xrange / 2, 0,      width);
        var y1 = Mathf.Clamp(ystart + yrange / 2, 0, height);
        
        // Number of whole tiles in the sheet: a 256 by 128 sheet with 16-pixel tiles holds 128,
        // and ids above that are skipped.
        var oldTiles = tiles.width / tileSize * (tiles.height / tileSize);

        GL.Begin(GL.QUADS);
        tiles.material.SetPass(0);
        
        for (var i = x0; i < x1; i++) {
            for (var j = y0; j < y1; j++) {
                var tid = data[j, i] + tileOffset;
                if (tid <= 0)
                    continue;

                if (tid > oldTiles) continue;

                // Ids are 1-based, so the sheet index is one less.
                tiles.drawTile(i, j, tid - 1, tileSize, tileSize, false, false);
            }
        }

        GL.End();
    }
    
}
