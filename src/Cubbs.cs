/*
 * NPC script that loops one animation while idle and switches to another until talkTimer expires
 * after a player activates it. The server drives the timer and the animation; clients return
 * early.
 */
using UnityEngine;


[FactoryAttribute("NPCs", "Cubbs")]
public class Cubbs : NPCScript
{
    Timer talkTimer = new Timer(10);
    NPC npc;

    public override void init()
    {
        base.init();
        npc = (NPC)scriptedEntity;
        scriptedEntity.ignoreTerrain = false;
        npc.gravityFactor = 1;
    }

    public override void OnAnchored(Placeable placeable)
    {
        npc.pos = npc.GetAnchor().Middle + new Vector2(0, -1.5f);
    }

    public override void update()
    {
        base.update();

        if (gc.net.IsClient)
            return;

        string anim = f.S.A.jn(-1639519566);
        if (!talkTimer.expired())
            anim = f.S.A.jn(-1639519582);

        // The animation is only rewound when it changes, so a running animation is not restarted
        // every update.
        if (npc.currentAnim != npc.anims[anim])
        {
            npc.currentAnim = npc.anims[anim];
            npc.currentAnim.rewind();
        }
    }

    public override void OnActivated(PlayerEntity player)
    {
        if (gc.net.IsClient)
            return;

        talkTimer.reset();
    }


}
