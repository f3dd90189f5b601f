/*
 * Plays a frame sequence from a tile sheet, driven by the time on its Timer rather than by
 * counting calls. update divides the elapsed time by frameTime to get a frame count. It maps that
 * count into sequence to pick the tile, and reports the frame to any onFrame listeners. draw then
 * renders that tile with GL, centred on the target through the pivot. One constructor takes an
 * explicit sheet and sequence. The other builds the sheet from AnimationData and sets the tile
 * size only once the image finishes loading.
 */
using System;
using UnityEngine;

public class Animation
{
    public AnimationSheet sheet;

    public Timer timer;

    public int[] sequence;

    public bool flipX;

    public bool flipY;

    public int frame;

    public int tile;

    public int loopCount;

    public float angle;

    public bool stop;

    public float frameTime;

    public Vector2 pivot = Vector2.zero;

    public float alpha = 1f;

    public float scaleRatio = 1f;

    public event OnFrame onFrame;

    public Animation(AnimationSheet sheet, float frameTime, int[] sequence, bool stop)
    {
        this.sheet = sheet;
        this.pivot = Vector2.zero;
        this.timer = new Timer(0.0);
        this.frameTime = frameTime;
        this.sequence = sequence;
        this.stop = stop;
        // The tile is set here so that a draw before the first update still shows the first frame.
        // An empty sequence throws here.
        this.tile = this.sequence[0];
    }

    public Animation(AnimationData data)
    {
        this.sheet = new AnimationSheet(data.path, 0, 0, "Custom/HueShader");
        this.sheet.image.loadCallback = delegate(string path, bool successful)
        {
            // The tile size is derived from the loaded image and the frame grid. For example, a
            // 384-pixel-wide image with 6 columns gives tiles 64 pixels wide.
            this.sheet.width = this.sheet.image.width / (int)data.animFrames.x;
            this.sheet.height = this.sheet.image.height / (int)data.animFrames.y;
        };
        this.timer = new Timer(0.0);
        // update treats this value as seconds per frame.
        this.frameTime = data.info.fps;
        this.sequence = data.info.frames;
        this.stop = !data.info.loop;
        this.tile = this.sequence[0];
    }

    /// <summary>
    /// Builds the run start to end, with end excluded; ToFrom(2, 5) gives [2, 3, 4]. Equal bounds
    /// give the single element [start]. An end below start makes a negative length, and the array
    /// allocation throws.
    /// </summary>
    public static int[] ToFrom(int start, int end)
    {
        int num = end - start;
        if (start == end)
        {
            num = 1;
        }
        int[] array = new int[num];
        for (int i = 0; i < num; i++)
        {
            array[i] = start + i;
        }
        return array;
    }

    public Animation rewind()
    {
        this.timer.set(0.0);
        this.loopCount = 0;
        this.tile = this.sequence[0];
        return this;
    }

    public void gotoFrame(int frame)
    {
        // Seeks by setting the timer to minus frame × frameTime; frame 3 at 0.11 s gives -0.33. It
        // then updates at once so frame and tile match the new time.
        this.timer.set((double)(this.frameTime * (float)(-(float)frame)));
        this.update();
    }

    public void gotoRandomFrame()
    {
        // The index is drawn from 0 up to, but not including, the sequence length.
        this.gotoFrame(Mathf.FloorToInt((float)(Engine.random.NextDouble() * (double)this.sequence.Length)));
    }

    public void update()
    {
        if (this.sheet.image == null)
        {
            return;
        }
        // This counts the whole frames elapsed. For example, 0.5 s at 0.11 s per frame gives 4.
        int num = (int)Math.Floor(this.timer.delta() / (double)this.frameTime);
        // Integer division already floors, so loopCount is the number of full passes. With 6
        // frames, frame counts 0–5 give 0 and 6–11 give 1.
        this.loopCount = Mathf.FloorToInt((float)(num / this.sequence.Length));
        // A non-looping animation holds its last frame once the first full pass is done.
        if (this.stop && this.loopCount > 0)
        {
            this.frame = this.sequence.Length - 1;
        }
        else
        {
            this.frame = num % this.sequence.Length;
        }
        // A negative frame count, such as one left by a negative timer, makes the C# remainder
        // negative. This check falls back to the first tile in that case.
        if (this.frame < this.sequence.Length && this.frame >= 0)
        {
            this.tile = this.sequence[this.frame];
        }
        else
        {
            this.tile = this.sequence[0];
        }
        if (this.onFrame != null)
        {
            this.onFrame(this.frame);
        }
    }

    public void draw(float targetX, float targetY, Color color)
    {
        if (this.sheet.image == null || this.sheet.image.material == null)
        {
            return;
        }
        // This is half the tile size in world units, from sheet pixels divided by the image scale
        // and then scaled. Adding the pivot and negating it centres the tile on the target point,
        // shifted by the pivot.
        Vector2 vector = new Vector2((float)this.sheet.width / (float)this.sheet.image.getScale() / 2f, (float)this.sheet.height / (float)this.sheet.image.getScale() / 2f);
        vector.x *= this.scaleRatio;
        vector.y *= this.scaleRatio;
        Vector2 vector2 = -(this.pivot + vector);
        GL.Begin(7);
        this.sheet.image.material.SetPass(0);
        // When alpha is not 1, it replaces the alpha of the given colour, and the tint's RGB is
        // kept.
        if (this.alpha != 1f)
        {
            GL.Color(new Color(color.r, color.g, color.b, this.alpha));
        }
        else
        {
            GL.Color(color);
        }
        this.sheet.image.drawTile(targetX, targetY, this.tile, this.sheet.width, this.sheet.height, vector2.x, vector2.y, this.flipX, this.flipY, this.angle, this.scaleRatio, 1f);
        GL.End();
    }
}
