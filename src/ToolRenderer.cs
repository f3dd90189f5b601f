/*
 * Draws a held tool as up to seven layered sprite parts plus an optional detail sprite, overlay
 * animation and muzzle flare, all placed from one anchor point with a shared offset, pivot and
 * rotation. The setters load parts and effects and switch them on, and clear switches them off
 * again. Fire shows the flare and restarts the recoil timer. Each frame, draw reads that timer to
 * push the parts back along the tool's angle, and the push fades to zero as the timer runs out.
 */
using System;
using UnityEngine;

public class ToolRenderer
{
    /// <summary>
    /// Indexed by (int)ToolPart. partVisible is a parallel array, and a slot is drawn only once
    /// setToolPart has marked it.
    /// </summary>
    public Image[] toolParts = new Image[7];
    private bool[] partVisible = new bool[7];

    private Image detail;
    public Vector2 detailOffset;
    public Vector2 detailPivot;
    private Animation overlayFX;
    private Animation muzzleFlare;

    public Vector2 offset = Vector2.zero;
    public Vector2 pivot = Vector2.zero;
    public Vector2 muzzle = Vector2.zero;
    public Vector2 ejector = Vector2.zero;

    public float recoilDistance = 0.0f;
    public Timer recoilTimer = new Timer(0.2);

    public Color detailColor = Color.white;
    public Color color = Color.white;

    public bool visible = true;
    private bool showDetail = false;
    private bool showOverlayFX = false;

    public ToolRenderer()
    {
        for (int i = 0; i < toolParts.Length; i++)
        {
            toolParts[i] = new Image();
        }
        detail = new Image();
    }

    public void setToolPart(ToolPart part, String path)
    {
        toolParts[(int)part].path = path;
        toolParts[(int)part].loaded = false;
        toolParts[(int)part].load(null);

        partVisible[(int)part] = true;
    }

    public void setDetail(String path)
    {
        detail.path = path;
        detail.loaded = false;
        detail.load(null);

        showDetail = true;
    }

    public void setOverlayFX(AnimationSheet sheet, float frameTime, int[] frames, bool stop)
    {
        overlayFX = new Animation(sheet, frameTime, frames, stop);
        showOverlayFX = true;
    }

    public void setMuzzleFlare(AnimationSheet sheet, float frameTime, int[] frames)
    {
        muzzleFlare = new Animation(sheet, frameTime, frames, true);
        // The flare starts invisible. Fire sets its alpha to 1 and rewinds it, and draw shows it
        // only while its loopCount is zero.
        muzzleFlare.alpha = 0.0f;
    }

    public void Fire()
    {
        muzzleFlare.alpha = 1.0f;
        muzzleFlare.rewind();

        if (recoilDistance > 0)
        {
            recoilTimer.reset();
        }
    }

    public void clear()
    {
        for (int i = 0; i < partVisible.Length; i++)
        {
            toolParts[i].path = "";
            toolParts[i].loaded = false;

            partVisible[i] = false;
        }
        color = Color.white;
        detailColor = Color.white;
        showDetail = false;
        showOverlayFX = false;
        // With the flare dropped, draw skips it until setMuzzleFlare is called again. Part paths
        // are emptied but not reloaded.
        muzzleFlare = null;
    }

    public void SetRecoil(float distance, float duration)
    {
        recoilDistance = distance;
        recoilTimer.set(duration);
        // The distance and duration are stored here, but recoil only plays after Fire calls reset,
        // and only when the distance is above zero.
        recoilTimer.forceDone();
    }

    /// <summary>
    /// Returns true as soon as any slot is marked visible, and false after clear or before any
    /// setToolPart.
    /// </summary>
    public bool IsPartVisible()
    {
        for (int i = 0; i < partVisible.Length; i++)
        {
            if (partVisible[i])
            {
                return true;
            }
        }
        return false;
    }

    public void draw(float x, float y, float rotation, bool flip)
    {
        if (!visible)
        {
            return;
        }

        if (flip)
        {
            // Flipping turns the angle half a turn before recoil is worked out, so the trig below
            // sees the mirrored angle.
            rotation -= 180;
        }
        float xOff = offset.x;
        float yOff = offset.y;
        // Recoil points back along the angle and is scaled by one minus the clamped timer ratio.
        // Example: distance 0.2, rotation 60 and ratio 0.5 give recoilX = -0.2*0.5*0.5 = -0.05 and
        // recoilY = 0.2*0.866*0.5 ≈ 0.087, which the 0 to 90 check below turns into -0.087.
        float recoilX = -recoilDistance * Mathf.Cos(Mathf.Deg2Rad * Mathf.Abs(rotation)) * (1 - Mathf.Clamp(recoilTimer.ratio(), 0f, 1f));
        float recoilY = recoilDistance * Mathf.Sin(Mathf.Deg2Rad * Mathf.Abs(rotation)) * (1 - Mathf.Clamp(recoilTimer.ratio(), 0f, 1f));
        if (flip)
        {
            xOff = -xOff;
            recoilX = -recoilX;
            recoilY = -recoilY;
        }

        if ( rotation > 0 && rotation < 90 )
        {
            recoilY = -recoilY;
        }

        for (int i = 0; i < toolParts.Length; i++)
        {
            if (!partVisible[i])
                continue;

            GL.Begin( GL.QUADS );
            GL.Color( color );
            // Each part gets its own quad batch and colour, and parts are drawn in slot order.
            toolParts[i].draw(x + xOff + recoilX, y + yOff + recoilY, pivot.x, pivot.y, rotation, flip, false);
            GL.End();
        }

        if (showDetail)
        {
            if (detailColor != color)
                GL.Color(detailColor);
            // The detail gets no recoil. It turns about its own pivot added to the tool pivot, and
            // its colour is swapped in only when it differs from the tool colour, then swapped
            // back afterwards.
            Vector2 revPivot = detailPivot + pivot;

            GL.Begin(GL.QUADS);
            detail.draw(x + xOff, y + yOff, revPivot.x, revPivot.y, rotation, flip, false);
            GL.End();

            if (detailColor != color)
                GL.Color(color);
        }

        if (showOverlayFX && overlayFX != null)
        {
            overlayFX.update();

            Vector2 centerOffset = new Vector2((float)overlayFX.sheet.width / (float)gc.system.scale * 0.5f, (float)overlayFX.sheet.height / (float)gc.system.scale * 0.5f);
            overlayFX.pivot = -(pivot + centerOffset);
            overlayFX.angle = rotation;
            overlayFX.flipX = flip;
            overlayFX.draw(x + xOff, y + yOff, color);
        }

        if (muzzleFlare != null && muzzleFlare.loopCount == 0)
        {
            muzzleFlare.update();
            muzzleFlare.pivot = -muzzle;
            muzzleFlare.angle = rotation;
            muzzleFlare.flipX = flip;
            muzzleFlare.draw(x + xOff, y + yOff, Color.white);
        }
    }

}
