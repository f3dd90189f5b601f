/*
 * NPC script that anchors the NPC above its placeable and plays Talk while the talk timer runs
 * after an activation, and Idle otherwise. When gc.net.IsClient is true, the animation is not
 * changed and the timer is not restarted.
 */
using System;

using Jurassic;
using Jurassic.Library;

using UnityEngine;

using Random = System.Random;

[Factory("NPCs", "Zed")]
public class Zed : NPCScript
{
    private NPC npc;

    /// <summary>
    /// Reset on each activation; until it expires, update picks Talk.
    /// </summary>
    private Timer talkTimer = new Timer(10);

    public override void init()
    {
        base.init();
        npc = (NPC)scriptedEntity;
        npc.ignoreTerrain = false;
        npc.gravityFactor = 1;
    }

    public override void OnAnchored(Placeable placeable)
    {
        // Places the NPC 1.5 units toward negative y from the anchor's middle.
        npc.pos = npc.GetAnchor().Middle + new Vector2(0, -1.5f);
    }

    public override void collideTerrain(TraceResult trace)
    {
        base.collideTerrain(trace);
    }

    public override void update()
    {
        if (gc.net.IsClient) return;

        string targetAnim = "Idle";
        if (!talkTimer.expired())
        {
            targetAnim = "Talk";
        }
        
        // Switching only when the animation differs keeps the current one from being rewound every
        // frame.
        if (npc.currentAnim != npc.anims[targetAnim])
        {
            npc.currentAnim = npc.anims[targetAnim];
            npc.currentAnim.rewind();
        }
    }

    public override void OnActivated(PlayerEntity player)
    {
        if (gc.net.IsClient) return;
        talkTimer.reset();
    }
}
