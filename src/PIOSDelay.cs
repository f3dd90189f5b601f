/*
 * Delays a signal on a placeable. Each change on input "IN" schedules a flip of the node's power
 * and its "OUT" output timeSet seconds later. When nothing is scheduled, the script simply copies
 * IN to OUT. The delay is stored in customData under "TIME_SET", edited through the GUI in tenths
 * of a second, and sent to other peers as a float.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Extends PlaceableScript to add custom logic to a placeable
/// [Factory("Placeables","PIOSDelay")] required to register behaviour to factory system
/// </summary>
[Factory("Placeables", "PIOSDelay")]
public class PIOSDelay : PlaceableScript
{
    /// <summary>
    /// The local player who opened the GUI; once they are more than 5 units away, each update sends
    /// the close message.
    /// </summary>
    PlayerEntity opener = null;
    /// <summary>
    /// Defaults to 5 seconds; OnPostLoad replaces it with the stored value and OnPlaced resets it.
    /// </summary>
    float timeSet = 5.0f;
    /// <summary>
    /// Absolute game times at which to flip, oldest first. Every change to timeSet empties it,
    /// because entries already queued were worked out with the old delay.
    /// </summary>
    List<double> switchTimes = new List<double>();
    public override void OnInit()
    {

    }

    public override void OnPreSave()
    {

    }

    public override void OnPostLoad()
    {
        placeable.customData.get<float>("TIME_SET", out timeSet);
        if (placeable.getPIOSNode() == null)
            return;
        // After loading, the output is copied straight from the input with no delay.
        bool input = placeable.getPIOSNode().IsInputPowered("IN");
        placeable.getPIOSNode().SetPowered(input);
        placeable.getPIOSNode().SetPoweredOutput("OUT", input);
    }

    public override void OnUpdate()
    {
        if (placeable.getPIOSNode() == null)
            return;
        if (switchTimes.Count == 0)
        {
            bool in_pow = placeable.getPIOSNode().IsInputPowered("IN");
            if (placeable.IsPowered() != in_pow)
            {
                placeable.getPIOSNode().SetPowered(in_pow);
                placeable.getPIOSNode().SetPoweredOutput("OUT", in_pow);
            }
        }
        else
        {
            // At most one flip per update. Flipping instead of copying IN replays each change in
            // order. For example, with timeSet 5, IN going on at t=10 and off at t=11 gives OUT on
            // after 15 and off after 16.
            if (gc.system.Time > switchTimes[0])
            {
                switchTimes.RemoveAt(0);
                bool powered = placeable.IsPowered();
                placeable.getPIOSNode().SetPowered(!powered);
                placeable.getPIOSNode().SetPoweredOutput("OUT", !powered);
            }
        }

        if (opener != null)
        {
            if (Vector2.Distance(opener.pos, placeable.GetPosition()) > 5)
            {
                UIManager.SendPlaceableMessage(placeable, new object[] { "loadendd", 0 }); //just a close command
            }
        }
    }

    public override void onPowerInputChange(string linkName, LinkStateChange change)
    {
        if (placeable.getPIOSNode() == null)
            return;
        if (linkName != "IN")
            return;
        if (change == LinkStateChange.Unchanged)
            return;

        // Unlinking the input cancels pending flips and switches off at once rather than after the
        // delay.
        if (change == LinkStateChange.Unlinked)
        {
            switchTimes.Clear();
            placeable.getPIOSNode().SetPowered(false);
            placeable.getPIOSNode().SetPoweredOutput("OUT", false);
        }
        else
        {
            switchTimes.Add(gc.system.Time + timeSet);
        }
    }
    public override void OnPlaced(PlayerEntity placer)
    {
        timeSet = 5.0f;
        placeable.customData.set("TIME_SET", timeSet);
    }

    public override void OnActivate(PlayerEntity activator)
    {
        if (activator != EGame.i.getLocalPlayer())
            return;
        opener = activator;
        if (Vector2.Distance(activator.pos, placeable.GetPosition()) < 5)
        {
            // The GUI gets the delay in tenths as a whole number, so 5.0 becomes 50 and 2.37 is
            // cut down to 23. OnGUIMessage divides by 10 to undo this.
            UIManager.SendPlaceableMessage(placeable, new object[] { "loadstart", (int)(timeSet * 10) });
        }
    }
    public override void OnGUIMessage(string message)
    {
        int value = 0;
        // Text that is not a number is ignored, leaving the delay and queue as they were.
        if (int.TryParse(message, out value))
        {
            timeSet = (float)(value);
            timeSet = timeSet / 10.0f;
            placeable.customData.set("TIME_SET", timeSet);

            switchTimes.Clear();

            if (placeable.getPIOSNode() != null)
            {
                bool input = placeable.getPIOSNode().IsInputPowered("IN");
                placeable.getPIOSNode().SetPowered(input);
                placeable.getPIOSNode().SetPoweredOutput("OUT", input);
            }

            // Sends the new delay as one float, which OnReceiveMessage reads back. The receiving
            // side applies it without sending again.
            if (gc.net.IsConnected)
            {
                var msg = gc.net.CreateMessage(4);
                msg.Write(timeSet);
                placeable.SendMessage(msg, true);
            }
        }
    }

    public override void OnReceiveMessage(Lidgren.Network.NetIncomingMessage msg)
    {
        timeSet = msg.ReadFloat();
        placeable.customData.set("TIME_SET", timeSet);
        switchTimes.Clear();

        if (placeable.getPIOSNode() != null)
        {
            bool input = placeable.getPIOSNode().IsInputPowered("IN");
            placeable.getPIOSNode().SetPowered(input);
            placeable.getPIOSNode().SetPoweredOutput("OUT", input);
        }
    }

}
