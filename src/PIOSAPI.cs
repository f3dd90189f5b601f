/*
 * Keeps the UI's placeable PIOS view in step with the node graph. The UI link and unlink events
 * check the two pins, wire them locally, and send the change to the server when running as a
 * client. A refresh is requested with QueuePlaceableNodeUpdate and started by the next OnUpdate.
 * The refresh gathers nodes on the PIOS thread, then switches to the main thread to fill in screen
 * positions and send nodes and tooltips to the UI. The needUpdate and updating flags together keep
 * at most one refresh in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Coherent.UI;
using Coherent.UI.Binding;
using UnityEngine;

public class PIOSAPI
{
    /// <summary>
    /// Set by QueuePlaceableNodeUpdate and cleared by OnUpdate, so several requests made between
    /// two OnUpdate calls collapse into one refresh.
    /// </summary>
    private static bool needUpdate = false;
    /// <summary>
    /// Entries whose x and y are worked out from their world position wx, wy on the main thread
    /// just before a send; the list is emptied after each send.
    /// </summary>
    public static List<PlaceablePIOSNode> missingScreenPosition = new List<PlaceablePIOSNode>();

    /// <summary>
    /// The index, tooltips and tooltipMapping are all reset together after every send, so each UI
    /// event carries only the tooltips gathered since the previous one.
    /// </summary>
    public static int toolTipIndex = 0;
    public static List<ToolTipHash> tooltips = new List<ToolTipHash>();
    public static Dictionary<string, int> tooltipMapping = new Dictionary<string, int>();

    /// <summary>
    /// True from the start of a refresh until the PIOS-thread step exits early or the main-thread
    /// send finishes; each of those paths resets it, otherwise OnUpdate would never start another
    /// refresh.
    /// </summary>
    private static bool updating = false;

    public static void Bind()
    {
        UIManager.RegisterEvent("UIOnRequestPlaceablePIOS", OnRequestPlaceablePIOS);
        UIManager.RegisterEvent("UIOnLinkPins", (uint linkID_A, uint linkID_B) =>
        {
            // Dropping a pin onto itself does nothing.
            if (linkID_A == linkID_B)
            {
                return;
            }
            var linkA = EGame.i.getOverworld().piosManager.getLink(linkID_A);
            var linkB = EGame.i.getOverworld().piosManager.getLink(linkID_B);
            if (linkA == null || linkB == null)
                return;
            // Exactly one pin must be an input, so input-to-input and output-to-output pairs are
            // rejected.
            if ((linkA.input && linkB.input) || (!linkA.input && !linkB.input))
                return;
            if (linkA.uniqueID == linkB.uniqueID)
                return;

            var nodeA = EGame.i.getOverworld().piosManager.getNode(linkA.nodeID);
            var nodeB = EGame.i.getOverworld().piosManager.getNode(linkB.nodeID);
            // The output pin always becomes the parent, with the input as its child. SendLink
            // therefore gets the output ID first, which is the order PIOSManager.ReceivePacket
            // reads them in.
            if (linkA.input)
            {
                linkB.LinkChild(linkA);
                // The local link is made whether or not a client send follows, so the UI reacts at
                // once.
                if (gc.net.IsClient)
                    EGame.i.getOverworld().piosManager.SendLink(linkB.uniqueID, linkA.uniqueID);
            }
            else
            {
                linkA.LinkChild(linkB);
                if (gc.net.IsClient)
                    EGame.i.getOverworld().piosManager.SendLink(linkA.uniqueID, linkB.uniqueID);
            }

        });

        UIManager.RegisterEvent("UIOnUnlinkPin", (uint linkID) =>
        {
            var link = EGame.i.getOverworld().piosManager.getLink(linkID);
            if (link != null)
            {
                link.Unlink();
                var node = EGame.i.getOverworld().piosManager.getNode(link.nodeID);

                if (gc.net.IsClient)
                    EGame.i.getOverworld().piosManager.SendUnlink(linkID);
            }

        });

    }

    public static void OnUpdate()
    {
        // A refresh starts only when one is queued and none is running, so overlapping PIOS and
        // main thread work cannot send twice at once.
        if (needUpdate && !updating)
        {
            updating = true;
            OnRequestPlaceablePIOS();
            needUpdate = false;
        }
    }

    private static void OnRequestPlaceablePIOS()
    {
        if (UIManager.v == null)
            return;

        // Gathering runs on the PIOS thread. The camera conversion and UI event run later on the
        // main thread, and the nodes list is captured by the inner lambda.
        ThreadEvents.PIOS(() =>
        {
            if (EGame.i.getLocalPlayer() == null)
            {
                updating = false;
                return;
            }
            var EOSWorld = EGame.i.getLocalPlayer().EOSWorld;
            if (EOSWorld == null)
            {
                updating = false;
                return;
            }
            // Only the first size entries of the buffer are read; slots beyond that are ignored.
            var nodes = GetValidPlaceableNodes(EOSWorld.placeableLayer.visiblePlaceables.buffer, EOSWorld.placeableLayer.visiblePlaceables.size);

            // With nothing to show no event is sent, and the tooltip state is left untouched until
            // a later refresh.
            if (nodes == null || nodes.Count == 0)
            {
                updating = false;
                return;
            }

            ThreadEvents.Main(() =>
            {
                for (int i = 0; i < missingScreenPosition.Count; i++)
                {
                    var worldPos = new Vector2(missingScreenPosition[i].wx, missingScreenPosition[i].wy);
                    var screenPos = gc.system.defaultCamera.WorldToScreenPoint(worldPos);
                    // Unity screen coordinates count y from the bottom, so this flips it to count
                    // from the top. For example, with Screen.height 1080 a y of 200 becomes 880.
                    screenPos.y = Screen.height - screenPos.y;
                    missingScreenPosition[i].x = Mathf.RoundToInt(screenPos.x);
                    missingScreenPosition[i].y = Mathf.RoundToInt(screenPos.y);
                }
                missingScreenPosition.Clear();
                Debug.Log("Sending " + nodes.Count);
                // Tooltips go first and nodes second, and both are cleared or reset straight after
                // the call.
                UIManager.v.TriggerEvent("OnPlaceableNodeRequested", tooltips, nodes);

                tooltips.Clear();
                tooltipMapping.Clear();
                toolTipIndex = 0;

                updating = false;
            });
        });
    }

    public static void QueuePlaceableNodeUpdate()
    {
        needUpdate = true;
    }

    /// <summary>
    /// Builds the list from each visible placeable that has a PIOS node, plus the node at the other
    /// end of every linked input (its parent) and every linked output (its child). Only neighbours
    /// whose placeable is found in placeableByPIOSNodeID and is not removed are added, and only one
    /// hop out. One ids set removes duplicates across both kinds. For example, if visible A's input
    /// is fed by hidden B, the result is [A, B]; if B is visible too, it is not added a second
    /// time.
    /// </summary>
    private static List<PlaceablePIOSNode> GetValidPlaceableNodes(Placeable[] placeables, int size)
    {
        // Returns null with no local player or world; the caller treats that the same as an empty
        // list.
        if (EGame.i.getLocalPlayer() == null)
            return null;
        var EOSWorld = EGame.i.getLocalPlayer().EOSWorld;
        if (EOSWorld == null)
            return null;
        var nodes = new List<PlaceablePIOSNode>();
        var ids = new HashSet<uint>();
        for (int i = 0; i < size; i++)
        {
            if (placeables[i] == null)
                continue;
            if (placeables[i].getPIOSNode() == null)
                continue;

            var node = PlaceablePIOSNode.Create(placeables[i]);
            if (!ids.Contains(node.uniqueID))
            {
                nodes.Add(node);
                ids.Add(node.uniqueID);
            }

            var realNode = placeables[i].getPIOSNode();
            for (int j = 0; j < realNode._inputs.Length; j++)
            {
                var link = realNode._inputs[j];
                // Zero means the input is not linked. PIOSManager starts link IDs at 1, so a real
                // link never has ID 0.
                if (link.parentID != 0)
                {
                    var parentLink = EGame.i.getOverworld().piosManager.getLink(link.parentID);
                    if (parentLink == null)
                        continue;
                    var parentNode = EGame.i.getOverworld().piosManager.getNode(parentLink.nodeID);
                    if (parentNode == null)
                        continue;
                    if (ids.Contains(parentNode.uniqueID))
                        continue;
                    Placeable linkedPlaceable;
                    if (EOSWorld.placeableLayer.placeableByPIOSNodeID.TryGetValue(parentNode.uniqueID, out linkedPlaceable))
                    {
                        if (!linkedPlaceable._removed)
                        {
                            ids.Add(parentNode.uniqueID);
                            nodes.Add(PlaceablePIOSNode.Create(linkedPlaceable));
                        }
                    }
                }

            }

            // Mirrors the input loop, but follows childID toward downstream nodes.
            for (int j = 0; j < realNode._outputs.Length; j++)
            {
                var link = realNode._outputs[j];
                if (link.childID != 0)
                {
                    var childLink = EGame.i.getOverworld().piosManager.getLink(link.childID);
                    if (childLink == null)
                        continue;
                    var childNode = EGame.i.getOverworld().piosManager.getNode(childLink.nodeID);
                    if (childNode == null)
                        continue;
                    if (ids.Contains(childNode.uniqueID))
                        continue;
                    Placeable linkedPlaceable;
                    if (EOSWorld.placeableLayer.placeableByPIOSNodeID.TryGetValue(childNode.uniqueID, out linkedPlaceable))
                    {
                        if (!linkedPlaceable._removed)
                        {
                            ids.Add(childNode.uniqueID);
                            nodes.Add(PlaceablePIOSNode.Create(linkedPlaceable));
                        }
                    }
                }

            }
        }
        return nodes;
    }
    public static void LinkNode(uint fromID, uint toID)
    {
        if (UIManager.v == null)
            return;
    }

    public static void UnlinkNode(uint linkID)
    {
        if (UIManager.v == null)
            return;
    }

    /// <summary>
    /// Pushes a single node to the UI through the same event as a full refresh, without the
    /// tooltips argument, and always from the main thread.
    /// </summary>
    public static void OnPlaceableNodeAdded(Placeable placeable)
    {
        if (UIManager.v == null)
            return;
        if (placeable.getPIOSNode() == null)
            return;
        ThreadEvents.Main(() =>
        {
            var node = PlaceablePIOSNode.Create(placeable);
            UIManager.v.TriggerEvent("OnPlaceableNodeRequested", new PlaceablePIOSNode[] { node });
        });
    }

    public static void OnPlaceableNodeRemoved(Placeable placeable)
    {
        if (UIManager.v == null)
            return;
        if (placeable.getPIOSNode() == null)
            return;
    }

    /// <summary>
    /// Tells the UI to close the view; the trigger is moved to the main thread like every other UI
    /// call here.
    /// </summary>
    public static void ClosePlaceablePIOS()
    {
        if (UIManager.v == null)
            return;

        ThreadEvents.Main(() =>
        {
            UIManager.v.TriggerEvent("OnPlaceablePIOSClosed");
        });
    }
}
