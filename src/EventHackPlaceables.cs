/*
 * Tracks a stage in which players must hack placeables with a given name tag inside the event
 * area. OnInit reads the stage fields and sizes a table of hacked positions. Off clients,
 * OnGameEvent records each new hack in that table, counts down targets, and either advances the
 * stage at zero or sends a state update. The counts and positions travel through OnSendStatePacket
 * and OnReceiveStatePacket and persist through OnSave and OnLoad. OnWake and OnReceiveStatePacket
 * re-activate the stored placeables, while OnCheckMarked and GetGoal read the same state for
 * markers and goal text.
 */
using UnityEngine;

using Lidgren.Network;

[Factory("PredefinedEvents","EventHackPlaceables")]
[PEStageField("targetName",PredefinedEventFieldType.StringField,true,"The placeable 'nameTag' of the placable that needs to be hacked.")]
[PEStageField("targetGUID",PredefinedEventFieldType.StringField,true,"The placeables guid that needs to be hacked.")]
[PEStageField("totalTargets",PredefinedEventFieldType.IntField,true,"Total valid placeables within the PEs space.")]
[PEStageField("hackDifficulty",PredefinedEventFieldType.IntField,true,"Diffculity level of the hacking game.")]
[PEStageField("hackTime",PredefinedEventFieldType.IntField,true,"Amount of time to complete the hacking game.")]
[PEStageField("requiredTargets",PredefinedEventFieldType.IntField,false,"The amount of required placeable hacks out of the total.")]
public class EventHackPlaceables : PredefinedEventStageScript
{
    string targetName = string.Empty;
    string targetGUID = string.Empty;
    PlaceableData targetData;
    int hackDifficulty;
    int requiredTargets;
    int totalTargets;
    /// <summary>
    /// Hacks still needed before the stage advances; it starts at requiredTargets when that is set
    /// and smaller, otherwise at totalTargets.
    /// </summary>
    int targets;
    int hackTime;
    /// <summary>
    /// Top-left tile (area[0]) of each hacked placeable, one slot per target; a slot holding (0,0)
    /// counts as free.
    /// </summary>
    Point[] hackedPlaceables;
    public override void OnInit(PredefinedEvent evt)
    {
        targetName = evt.GetCurrentStage().GetStringField("targetName");
        targetGUID = evt.GetCurrentStage().GetStringField("targetGUID");
        totalTargets = evt.GetCurrentStage().GetIntField("totalTargets");
        hackDifficulty = evt.GetCurrentStage().GetIntField("hackDifficulty");
        hackTime = evt.GetCurrentStage().GetIntField("hackTime");
        requiredTargets = evt.GetCurrentStage().GetIntField("requiredTargets");

        // One slot per total target, so a hack beyond that count lowers targets but is not stored.
        hackedPlaceables = new Point[totalTargets];

        // Example: totalTargets 5 with requiredTargets 3 gives targets 3; requiredTargets 0 or 7
        // leaves targets at 5.
        targets = totalTargets;
        if (requiredTargets != 0 && requiredTargets < targets)
        {
            if (requiredTargets > totalTargets)
                totalTargets = requiredTargets;

            targets = requiredTargets;
        }

        if (totalTargets == 0)
            Debug.LogError("PredefinedEvent: " + evt.data.guid + " ERROR: TotalTargets is 0.");

        if (targetName == string.Empty)
            Debug.LogError("PredefinedEvent: " + evt.data.guid + " WARNING: No valid targetName found.");

        // Without a GUID, targetData stays null and GetGoal returns ErrorBadObjStage.
        if (targetGUID == string.Empty)
            Debug.LogError("PredefinedEvent: " + evt.data.guid + " WARNING: No valid targetGUID found. Maybe use targetName instead.");
        else
        {
            targetData = EGame.i.getDatabase().getTangible<PlaceableData>(targetGUID);
            if (targetData == null)
                Debug.LogError("PredefinedEvent: " + evt.data.guid + " ERROR: target guid does not exist " + targetGUID);
        }
    }

    public int GetHackDifficulty() { return hackDifficulty; }
    public int getHackTime() { return hackTime; }
    public string GetHackName() { return targetName; }
    public override void OnSendStatePacket(PredefinedEvent evt, NetOutgoingMessage msg)
    {
        // The write order must match the reads in OnReceiveStatePacket; each count goes as one
        // byte, so only 0 to 255 arrives unchanged.
        msg.Write((byte)requiredTargets);
        msg.Write((byte)totalTargets);
        msg.Write((byte)targets);

        msg.Write((byte)hackedPlaceables.Length);
        for (int i = 0; i < hackedPlaceables.Length; i++)
        {
            // Coordinates are sent as unsigned 16-bit values, x before y.
            msg.Write((ushort)hackedPlaceables[i].x);
            msg.Write((ushort)hackedPlaceables[i].y);
        }
    }

