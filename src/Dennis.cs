/*
 * NPC that hides while a ride is open and reappears when the ride closes or the ride timer runs
 * out; only the server changes its visibility.
 */
using UnityEngine;

using Jurassic.Library;

using Lidgren.Network;

[FactoryAttribute("NPCs", "Dennis")]
public class Dennis : NPCScript
{
    NPC npc;
    Timer rideTimer = new Timer(0);

    public override void init()
    {
        base.init();
        npc = (NPC)scriptedEntity;

        npc.ignoreTerrain = false;
        npc.gravityFactor = 1;
    }

    public override void OnAnchored(Placeable placeable)
    {
        // The NPC is placed 1.5 toward negative y from the anchor's middle.
        npc.pos = npc.GetAnchor().Middle + new Vector2(0, -1.5f);
    }

    public override void update()
    {
        if (gc.net.IsClient)
        {
            return;
        }

        // Reappears only when hidden and the ride timer has expired.
        if (!npc.visible && rideTimer.expired())
        {
            npc.GoVisible();
        }
    }

    public override void ActivateSpecial(string option, PlayerEntity player)
    {
        if (gc.net.IsClient)
        {
            return;
        }

        if (option == "OpenRide")
        {
            npc.GoInvisible();
            // The ride timer is set to 30 × 60 = 1800; update shows the NPC again once it expires.
            rideTimer.set(30 * 60);
        }
        if (option == "CloseRide")
        {
            npc.GoVisible();
            // Closing the ride ends the timer immediately, so a later check treats it as expired.
            rideTimer.forceDone();
        }
    }
}
