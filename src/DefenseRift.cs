/*
 * Manages a defense rift. On the server, OnCreate spawns the DefensePlatform creature named in the
 * rift data and listens to its entity events; the platform calls OnPlatformActivated to move the
 * rift into phase 2. OnUpdate, once per updateTimer period, gathers players near the platform,
 * gives each the rift quest and refreshes its goals. It also fails and drops players who stray too
 * far. The platform's death decides the outcome: a murder fails every tracked quest and removes
 * the rift, while any other kill completes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using UnityEngine;

using Lidgren.Network;

[FactoryAttribute("Rifts", "Defense")]
public class DefenseRift : RiftBehaviour
{
    public int finaleCreatures = -1;

    private DefensePlatform platform;
    /// <summary>
    /// Players taking part in the quest. They are added by the periodic search or by activating the
    /// platform, and removed only by distance.
    /// </summary>
    private List<PlayerEntity> activePlayers = new List<PlayerEntity>();

    /// <summary>
    /// Nearby players are searched for every 5, and quest state is refreshed every 1.
    /// </summary>
    private Timer playerSearchTimer = new Timer(5);
    private Timer updateTimer = new Timer(1);

    private string questGUID = string.Empty;

    private bool murdered;


    private Vector2 centerV2;

    public override void OnCreate()
    {
        Debug.Log("DefenseRift, data: " + rift.riftData.guid);

        rift.lockTiles = false;
        rift.ShowCircle = false;

        // The rift point is copied into a Vector2 for the distance checks in OnUpdate.
        centerV2.x = rift.Point.x;
        centerV2.y = rift.Point.y;

        // Clients stop after the visual setup; the platform, events and quests exist only on the
        // server.
        if (gc.net.IsClient)
        {
            return;
        }

        // spawn platform
        string platformGuid = String.Empty;
        if (rift.riftData.customData.getString("PlatformGUID", out platformGuid, String.Empty))
        {
            CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(platformGuid);

            // The platform is spawned offset by (-2.5, -3.5) from the rift point and linked back
            // to this rift.
            Creature creature = EGame.i.getCreatureFactory().Create(data, rift.world, rift.Point.x - 2.5f, rift.Point.y - 3.5f, false);
            platform = (DefensePlatform)creature.script;
            platform.rift = rift;

            // This handler is what ties the platform's death to the quest outcome.
            creature.onEntityEvent += new OnEntityEvent(defense_onEntityEvent);
        }
        else
        {
            // Without a PlatformGUID the rift removes itself right away.
            rift.Remove(false);
        }

        rift.riftData.customData.getString("questGUID", out questGUID, "Rift_Defense");
    }

    public override void OnRemove()
    {
        base.OnRemove();

        // The platform dies along with the rift. The field stays null on clients and when no
        // platform was configured.
        if (platform != null)
        {
            platform.scriptedEntity.kill();
        }
    }

    private bool defense_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (gc.net.IsClient)
        {
            return true;
        }

        // A murder removes the rift and fails every tracked quest. The murdered flag makes any
        // later kill event skip the completion branch.
        if (evt == EntityEvent.murdered)
        {
            rift.Remove(false);

            murdered = true;
            for (int i = 0; i < activePlayers.Count; i++)
            {
                Quest aQuest = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
                if (aQuest != null)
                {
                    RiftQuest questScript = (RiftQuest)aQuest.script;
                    questScript.UpdateRiftState(rift, aQuest, QuestState.Failed);
                }
            }
        }
        else if (evt == EntityEvent.kill)
        {
            // A kill with no earlier murder completes every tracked quest, then calls
            // rift.Remove(true).
            if (!murdered)
            {
                for (int i = 0; i < activePlayers.Count; i++)
                {
                    Quest aQuest = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
                    if (aQuest != null)
                    {
                        RiftQuest questScript = (RiftQuest)aQuest.script;
                        questScript.UpdateRiftState(rift, aQuest, QuestState.Complete);
                    }
                }
                rift.Remove(true);
            }
        }

        // Always returns true.
        return true;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (gc.net.IsClient)
        {
            return;
        }

        // The whole quest update runs at most once per updateTimer period.
        if (!updateTimer.expired())
        {
            return;
        }

        updateTimer.reset();

        // spawn players
        if (playerSearchTimer.expired() && GetPhase() == 2)
        {
            // The search runs only in phase 2. The timer isn't reset while the phase differs, so
            // the first throttled update in phase 2 searches at once. Only the first n results are
            // read, up to 16.
            playerSearchTimer.reset();
            Entity[] results = new Entity[16];
            int n = rift.world.getEntitiesInRange(platform.scriptedEntity.pos, rift.Range, null, ref results);
            for (int i = 0; i < n; i++)
            {
                if (results[i].entityTypeID == (int)EntityType.Player)
                {
                    PlayerEntity pE = (PlayerEntity)results[i];
                    if (!activePlayers.Contains(pE))
                    {
                        activePlayers.Add(pE);
                    }
                }
            }
        }

        // update quest
        List<PlayerEntity> removePlayers = new List<PlayerEntity>();
        for (int i = 0; i < activePlayers.Count; i++)
        {
            Quest aQuest = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
            // A player is dropped only when more than twice Range from both the rift centre and
            // the platform; with Range 20, that means beyond 40 from each.
            if (Vector2.Distance(activePlayers[i].pos, centerV2) > rift.Range * 2
                && Vector2.Distance(activePlayers[i].pos, platform.scriptedEntity.pos) > rift.Range * 2)
            {
                removePlayers.Add(activePlayers[i]);
                // Leaving doesn't fail a quest that is already complete.
                if (aQuest != null && aQuest.State != QuestState.Complete)
                {
                    RiftQuest questScript = (RiftQuest)aQuest.script;
                    questScript.UpdateRiftState(rift, aQuest, QuestState.Failed);
                }
            }
            else
            {
                // A player in range with no active quest is given one, and it is fetched again so
                // the block below can set it up.
                if (aQuest == null)
                {
                    activePlayers[i].Stats.quests.AddQuest(questGUID, 0);
                    aQuest = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
                }
                if (aQuest != null)
                {
                    RiftQuest questScript = (RiftQuest)aQuest.script;
                    // Setup, the Active state and the goal texts are re-sent on every throttled
                    // update.
                    questScript.RiftSetup(rift, aQuest);
                    questScript.UpdateRiftState(rift, aQuest, QuestState.Active);
                    // Before phase 2 the goal asks for the portal pickup; in phase 2 it shows the
                    // remaining rift.Time.
                    if (rift.Phase < 2)
                    {
                        questScript.UpdateRiftGoal(rift, aQuest, 0, "Pick up the portal", false);
                        questScript.UpdateRiftGoal(rift, aQuest, 1, string.Empty, false);
                    }
                    else
                    {
                        questScript.UpdateRiftGoal(rift, aQuest, 0, "Last until time is up!", false);
                        questScript.UpdateRiftGoal(rift, aQuest, 1, "Time: " + rift.Time, false);
                    }
                }
            }
        }

        // Removal waits until after the indexed loop so its indexes stay valid.
        for (int i = 0; i < removePlayers.Count; i++)
        {
            activePlayers.Remove(removePlayers[i]);
        }
    }

    public void OnPlatformActivated(PlayerEntity player)
    {
        // The activator is tracked even if the periodic search hasn't found them yet.
        if (!activePlayers.Contains(player))
        {
            activePlayers.Add(player);
        }

        // Only a rift not yet in phase 2 is moved there and given its full maxLifetime.
        if (GetPhase() < 2)
        {
            rift.SetPhase(2);
            rift.SetTimeLeft(rift.riftData.maxLifetime);
        }
    }

}
