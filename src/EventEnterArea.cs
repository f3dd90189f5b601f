/*
 * Drives a predefined-event stage that ends once every player in the event's area stands within
 * range of the nearest target placeable. On activation or wake, the non-client side collects the
 * placeables in the area that match both nameTag and GUID. On each timer expiry, OnUpdate finds
 * each player's squared distance to the nearest collected placeable and keeps the largest. The
 * stage advances when that worst case falls inside range.
 */
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

[PEStageField("range", PredefinedEventFieldType.FloatField, true, "Distance in tile units all players inside the PE must stand near the targeted placeable")]
[Factory("PredefinedEvents", "EventEnterArea")]
[PEStageField("targetGUID", PredefinedEventFieldType.StringField, true, "guid of the placeable that you must stand near")]
[PEStageField("targetName", PredefinedEventFieldType.StringField, true, "nameTag of the placeable that you must stand near")]
public class EventEnterArea : PredefinedEventStageScript
{
    string targetName;
    string targetGUID;
    float range;

    PlaceableData placeableData;

    /// <summary>
    /// Filled only by Setup outside clients; on clients it stays empty, which also affects the
    /// plural in their goal text.
    /// </summary>
    List<Placeable> targetPlaceables = new List<Placeable>();

    /// <summary>
    /// Throttles the distance check in OnUpdate and is reset each time the check runs.
    /// </summary>
    Timer checkTime = new Timer(1f);

    public override void OnInit(PredefinedEvent evt)
    {
        targetName = evt.GetCurrentStage().GetStringField("targetName");
        targetGUID = evt.GetCurrentStage().GetStringField("targetGUID");
        range = evt.GetCurrentStage().GetFloatField("range");

        placeableData = EGame.i.getDatabase().getTangible<PlaceableData>(targetGUID);
    }

    public override void OnActivateStage(PredefinedEvent evt)
    {
        Setup(evt);
    }

    public override void OnWake(PredefinedEvent evt, float sleepTime)
    {
        Setup(evt);
    }

    void Setup(PredefinedEvent evt)
    {
        if (gc.net.IsClient)
        {
            return;
        }
        int worldX = evt.GetPosition().x;
        int worldY = evt.GetPosition().y;
        int areaWidth = evt.GetSize().x;
        int areaHeight = evt.GetSize().y;

        evt.world.GetPlaceablesInAreaStep(worldX, worldY, areaWidth, areaHeight, delegate(Placeable placeable)
        {
            if (placeable.NameTag == targetName && placeable.data.guid == targetGUID)
            {
                targetPlaceables.Add(placeable);
            }
        });
    }

    public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker)
    {
        Placeable placeable = marker as Placeable;
        if (placeable != null)
        {
            if (placeable.NameTag == targetName && placeable.data.guid == targetGUID)
            {
                return true;
            }
        }
        return false;
    }

    public override void OnUpdate(PredefinedEvent evt)
    {
        if (gc.net.IsClient)
        {
            return;
        }
        if (!checkTime.expired())
        {
            return;
        }

        checkTime.reset();

        int worldX = evt.GetPosition().x;
        int worldY = evt.GetPosition().y;
        int areaWidth = evt.GetSize().x;
        int areaHeight = evt.GetSize().y;

        float farthestPlayer = 0f;

        evt.world.getEntitiesInAreaStep(worldX, worldY, areaWidth, areaHeight, delegate(Entity entity)
        {
            if (entity.entityTypeID == EntityType.Player)
            {
                Placeable closestPlaceable = null;
                float closestDist = float.MaxValue;

                for (int i = 0; i < targetPlaceables.Count; i++)
                {
                    // Squared distances avoid a square root; the final test squares range to
                    // match.
                    float dist = (targetPlaceables[i].Middle - entity.pos).sqrMagnitude;
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestPlaceable = targetPlaceables[i];
                    }
                }

                // Tracks the worst-off player, the one whose nearest target is farthest away.
                if (closestDist > farthestPlayer)
                {
                    farthestPlayer = closestDist;
                }
            }
            return true;
        });

        // For example, range 3 gives a threshold of 9: a player 2.5 tiles from a target (6.25)
        // passes, and one 4 tiles away (16) holds the stage back. With no players in the area
        // farthestPlayer stays 0. With players but no collected targets it becomes float.MaxValue.
        if (farthestPlayer < range * range)
        {
            evt.AdvanceStage();
        }
    }

    public override string GetGoal(PredefinedEvent evt)
    {
       
        if (placeableData == null)
        {
            return "*ERR: No placeable data";
        }

        // Appends "s" when more than one target placeable was collected.
        return "Enter the area of a " + placeableData.name + (targetPlaceables.Count > 1 ? "s" : string.Empty);
    }
}
