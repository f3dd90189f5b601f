/*
 * An NPC script that keeps an NPC hovering near the placeable it is anchored to. The NPC ignores
 * terrain and wanders slowly. Whenever it drifts more than 2 units from a point just off the
 * anchor's middle, it is steered straight back. On non-clients, it shows "active" for 10 seconds
 * after each activation and "idle" otherwise.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[Factory("NPCs", "ArkcoMainFrame")]
public class ArkcoMainFrame : NPCScript
{
    private NPC npc;

    private Timer talkTimer = new Timer(10.0);

    public override void init()
    {
        base.init();
        this.npc = (NPC)this.scriptedEntity;
        this.npc.ignoreTerrain = true;
        this.npc.useNaviator = true;
        this.npc.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderPower = 0.25f
        });
        this.npc.nav.maxSpeed = 1f;
    }

    public override void OnAnchored(Placeable placeable)
    {
        this.npc.pos = this.npc.GetAnchor().Middle + new Vector2(0f, -1.5f);
    }

    public override void collideTerrain(TraceResult trace)
    {
        // Subtracting the wander target from itself sets it to zero after a terrain hit.
        this.npc.nav.steering.wanderTarget -= this.npc.nav.steering.wanderTarget;
        base.collideTerrain(trace);
    }

    public override void update()
    {
        base.update();
        if (this.npc.GetAnchor() == null)
        {
            return;
        }
        Vector2 vector = this.npc.GetAnchor().Middle + new Vector2(0f, -2f);
        // A squared distance over 4 means the NPC is more than 2 units from the point.
        if ((vector - this.npc.pos).sqrMagnitude > 4f)
        {
            this.npc.nav.steering.wanderTarget = (vector - this.npc.pos).normalized;
            this.npc.nav.forward = this.npc.nav.steering.wanderTarget;
            this.npc.nav.velocity = this.npc.nav.steering.wanderTarget;
        }
        // Vertical wander is scaled by 0.66 on every update, so up-and-down drift keeps shrinking.
        this.npc.nav.steering.wanderTarget.y = this.npc.nav.steering.wanderTarget.y * 0.66f;
        if (this.npc.currentAnim != null)
        {
            // The sprite mirrors whenever the NPC is moving in +x.
            this.npc.currentAnim.flipX = (this.npc.nav.forward.x > 0f);
        }
        if (gc.net.IsClient)
        {
            return;
        }
        string label = "idle";
        if (!this.talkTimer.expired())
        {
            label = "active";
        }
        // The animation is rewound only when the label changes, so a running clip is not restarted
        // every frame.
        if (this.npc.currentAnim != this.npc.anims[label])
        {
            this.npc.currentAnim = this.npc.anims[label];
            this.npc.currentAnim.rewind();
        }
    }

    public override void OnActivated(PlayerEntity player)
    {
        if (gc.net.IsClient)
        {
            return;
        }
        // Resetting the talk timer keeps the "active" label chosen for the next 10 seconds.
        this.talkTimer.reset();
    }
}