    public override void OnReceiveStatePacket(PredefinedEvent evt, NetIncomingMessage msg)
    {
        requiredTargets = msg.ReadByte();
        totalTargets = msg.ReadByte();
        targets = msg.ReadByte();

        // The local table is replaced by one of the received length.
        hackedPlaceables = new Point[msg.ReadByte()];
        for (int i = 0; i < hackedPlaceables.Length; i++)
        {
            // C# evaluates arguments left to right, so the first UInt16 read becomes x and the
            // second y, matching the write order.
            hackedPlaceables[i] = new Point(msg.ReadUInt16(), msg.ReadUInt16());
            Placeable p = evt.world.GetPlaceable(hackedPlaceables[i].x, hackedPlaceables[i].y);
            if (p != null)
                p.OnPredefinedEventActivate(evt);
        }
    }

    /// <summary>
    /// Marks a placeable only when its name tag matches and its top-left tile is not yet in the
    /// hacked table, so hacked placeables lose their marker.
    /// </summary>
    public override bool OnCheckMarked(PredefinedEvent evt, IEventMarker marker)
    {
        Placeable p = marker as Placeable;
        if (p == null)
            return false;

        if (hackedPlaceables == null)
            return false;

        for (int i = 0; i < hackedPlaceables.Length; i++)
            if (hackedPlaceables[i].x == p.area[0].x && hackedPlaceables[i].y == p.area[0].y)
                return false;

        return p.NameTag == targetName;
    }

    public override void OnSave(PredefinedEvent evt, CustomData data)
    {
        data.set("hackedPlaceables", hackedPlaceables);
    }
    public override void OnLoad(PredefinedEvent evt, CustomData data)
    {
        // When no saved table exists, an empty one replaces it; otherwise targets drops once for
        // each stored slot with both coordinates nonzero.
        if (data.get<Point[]>("hackedPlaceables", out hackedPlaceables))
        {
            for (int i = 0; i < hackedPlaceables.Length; i++)
            {
                if (hackedPlaceables[i].x != 0 && hackedPlaceables[i].y != 0)
                    targets--;
            }
        }
        else
            hackedPlaceables = new Point[0];
    }

    public override void OnWake(PredefinedEvent evt, float sleepTime)
    {
        // Restores the activated state of each stored placeable when the event wakes.
        for (int i = 0; i < hackedPlaceables.Length; i++)
        {
            if (hackedPlaceables[i].x != 0 && hackedPlaceables[i].y != 0)
            {
                Placeable p = evt.world.GetPlaceable(hackedPlaceables[i].x, hackedPlaceables[i].y);
                if (p != null)
                    p.OnPredefinedEventActivate(evt);
            }
        }
    }

    public override void OnGameEvent(PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter)
    {
        // Only the host counts hacks; clients get the result through state packets.
        if (gc.net.IsClient)
            return;

        if (gameEvt == PredefinedEventGameEvents.HackedPlaceable)
        {
            Placeable p = (Placeable)parameter;
            if (p.NameTag == targetName)
            {
                // Hacks are keyed by the placeable's top-left tile, so hacking the same placeable
                // twice counts once.
                bool alreadyHacked = false;
                for (int i = 0; i < hackedPlaceables.Length; i++)
                {
                    if (hackedPlaceables[i].x == p.area[0].x && hackedPlaceables[i].y == p.area[0].y)
                    {
                        alreadyHacked = true;
                        break;
                    }
                }

                if (alreadyHacked)
                    return;

                p.OnPredefinedEventActivate(evt);

                // Stores the position in the first free (0,0) slot.
                for (int i = 0; i < hackedPlaceables.Length; i++)
                {
                    if (hackedPlaceables[i].x == 0 && hackedPlaceables[i].y == 0)
                    {
                        hackedPlaceables[i] = p.area[0];
                        break;
                    }
                }

                targets--;

                // Reaching zero advances the stage; otherwise a server pushes the new counts.
                // Example: targets 2 drops to 1 on the first hack, then to 0 on the second, which
                // advances.
                if (targets == 0)
                    evt.AdvanceStage();
                else if (gc.net.IsServer)
                    evt.SendStateUpdate();
            }
        }
    }

    public override string GetGoal(PredefinedEvent evt)
    {
        if (targetData == null)
            return ErrorBadObjStage;

        // Example: requiredTargets 3 with targets 1 shows 'Hack 2/3'; with requiredTargets 0,
        // totalTargets 5 and targets 2 it shows 'Hack 3/5'.
        if (requiredTargets != 0)
            return "Hack " + Mathf.Max(requiredTargets - targets, 0) + "/" + requiredTargets + " " + targetData.name + ".";
        else
            return "Hack " + (totalTargets - targets) + "/" + totalTargets + " " + targetData.name + ".";
    }
}
