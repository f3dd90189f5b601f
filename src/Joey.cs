/*
 * A companion NPC that floats at an offset from its anchor and can follow a player, speaking
 * context lines. When not a client, update steers it to a point beside the follow target. It stops
 * following when followTimer expires, when the target dies or is killed, or when the target leaves
 * world 3. It snaps back to the anchor when it drifts, and it picks an animation. ActivateSpecial
 * handles the follow, stay, hide and rejoin options, the last two of which JoeyCoffeeQuest
 * triggers. The server picks chat lines, and DoChat speaks them where not a server.
 */
using System;
using UnityEngine;

[Factory("NPCs", "Joey")]
public class Joey : NPCScript
{
    /// <summary>
    /// These values double as indexes into the 11-slot lastChatTimes and as the ids sent by
    /// SendDoChat, so they must stay 0 to 10 and match DoChat's switch.
    /// </summary>
    private enum ChatID
    {
        PlayerLowHealth = 0,
        CityItemsDiscovered = 1,
        CraterDiscovered = 2,
        NeroChamberDiscovered = 3,
        PlayerLowEquation = 4,
        PlayerLowShield = 5,
        PlayerReturnedToMain = 6,
        PlayerReturnedToParty = 7,
        PlayerLowEnergy = 8,
        PlayerXpReady = 9,
        PlayerInventoryFull = 10
    }

    private Vector2 anchorOffset = Vector2.zero;
    private PlayerEntity followTarget;
    private bool following;
    /// <summary>
    /// Holds the gc.system.Time of the last DoChat for each ChatID, indexed by the enum value.
    /// </summary>
    private double[] lastChatTimes;
    private NPC npc;
    /// <summary>
    /// chatTimer spaces out follow chats. coffeeTimer bounds how long the Bathroom option hides the
    /// NPC, and talkTimer keeps the talk animation after activation.
    /// </summary>
    private Timer chatTimer = new Timer(15d);
    private Timer coffeeTimer = new Timer(30d);
    private Timer followTimer = new Timer(1800d);
    private Timer talkTimer = new Timer(10d);

    public override void init()
    {
        base.init();
        // Every return to the anchor uses this offset, both when anchoring and when snapping back.
        anchorOffset = new Vector2(0f, 1.2f);
        npc = (NPC) scriptedEntity;
        npc.ignoreTerrain = true;
        npc.gravityFactor = 0f;
        npc.useNaviator = true;
        lastChatTimes = new double[11];
        for (var i = 0; i < lastChatTimes.Length; i++)
        {
            lastChatTimes[i] = 0.0;
        }

        npc.nearEntityRange = 50f;
    }

    public override void OnAnchored(Placeable placeable)
    {
        // The NPC teleports out, is moved to the anchor point and teleports in, so re-anchoring
        // shows as a teleport.
        npc.TeleportOut();
        npc.pos = (npc.GetAnchor().Middle + anchorOffset);
        npc.TeleportIn();
    }

