/*
 * Drives a predefined-event stage where players feed an item or resource to placeables with a
 * given nameTag until enough are activated. SetupFeeders sets each matching placeable's ItemFeeder
 * to take the required input and charges. When the non-client side sees a PlaceableFed event for a
 * placeable not yet recorded, it activates it, stores its anchor tile in activatedPlaceables and
 * counts targets down, advancing at zero. The stored tiles are saved, loaded and sent to clients,
 * which re-activate each tile they receive; OnWake does the same locally.
 */
using UnityEngine;
using Lidgren.Network;

[PEStageField("targetName", PredefinedEventFieldType.StringField, true, "The placeable 'nameTag' of the placable that needs to be fed.")]
[PEStageField("itemGUID", PredefinedEventFieldType.StringField, true, "The GUID of the item to be fed. Use this OR resource.")]
[PEStageField("targetGUID", PredefinedEventFieldType.StringField, true, "The placeables guid that needs to be activated.")]
[Factory("PredefinedEvents", "EventFeedPlaceables")]
[PEStageField("goalOverride", PredefinedEventFieldType.StringField, true, "Optional custom goal text")]
[PEStageField("requiredTargets", PredefinedEventFieldType.IntField, false, "The amount of required placeable activations out of the total.")]
[PEStageField("totalTargets", PredefinedEventFieldType.IntField, true, "Total valid placeables within the PEs space.")]
[PEStageField("resource", PredefinedEventFieldType.StringField, true, "The resource type of the item to be fed. Use this OR itemGUID.")]
[PEStageField("chargesRequired", PredefinedEventFieldType.IntField, false, "How many charges of the item each placeable needs.")]
public class EventFeedPlaceables : PredefinedEventStageScript
{
    string targetName = string.Empty;
    string targetGUID = string.Empty;
    string itemGUID = string.Empty;
    string resource = string.Empty;
    string goalOverride = string.Empty;

    PlaceableData targetData;

    int requiredTargets;
    int totalTargets;
    /// <summary>
    /// Placeables still to be fed before the stage advances; it starts at totalTargets, or at
    /// requiredTargets when that is set and smaller.
    /// </summary>
    int targets;
    int chargesRequired;

    /// <summary>
    /// One slot per configured target, each holding an activated placeable's anchor tile (area[0]);
    /// a slot equal to (0,0) counts as empty.
    /// </summary>
    Point[] activatedPlaceables;

    public override void OnInit(PredefinedEvent evt)
    {
        targetName = evt.GetCurrentStage().GetStringField("targetName");
        targetGUID = evt.GetCurrentStage().GetStringField("targetGUID");
        totalTargets = evt.GetCurrentStage().GetIntField("totalTargets");
        requiredTargets = evt.GetCurrentStage().GetIntField("requiredTargets");
        resource = evt.GetCurrentStage().GetStringField("resource");
        itemGUID = evt.GetCurrentStage().GetStringField("itemGUID");
        chargesRequired = evt.GetCurrentStage().GetIntField("chargesRequired");
        goalOverride = evt.GetCurrentStage().GetStringField("goalOverride");
        activatedPlaceables = new Point[totalTargets];

        // For example, totalTargets 5 and requiredTargets 3 give targets 3, so three feedings end
        // the stage; requiredTargets 0, or 5 or more, leaves targets at 5.
        targets = totalTargets;
        if (requiredTargets != 0 && requiredTargets < targets)
        {
            if (requiredTargets > totalTargets)
            {
                totalTargets = requiredTargets;
            }
            targets = requiredTargets;
        }

        // These checks only log; initialisation goes on, and an empty or unknown targetGUID leaves
        // targetData null for GetGoal to report.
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
        if (resource == string.Empty && itemGUID == string.Empty)
        {
            Debug.LogError("PredefinedEvent: " + evt.data.guid + " defines neither resource or itemGUID");
        }
        if (chargesRequired == 0)
        {
            Debug.LogError("PredefinedEvent: " + evt.data.guid + " defines no charges required for feed items");
        }
    }

    public override void OnSendStatePacket(PredefinedEvent evt, NetOutgoingMessage msg)
    {
        // The wire order is required, total, remaining, slot count, then each slot as two 16-bit
        // coordinates; OnReceiveStatePacket must read in exactly this order.
        msg.Write((byte)requiredTargets);
        msg.Write((byte)totalTargets);
        msg.Write((byte)targets);
        msg.Write((byte)activatedPlaceables.Length);
        for (int i = 0; i < activatedPlaceables.Length; i++)
        {
            msg.Write((ushort)activatedPlaceables[i].x);
            msg.Write((ushort)activatedPlaceables[i].y);
        }
    }

    public override void OnReceiveStatePacket(PredefinedEvent evt, NetIncomingMessage msg)
    {
        requiredTargets = msg.ReadByte();
        totalTargets = msg.ReadByte();
        targets = msg.ReadByte();
        // The array is rebuilt at the sender's length. Each received tile is activated on this
        // side, so clients show the same placeables as active.
        activatedPlaceables = new Point[msg.ReadByte()];
        for (int i = 0; i < activatedPlaceables.Length; i++)
        {
            activatedPlaceables[i] = new Point(msg.ReadUInt16(), msg.ReadUInt16());
            Placeable placeable = evt.world.GetPlaceable(activatedPlaceables[i].x, activatedPlaceables[i].y);
            if (placeable != null)
            {
                placeable.OnPredefinedEventActivate(evt);
            }
        }
    }

