/*
 * Controls a flying NPC that hovers near its anchor and can escort one player after a dialog
 * option. The escort ends on the matching option, or when that player dies or leaves world 3. Each
 * update picks a target point, either near the anchor or beside the followed player, and steers
 * the navigator toward it once more than 2 units away. Other dialog options unlock lore entries or
 * store a dialog index on the player.
 */
using UnityEngine;
using System;
[FactoryAttribute("NPCs", "MrBrainly")]
public class MrBrainly : NPCScript {
    /// <summary>
    /// The player being escorted, or null when idle. following records that an escort was started.
    /// </summary>
    PlayerEntity followTarget;
    bool following = false;

    public override void init()
    {
        base.init();
        // Flies: terrain and gravity are ignored, and all movement goes through the navigator
        // steered in update.
        scriptedEntity.ignoreTerrain = true;
        scriptedEntity.gravityFactor = 0;
        scriptedEntity.useNaviator = true;
    }

    public override void OnAnchored(Placeable placeable)
    {
        var npc = (NPC)scriptedEntity;
        // Places the NPC at its rest spot, the anchor middle offset by (2.5, -1.5).
        scriptedEntity.pos = npc.GetAnchor().Middle + new Vector2(2.5f, -1.5f);
    }

    public override void update ()
    {
        var npc = (NPC)scriptedEntity;
        if (npc == null)
            return;

        if (npc.GetAnchor() == null)
            return;

        // The idle target is the anchor middle offset by (0, -1.5), 2.5 units lower in x than the
        // rest spot. After a snap back the gap is 2.5, and its square (6.25) is above 4, so the
        // NPC steers until it is within 2 units.
        Vector2 anchorTarget = npc.GetAnchor().Middle + new Vector2(0.0f, -1.5f);

        if (followTarget != null)
        {
            anchorTarget = followTarget.pos;
            // The follow point sits 5 units to +x of a flipped player, or 4.5 units to -x
            // otherwise, and 0.5 higher in y.
            anchorTarget.x += followTarget.Flipped ? 5.0f : -4.5f;
            anchorTarget.y += 0.5f;

            //when the player dies or leaves the world, stop following and teleport back to the original anchor point
            if(followTarget.health == 0 || followTarget._killed || followTarget.wasMurdered || followTarget.currentWorld == null || followTarget.currentWorld.worldID != 3){
                followTarget = null;
                following = false;
                anchorTarget = npc.GetAnchor().Middle + new Vector2(0.0f, -1.5f);
                scriptedEntity.pos = npc.GetAnchor().Middle + new Vector2(2.5f, -1.5f);
            }
        }
        else if (following)
        {
            following = false;
            scriptedEntity.pos = npc.GetAnchor().Middle + new Vector2(2.5f, -1.5f);
        }


        // Moves only when more than 2 units away, since a squared distance above 4 means a
        // distance above 2.
        if ((anchorTarget - npc.pos).sqrMagnitude > 4.0f)
        {
            //steer towards the anchor/target
            npc.nav.steering.wanderTarget = (anchorTarget - npc.pos).normalized;
            npc.nav.forward = npc.nav.steering.wanderTarget;

            // Beyond 5 units (squared distance 25) the velocity is the full offset. Closer than
            // that, it is the unit direction.
            if ((anchorTarget - npc.pos).sqrMagnitude > 25.0f)
                npc.nav.velocity = (anchorTarget - npc.pos);
            else
                npc.nav.velocity = npc.nav.steering.wanderTarget;

            // The speed cap is the squared distance, so 3 units away allows 9 and the NPC slows as
            // it arrives.
            npc.nav.maxSpeed = (anchorTarget - npc.pos).sqrMagnitude;
        }

        if (scriptedEntity.currentAnim != null)
            scriptedEntity.currentAnim.flipX = scriptedEntity.nav.forward.x > 0;
    }


    public override void ActivateSpecial(string option, PlayerEntity player)
    {
        switch (option)
        {
            //start
            case "MrBrainlyJob1":
            {
               
                Debug.Log("Filling mission 1 by " + player.name);
                Console.WriteLine("Filling mission 1 by " + player.name);
                
                // Only a free NPC starts an escort. If a second player picks this option while
                // someone is being escorted, it is ignored.
                if(followTarget == null)
                {
                    followTarget = player;
                    following = true;
                }
                break;
            }
            //stop
            case "MrBrainlyJob1Over":
             {
                
                Debug.Log("Stop following" + (followTarget == null));
                Console.WriteLine("Stop following" + (followTarget == null));
                
                // Only the escorted player can end the escort, after which the NPC snaps back to
                // its rest spot.
                if(player == followTarget)
                {
                     followTarget = null;
                     following = false;
                     var npc = (NPC)scriptedEntity;
                     scriptedEntity.pos = npc.GetAnchor().Middle + new Vector2(2.5f, -1.5f);
                }
                break;
            }
            case "MrBrainlyUnlock":
            {
                var testLore = EGame.i.getDatabase().getTangible<LoreData>("Hub_TestLore");
                // Unlocks entries 0 and 1 of the same lore record for the player.
                player.Stats.codex.UnlockLore(testLore, 0);
                player.Stats.codex.UnlockLore(testLore, 1);
                break;
            }
            // Each of these options stores its number minus one in the player's Npc1dialog value,
            // so "05ios" stores 4.
            case "01ios":  player.customData.set("Npc1dialog", 0);  break;
            case "02ios":  player.customData.set("Npc1dialog", 1);  break;
            case "03ios":  player.customData.set("Npc1dialog", 2);  break;
            case "04ios":  player.customData.set("Npc1dialog", 3);  break;
            case "05ios":  player.customData.set("Npc1dialog", 4);  break;
            case "06ios":  player.customData.set("Npc1dialog", 5);  break;
            case "07ios":  player.customData.set("Npc1dialog", 6);  break;
            case "08ios":  player.customData.set("Npc1dialog", 7);  break;
            case "09ios":  player.customData.set("Npc1dialog", 8);  break;
            case "10ios":  player.customData.set("Npc1dialog", 9);  break;
            case "11ios":  player.customData.set("Npc1dialog", 10);  break;
            case "12ios":  player.customData.set("Npc1dialog", 11); break;
            case "13ios":  player.customData.set("Npc1dialog", 12); break;
        }
    }
}