    public override void update()
    {
        if (npc == null)
        {
            return;
        }

        if (npc.GetAnchor() == null)
        {
            return;
        }

        // Movement and animation are driven only off the client, and only once npc and its anchor
        // exist.
        if (gc.net.IsClient)
        {
            return;
        }

        var targetPos = npc.GetAnchor().Middle + anchorOffset;
        if (followTarget != null)
        {
            targetPos = followTarget.pos;
            // The target point sits 5 units to +x of the player when Flipped and 4.5 units to -x
            // otherwise, plus 0.5 in y.
            targetPos.x += followTarget.Flipped ? 5f : -4.5f;
            targetPos.y += 0.5f;
            npc.nav.steering.wanderTarget = (targetPos - npc.pos).normalized;
            npc.nav.forward = npc.nav.steering.wanderTarget;
            // Beyond 5 units (squared distance 25), velocity is the full offset; closer in, it is
            // the unit direction. maxSpeed is the squared distance, so at 3 units away the cap is
            // 9.
            if ((targetPos - npc.pos).sqrMagnitude > 25)
                npc.nav.velocity = (targetPos - npc.pos);
            else
                npc.nav.velocity = npc.nav.steering.wanderTarget;
            npc.nav.maxSpeed = (targetPos - npc.pos).sqrMagnitude;
            if (followTimer.expired() || followTarget.health == 0 || followTarget._killed ||
                followTarget.wasMurdered || followTarget.currentWorld == null ||
                followTarget.currentWorld.worldID != 3)
            {
                // Ending the follow puts the NPC straight back at its anchor point instead of
                // steering it there.
                followTarget = null;
                following = false;
                targetPos = (npc.GetAnchor().Middle + anchorOffset);
                npc.pos = (npc.GetAnchor().Middle + anchorOffset);
            }
        }
        else
        {
            // If following is still set but no target remains, the flag is cleared and the NPC is
            // placed at the anchor.
            if (following)
            {
                following = false;
                npc.pos = npc.GetAnchor().Middle + anchorOffset;
            }

            // After the Bathroom option hides the NPC and resets coffeeTimer, it reappears by
            // itself once coffeeTimer expires, unless RejoinParty brought it back first.
            if (!npc.visible && coffeeTimer.expired())
            {
                npc.TeleportIn();
                npc.GoVisible();
            }
        }

        if (followTarget == null)
        {
            // When not following, drifting more than 2 units (squared 4) from the anchor point
            // snaps the NPC back and zeroes its steering so it stays put.
            if ((targetPos - npc.pos).sqrMagnitude > 4)
            {
                npc.pos = (npc.GetAnchor().Middle + anchorOffset);
                npc.nav.steering.wanderTarget = Vector2.zero;
                npc.nav.forward = Vector2.zero;
                npc.nav.velocity = Vector2.zero;
                npc.nav.maxSpeed = 0f;
            }
        }

        if (npc.currentAnim != null)
            npc.currentAnim.flipX = npc.nav.forward.x > 0;
        // The follow animation overrides talk, and talk overrides idle. Talk lasts while talkTimer
        // runs after OnActivated resets it.
        var animName = "idle_open";
        if (!talkTimer.expired())
            animName = "idle_talk";
        if (followTarget != null)
        {
            CheckFollowChats();
            animName = "follow";
        }

        // The animation is swapped and rewound only on a change, so the current one isn't
        // restarted every frame.
        if (npc.currentAnim != npc.anims[animName])
        {
            npc.currentAnim = npc.anims[animName];
            npc.currentAnim.rewind();
        }
    }

    public override void ActivateSpecial(string option, PlayerEntity player)
    {
        switch (option)
        {
            // Only one player can be followed. A second Follow request is ignored, and the first
            // chat check waits 15.
            case "Joey_Follow":
                Console.WriteLine("Joey follows " + player.name);
                if (followTarget == null)
                {
                    followTarget = player;
                    following = true;
                    chatTimer.set(15.0);
                }

                break;
            case "Joey_Stay":
                Console.WriteLine("Joey stays " + (followTarget == null));
                // Only the player being followed can make the NPC stay.
                if (player == followTarget)
                {
                    followTarget = null;
                    following = false;
                    npc.pos = (npc.GetAnchor().Middle + anchorOffset);
                }

                break;
            case "Joey_Bathroom":
                coffeeTimer.reset();
                npc.TeleportOut();
                npc.GoInvisible();
                break;
            case "Joey_RejoinParty":
                npc.TeleportIn();
                npc.GoVisible();
                break;
        }
    }