    public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker)
    {
        Placeable placeable = marker as Placeable;
        if (placeable == null)
        {
            return false;
        }

        if (activatedPlaceables == null)
        {
            return false;
        }

        // Placeables that are already activated are not marked, so markers point only at those
        // still needing to be fed.
        for (int i = 0; i < activatedPlaceables.Length; i++)
        {
            if (activatedPlaceables[i].x == placeable.area[0].x && activatedPlaceables[i].y == placeable.area[0].y)
            {
                return false;
            }
        }
        return placeable.NameTag == targetName;
    }

    public override void OnSave(PredefinedEvent evt, CustomData data)
    {
        data.set("activatedPlaceables", activatedPlaceables);
    }

    public override void OnLoad(PredefinedEvent evt, CustomData data)
    {
        // Each non-empty saved slot lowers targets, so this relies on OnInit having already set
        // the starting count.
        if (data.get<Point[]>("activatedPlaceables", out activatedPlaceables))
        {
            for (int i = 0; i < activatedPlaceables.Length; i++)
            {
                if (activatedPlaceables[i].x != 0 && activatedPlaceables[i].y != 0)
                {
                    targets--;
                }
            }
        }
    }

    public override void OnWake(PredefinedEvent evt, float sleepTime)
    {
        //re activate all placeables previously activated
        for (int i = 0; i < activatedPlaceables.Length; i++)
        {
            if (activatedPlaceables[i].x != 0 && activatedPlaceables[i].y != 0)
            {
                Placeable placeable = evt.world.GetPlaceable(activatedPlaceables[i].x, activatedPlaceables[i].y);
                if (placeable != null)
                {
                    placeable.OnPredefinedEventActivate(evt);
                }
            }
        }
        // Feeders are set up again after reactivation, both on wake and on stage activation;
        // unlike the counting code, this also runs on clients.
        SetupFeeders(evt);
    }

    public override void OnActivateStage(PredefinedEvent evt)
    {
        SetupFeeders(evt);
    }

    public override void OnGameEvent(PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter)
    {
        if (gc.net.IsClient)
        {
            return;
        }
        if (gameEvt == PredefinedEventGameEvents.PlaceableFed)
        {
            Placeable placeable = (Placeable)parameter;
            if (placeable.NameTag == targetName)
            {
                // A placeable is identified by its anchor tile, so feeding the same one again is
                // ignored and does not count twice.
                bool alreadyActivated = false;
                for (int i = 0; i < activatedPlaceables.Length; i++)
                {
                    if (activatedPlaceables[i].x == placeable.area[0].x && activatedPlaceables[i].y == placeable.area[0].y)
                    {
                        alreadyActivated = true;
                        break;
                    }
                }

                if (alreadyActivated)
                {
                    return;
                }

                placeable.OnPredefinedEventActivate(evt);

                // Stores the tile in the first (0,0) slot, so it is saved, synced and excluded
                // from later feedings.
                for (int i = 0; i < activatedPlaceables.Length; i++)
                {
                    if (activatedPlaceables[i].x == 0 && activatedPlaceables[i].y == 0)
                    {
                        activatedPlaceables[i] = placeable.area[0];
                        break;
                    }
                }

                targets--;

                // Advances when the count reaches exactly zero; otherwise only a server sends the
                // new progress to clients.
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
        // A non-empty goalOverride replaces the generated text entirely, even when targetData
        // failed to load.
        if (goalOverride != string.Empty)
        {
            return goalOverride;
        }
        
        if (targetData == null)
        {
            return "*ERR: No target data";
        }

        if (requiredTargets != 0)
        {
            // For example, requiredTargets 3 with 2 still needed shows "(1/3) <name> fed";
            // Mathf.Max keeps the shown count from going below zero.
            return "(" + Mathf.Max(requiredTargets - targets, 0) + "/" + requiredTargets + ") " + targetData.name + " fed";
        }

        // Without requiredTargets the total is the denominator, e.g. 5 total with 1 left shows
        // "(4/5) <name> fed".
        return "(" + (totalTargets - targets) + "/" + totalTargets + ") " + targetData.name + " fed";
    }

    void SetupFeeders(PredefinedEvent evt)
    {
        Debug.Log("Got Stage: " + resource + " guid: " + itemGUID + " count: " + chargesRequired);
        // Scans the area using the event definition's width and height rather than GetSize; each
        // placeable matching targetName gets the resource, item GUID and charge count as its
        // accepted input.
        evt.world.GetPlaceablesInAreaStep(evt.GetPosition().x, evt.GetPosition().y, evt.data.width, evt.data.height, delegate(Placeable placeable)
        {
            if (placeable.NameTag == targetName)
            {
                // Matching placeables are expected to carry an ItemFeeder script; a null script is
                // skipped.
                ItemFeeder feeder = (ItemFeeder)placeable.script;
                if (feeder != null)
                {
                    feeder.SetInput(resource, itemGUID, chargesRequired);
                }
            }
        });
    }
}
