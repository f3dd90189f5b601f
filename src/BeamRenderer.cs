/*
 * Draws an animated beam between two points as a row of rotated tiles from one image inside a
 * single GL quad batch. Body tiles cycle through frame indices 0 to 3, while the start cap and the
 * hit and open end caps use indices offset by frames, 2×frames and 3×frames.
 */
using System;
using UnityEngine;

public class BeamRenderer
{
    private Image beam;
    private float width, height;
    private int tileWidth, tileHeight;
    private int frames;
    private float fps;
    private Timer timer;
    public Color color = Color.white;

    public BeamRenderer(string path, float fps, int frames, int tileWidth, int tileHeight)
    {
        this.beam = new Image(path);
        this.fps = fps;
        this.frames = frames;
        this.tileWidth = tileWidth;
        this.tileHeight = tileHeight;
        // Tile size in world units is the pixel size over the system scale, so 32 px at scale 16
        // gives 2 units.
        this.width = (float)tileWidth / (float)gc.system.scale;
        this.height = (float)tileHeight / (float)gc.system.scale;
        this.timer = new Timer(0);
    }

    public void draw(float startX, float startY, float endX, float endY, bool endHit)
    {
        // Nothing is drawn until the image has a material.
        if (beam.material == null) return;
        Vector2 start = new Vector2(startX, startY);
        Vector2 end = new Vector2(endX, endY);
        Vector2 direction = end - start;
        float len = direction.magnitude;
        direction.Normalize();
        // The angle is in degrees, as drawTile receives it.
        float angle = Mathf.Atan2(direction.y, direction.x) * 180.0f / Mathf.PI;

        float length = (len / width) - width / 2;
        // Whole body tiles and the leftover fraction: a length of 5.5 with width 2 gives 2 tiles
        // and a remainder of 0.75.
        int tiles = Mathf.FloorToInt(len / width);
        float remainder = (len / width) - tiles;

        GL.Begin(GL.QUADS);
        GL.Color(color);
        beam.material.SetPass(0);

        // Elapsed timer time over fps picks the frame, wrapped by the frame count; delta 0.5 with
        // fps 0.1 and 4 frames gives 5 % 4 = 1.
        int timerFrame = (int)Math.Floor(timer.delta() / fps);
        int currentFrame = timerFrame % frames;

        //Draw repeating centers (Special logic to make sure the animation is ticked right)
        for (var i = 0; i < tiles; i++)
        {
            Vector2 pos = direction * (i + 0.25f) * width + start;
            // Each tile adds its index to the frame, so neighbouring tiles show different frames
            // of the four-step cycle.
            beam.drawTile(pos.x, pos.y, (int)Mathf.Repeat(i + currentFrame, 4), tileWidth, tileHeight, 0, -height / 2, false, false, angle, 1, 1);
        }

        //Draw the start and end pieces.
        Vector2 cap2 = direction * (tiles + 0.25f) * width + start;
        // The tile after the last whole one passes remainder instead of 1 as its final argument.
        beam.drawTile(cap2.x, cap2.y, (int)Mathf.Repeat(tiles + currentFrame, 4), tileWidth, tileHeight, 0, -height / 2, false, false, angle, 1, remainder);

        // Start cap from the second frame range.
        beam.drawTile(start.x, start.y, currentFrame + frames, tileWidth, tileHeight, 0, -height / 2, false, false, angle, 1, 1);
        Vector2 cap = direction * (length + 0.25f) * width + start;


        // endHit picks the third frame range, otherwise the fourth is used.
        if (endHit)
            beam.drawTile(cap.x, cap.y, currentFrame + frames * 2, tileWidth, tileHeight, 0, -height / 2, false, false, angle, 1, 1);
        else
            beam.drawTile(cap.x, cap.y, currentFrame + frames * 3, tileWidth, tileHeight, 0, -height / 2, false, false, angle, 1, 1);

        GL.End();
    }
}