    private void CheckFollowChats()
    {
        // Checks run in order after chatTimer expires, and each one also needs a random
        // IsChatAvailable roll. The first check that passes speaks and returns. If none does, the
        // next try comes in 5 instead of the 15 DoChat sets.
        if (!chatTimer.expired())
        {
            return;
        }

        // Health is cast to float for the ratio, so 15 of 100 gives 0.15, which is below 0.2.
        if (IsChatAvailable(ChatID.PlayerLowHealth) && followTarget.health / (float) followTarget.maxHealth < 0.2f)
        {
            DoChat(0);
            return;
        }

        // The PlayerLowEnergy line is triggered by the target's shield being zero.
        if (IsChatAvailable(ChatID.PlayerLowEnergy) && followTarget.shield == 0)
        {
            DoChat(8);
            return;
        }

        if (IsChatAvailable(ChatID.PlayerXpReady) &&
            followTarget.Stats.attributes[PlayerAttribute.ScienceXP] ==
            followTarget.Stats.attributes[PlayerAttribute.MaxScienceXP])
        {
            DoChat(9);
            return;
        }

        if (IsChatAvailable(ChatID.PlayerInventoryFull) && !followTarget.Container.inventory.HasEmptySlot())
        {
            DoChat(10);
            return;
        }

        // These three lines use bands of the NPC's own y position, with gaps between them: 0 to
        // 1900, 2100 to 3900 and 4100 to 5900.
        if (IsChatAvailable(ChatID.CityItemsDiscovered) && npc.pos.y > 0f && npc.pos.y < 1900f)
        {
            DoChat(1);
            return;
        }

        if (IsChatAvailable(ChatID.CraterDiscovered) && npc.pos.y > 2100f && npc.pos.y < 3900f)
        {
            DoChat(2);
            return;
        }

        if (IsChatAvailable(ChatID.NeroChamberDiscovered) && npc.pos.y > 4100f && npc.pos.y < 5900f)
        {
            DoChat(3);
            return;
        }

        // Unlike the other branches, this one does not return, so the checks below still run in
        // the same call.
        if (IsChatAvailable(ChatID.PlayerReturnedToParty) &&
            Vector2.Distance(npc.pos, npc.GetAnchor().GetPosition()) < 10f)
        {
            DoChat(7);
        }

        bool nearEquationCoin = false;
        bool nearShieldCoin = false;
        // The scan stops at the first null slot or as soon as either coin flag is set. Creatures
        // are matched by guid substring.
        for (int i = 0; i < npc.nearEntities.Length && !nearEquationCoin && !nearShieldCoin; i++)
        {
            if (npc.nearEntities[i] == null)
            {
                break;
            }

            if (npc.nearEntities[i].entityTypeID == EntityType.Creature)
            {
                if (((Creature) npc.nearEntities[i]).data.guid.Contains("EquationCoin"))
                {
                    nearEquationCoin = true;
                }

                if (((Creature) npc.nearEntities[i]).data.guid.Contains("ShieldCoin"))
                {
                    nearShieldCoin = true;
                }
            }
        }

        if (nearEquationCoin && IsChatAvailable(ChatID.PlayerLowEquation))
        {
            DoChat(4);
            return;
        }

        if (nearShieldCoin && IsChatAvailable(ChatID.PlayerLowShield))
        {
            DoChat(5);
            return;
        }

        if (followTarget.currentWorld.worldID != 3 && IsChatAvailable(ChatID.PlayerReturnedToMain))
        {
            DoChat(6);
            return;
        }

        chatTimer.set(5.0);
    }

    private bool IsChatAvailable(ChatID chat)
    {
        // Availability is a random roll that passes when npc.random.Next(0, 100) is below 10.
        if (npc.random.Next(0, 100) < 10)
        {
            return true;
        }

        return false;
    }

    public override void DoChat(int whichChat)
    {
        // Off the client, the chat timer restarts at 15 and the time is recorded. A server also
        // sends the chat id to clients.
        if (!gc.net.IsClient)
        {
            chatTimer.set(15.0);
            lastChatTimes[whichChat] = gc.system.Time;
            if (gc.net.IsServer)
            {
                npc.SendDoChat(whichChat);
            }
        }

        // Anything that is not a server speaks the line, so a game that is neither client nor
        // server runs both blocks.
        if (!gc.net.IsServer)
        {
            if (npc == null)
            {
                // npc is taken from scriptedEntity when it has not been set yet.
                npc = (NPC) scriptedEntity;
            }

            if (npc == null)
            {
                return;
            }

            switch ((ChatID) whichChat)
            {
                case ChatID.PlayerLowHealth:
                    npc.Chat.Speak("Joey_PlayerLowHealth");
                    break;
                case ChatID.CityItemsDiscovered:
                    npc.Chat.Speak("Joey_CityItemsDiscovered");
                    break;
                case ChatID.CraterDiscovered:
                    npc.Chat.Speak("Joey_CraterDiscovered");
                    break;
                case ChatID.NeroChamberDiscovered:
                    npc.Chat.Speak("Joey_NeroChamberDiscovered");
                    break;
                case ChatID.PlayerLowEquation:
                    npc.Chat.Speak("Joey_PlayerLowEquation");
                    break;
                case ChatID.PlayerLowShield:
                    npc.Chat.Speak("Joey_PlayerLowShield");
                    break;
                case ChatID.PlayerReturnedToMain:
                    npc.Chat.Speak("Joey_PlayerReturnedToMain");
                    break;
                case ChatID.PlayerReturnedToParty:
                    npc.Chat.Speak("Joey_PlayerReturnedToParty");
                    break;
                case ChatID.PlayerLowEnergy:
                    npc.Chat.Speak("Joey_PlayerLowEnergy");
                    break;
                case ChatID.PlayerXpReady:
                    npc.Chat.Speak("Joey_PlayerXpReady");
                    break;
                case ChatID.PlayerInventoryFull:
                    npc.Chat.Speak("Joey_PlayerInventoryFull");
                    break;
            }
        }
    }

    /// <summary>
    /// Activation only starts the talk animation window, and only off the client.
    /// </summary>
    public override void OnActivated(PlayerEntity player)
    {
        if (gc.net.IsClient)
        {
            return;
        }

        talkTimer.reset();
    }
}
