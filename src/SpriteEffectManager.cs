/*
 * Runs sprite effects grouped into six depth layers. addEffect only queues an effect. update moves
 * queued effects into their layer lists, updates every effect, and unlinks and frees those that
 * report done. draw renders one layer, applying the manager's offset and flip only to effects that
 * opt in.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteEffectManager
{
    LockFreeQueue<SpriteEffect> addQueue = new LockFreeQueue<SpriteEffect>();
    /// <summary>
    /// One list per layer, indexed by the EffectDepth value cast to int. A depth outside 0–5 would
    /// throw when it is dequeued.
    /// </summary>
    LinkedList<SpriteEffect>[] spriteEffects = new LinkedList<SpriteEffect>[6];
    public bool flipped = false;
    public Vector2 objectSpaceOffset = Vector2.zero;

    public SpriteEffectManager()
    {
        for (int i = 0; i < 6; i++)
        {
            spriteEffects[i] = new LinkedList<SpriteEffect>();
        }
    }

    public void addEffect(EffectDepth depth, SpriteEffect effect)
    {
        effect.depth = depth;
        addQueue.Enqueue(effect);
    }

    public void update()
    {
        SpriteEffect n;
        
        // The queue is drained before the lists are walked, so new effects never change a list
        // during iteration. An effect becomes visible on the update after it is added.
        while (addQueue.TryDequeue(out n))
        {
            spriteEffects[(int)n.depth].AddLast(n);
        }

        for (int i = 0; i < spriteEffects.Length; i++)
        {
            LinkedListNode<SpriteEffect> node = spriteEffects[i].First;

            while (node != null)
            {
                SpriteEffect sb = node.Value;

                sb.update();

                if (sb.isDone())
                {
                    // The next node is taken before Remove, because a removed node is no longer
                    // linked into the list. Free runs only after the effect has been unlinked.
                    LinkedListNode<SpriteEffect> nextNode = node.Next;
                    spriteEffects[i].Remove(node);
                    node = nextNode;
                    sb.Free();
                }
                else
                {
                    node = node.Next;
                }
            }
        }
    }

    public void draw(EffectDepth depth)
    {
        GL.Color(Color.white);
        
        for (LinkedListNode<SpriteEffect> node = spriteEffects[(int)depth].First; node != null; node = node.Next)
        {
            SpriteEffect n = node.Value;

            bool flipValue = false;

            // An effect that opts out of transformFlip is always drawn unflipped, and one that
            // opts out of transformSpace is drawn with a zero offset.
            if (n.transformFlip)
            {
                flipValue = flipped;
            }

            if (n.transformSpace)
            {
                n.draw(objectSpaceOffset, flipValue);
            }
            else
            {
                n.draw(Vector2.zero, flipValue);
            }
        }
    }

}
