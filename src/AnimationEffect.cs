/*
 * A sprite effect that wraps one Animation. update advances the animation. draw copies the
 * effect's flips, angle, pivot and alpha into the animation on every call, so changes to these
 * fields take effect on the next frame. isDone decides when the effect is finished.
 */
using UnityEngine;

public class AnimationEffect : SpriteEffect
{
    public Animation anim;

    public bool flipX;

    public bool flipY;

    public bool done;

    private bool paused;

    public bool visible = true;

    public bool loop;

    public float angle;

    public Vector2 pivot;

    public bool freezeAtEnd;

    public float alpha = 1f;

    public AnimationEffect(float x, float y, string path, int width, int height, float frameTime, int[] frames, bool loop = false)
    {
        this.loop = loop;
        this.pos = new Vector2(x, y);
        // The animation is told to stop on its last frame exactly when the effect does not loop.
        this.anim = new Animation(new AnimationSheet(path, width, height, "Custom/HueShader"), frameTime, frames, !loop);
    }

    public bool Pause
    {
        get
        {
            return this.paused;
        }
        set
        {
            // The animation's timer is paused as well, so the frame holds still and does not jump
            // ahead on resume.
            this.paused = value;
            if (value)
            {
                this.anim.timer.pause();
            }
            else
            {
                this.anim.timer.unpause();
            }
        }
    }

    public override void update()
    {
        this.anim.update();
    }

    public override void draw(Vector2 offset, bool flipped)
    {
        if (!this.visible)
        {
            return;
        }
        this.anim.angle = this.angle;
        this.anim.flipX = this.flipX;
        float num = this.pos.x;
        // Mirroring in transform space negates the x offset and inverts the effect's own flipX.
        if (flipped && this.transformSpace)
        {
            this.anim.flipX = !this.flipX;
            num = -num;
        }
        this.anim.flipY = this.flipY;
        this.anim.pivot = this.pivot;
        this.anim.alpha = this.alpha;
        this.anim.draw(num + offset.x, this.pos.y + offset.y, Color.white);
    }

    public int getFrame()
    {
        return this.anim.frame;
    }

    public void setFrame(int index)
    {
        this.anim.gotoFrame(index);
    }

    public void setFrameTime(float speed)
    {
        this.anim.frameTime = speed;
    }

    public int getFrameCount()
    {
        return this.anim.sequence.Length;
    }

    /// <summary>
    /// An explicit done always ends the effect, and a paused effect never ends. A looping effect
    /// ends only through done. Otherwise the effect ends after its first full pass, unless
    /// freezeAtEnd holds it.
    /// </summary>
    public override bool isDone()
    {
        if (this.done)
        {
            return true;
        }
        if (this.paused)
        {
            return false;
        }
        if (this.loop)
        {
            return this.done;
        }
        return this.anim.loopCount != 0 && !this.freezeAtEnd;
    }

    public void reset()
    {
        this.done = false;
        this.anim.rewind();
    }

    /// <summary>
    /// Frees the sheet image before the base cleanup, when there is one.
    /// </summary>
    public override void Free()
    {
        Image image = this.getImage();
        if (image != null)
        {
            image.Free();
        }
        base.Free();
    }

    public override Image getImage()
    {
        if (this.anim != null && this.anim.sheet != null)
        {
            return this.anim.sheet.image;
        }
        return null;
    }
}
