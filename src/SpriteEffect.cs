/*
 * Base class for short-lived sprite effects run by SpriteEffectManager. By default isDone returns
 * true, so a plain instance is removed on its first update. Free raises onEffectRemoved for any
 * listeners.
 */
using UnityEngine;

public class SpriteEffect
{
    public EffectDepth depth;
    public Vector2 pos;
    public bool transformSpace = true;
    public bool transformFlip = true;
    public event onCallback onEffectRemoved;

    public virtual bool isDone()
    {
        return true;
    }

    public virtual void update()
    {
    }

    public virtual void draw(Vector2 offset, bool managerFlip)
    {
    }

    public virtual void Free()
    {
        if (onEffectRemoved != null)
        {
            onEffectRemoved();
        }
    }

    public virtual Image getImage()
    {
        return null;
    }
}
