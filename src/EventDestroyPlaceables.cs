/*
 * Drives a predefined-event stage that ends when the placeables with a given nameTag inside the
 * event's area have been destroyed. On activation or wake, the non-client side counts the matching
 * placeables in the area and advances at once if none remain. After that, each
 * DamageDestroyedPlaceable event for a matching placeable lowers the count, and servers send
 * updates while progress remains. The target GUID only loads display data and gates the area
 * count; matching itself goes by nameTag.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("PredefinedEvents", "EventDestroyPlaceables")]
[PEStageField("targetGUID", PredefinedEventFieldType.StringField, true, "The placeable GUID of the placeable that needs to be destroyed.")]
[PEStageField("totalTargets", PredefinedEventFieldType.IntField, true, "The total amount of placeables of that nameTag within the PEs area.")]
[PEStageField("targetName", PredefinedEventFieldType.StringField, true, "The 'nameTag' of the placeables that needs to be destroyed.")]
public class EventDestroyPlaceables : PredefinedEventStageScript
{
    string targetName = string.Empty;
    string targetGUID = string.Empty;

    PlaceableData targetData;

    /// <summary>
    /// totalTargets comes from the stage configuration and drives the goal text; targets is the
    /// live count of placeables still standing.
    /// </summary>
    int totalTargets;
    int targets;

    public override void OnInit(PredefinedEvent evt)
    {
        targetName = evt.GetCurrentStage().GetStringField("targetName");
        targetGUID = evt.GetCurrentStage().GetStringField("targetGUID");
        totalTargets = evt.GetCurrentStage().GetIntField("totalTargets");

        // These checks only log; initialisation goes on, and a missing or unknown GUID leaves
        // targetData null, which GetGoal reports as an error.
        if (totalTargets == 0)
        {
            Debug.LogError("PredefinedEvent: " + evt.data.guid + " defines 0 targets to destroy! ");
        }
        if (targetName == string.Empty)
        {
            Debug.LogError("PredefinedEvent: " + evt.data.guid + " defines no targetName to destroy! ");
        }
        if (targetGUID == string.Empty)
        {
            Debug.LogError("PredefinedEvent: " + evt.data.guid + " defines no targetGUID to destroy");
        }
        else
        {
            targetData = EGame.i.getDatabase().getTangible<PlaceableData>(targetGUID);
            if (targetData == null)
            {
                Debug.LogError("PredefinedEvent: " + evt.data.guid + " could not load data of target guid: " + targetGUID);
            }
        }
    }

    public override void OnSendStatePacket(PredefinedEvent evt, NetOutgoingMessage msg)
    {
        // Each count goes out as one byte, and OnReceiveStatePacket reads them back in this same
        // order.
        msg.Write((byte)totalTargets);
        msg.Write((byte)targets);
    }

    public override void OnReceiveStatePacket(PredefinedEvent evt, NetIncomingMessage msg)
    {
        totalTargets = msg.ReadByte();
        targets = msg.ReadByte();
    }

    public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker)
    {
        Placeable placeable = marker as Placeable;
        if (placeable == null)
        {
            return false;
        }
        // Only placeables whose nameTag matches are flagged as markers; the GUID is not checked
        // here.
        return placeable.NameTag == targetName;
    }

    public override void OnActivateStage(PredefinedEvent evt)
    {
        CheckActiveTargets(evt);
    }

    public override void OnWake(PredefinedEvent evt, float sleepTime)
    {
        CheckActiveTargets(evt);
    }

    void CheckActiveTargets(PredefinedEvent evt)
    {
        if (gc.net.IsClient)
        {
            return;
        }
        // Without a target GUID no count is taken and the stage is not advanced here.
        if (targetGUID == string.Empty)
        {
            return;
        }

        int width = evt.GetPosition().x;
        int height = evt.GetPosition().y;
        int areaWidth = evt.GetSize().x;
        int areaHeight = evt.GetSize().y;

        // Recounting on wake makes the counter reflect the world as it is now, not as it was
        // before sleeping.
        targets = evt.world.GetPlaceablesInAreaWithNameCount(width, height, areaWidth, areaHeight, targetName);
        if (targets == 0)
        {
            evt.AdvanceStage();
        }
    }

    public override void OnGameEvent(PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter)
    {
        if (gc.net.IsClient)
        {
            return;
        }
        if (gameEvt == PredefinedEventGameEvents.DamageDestroyedPlaceable)
        {
            Placeable placeable = (Placeable)parameter;
            if (placeable.NameTag == targetName)
            {
                targets--;

                // The check uses == 0, so the stage advances on the destruction that removes the
                // last counted placeable. Clients get an update only while placeables remain.
                if (targets == 0)
                {
                    evt.AdvanceStage();
                }
                else
                {
                    if (gc.net.IsServer)
                    {
                        evt.SendStateUpdate();
                    }
                }
            }
        }
    }

    public override string GetGoal(PredefinedEvent evt)
    {
        if (targetData == null)
        {
            return "*ERR: No target data";
        }

        // For example, totalTargets 4 with 1 remaining shows "(3/4) <name> destroyed".
        return "(" + (totalTargets - targets) + "/" + totalTargets + ") " + targetData.name + " destroyed";
    }
}
