/*
 * Builds plain snapshots of a placeable's PIOS node for the UI: position, color, name, input and
 * output links with power, icons and tooltips. The Placeable overload fills every field. It
 * converts the screen position to a top-left origin, or falls back to world coordinates and queues
 * the node in PIOSAPI.missingScreenPosition. Tooltip texts go into PIOSAPI's shared registry, so
 * each distinct text is stored once and referenced by an integer ID. The PIOSNode overload makes a
 * lighter snapshot with only color, name, ID, links and power.
 */
using UnityEngine;

public class PlaceablePIOSNode 
{
    /// <summary>
    /// Screen position with its origin at the top; left at 0 when the screen position was not yet
    /// known.
    /// </summary>
    public float x;
    public float y;

    /// <summary>
    /// World position, filled only when the screen position was zero, so the receiver can convert
    /// it.
    /// </summary>
    public float wx;
    public float wy;

    public string name;
    public uint uniqueID;
    public string icon;
    public string color;
    public bool powered = false;

    //Inputs
    public string[] inputs;
    /// <summary>
    /// Per-input tooltip IDs into PIOSAPI.tooltips; 0 where the input's tooltip is empty.
    /// </summary>
    public int[] inputToolTips;
    public string[] inputIcons;
    public uint[] inputLinks;
    public bool[] inputPowered;
    public sVector2[] inputPositions;

    //Outputs
    public string[] outputs;
    public int[] outputToolTips;
    public string[] outputIcons;
    public uint[] outputLinks;
    public bool[] outputPowered;
    public uint[] outputLinkChildren;
    public sVector2[] outputPositions;

    /// <summary>
    /// Returns null when the placeable has no PIOS node. The input and output arrays are sized from
    /// node.data.inputs and outputs, then filled from node._inputs and _outputs, so those lists
    /// must be at least as long.
    /// </summary>
    public static PlaceablePIOSNode Create(Placeable placeable)
    {
        if (placeable.getPIOSNode() == null)
            return null;

        PIOSNode node = placeable.getPIOSNode();
        PlaceablePIOSNode newNode = new PlaceablePIOSNode();

        newNode.powered = node.Powered;
        newNode.icon = node.icon;
        // The color is sent as an HTML color string.
        newNode.color = XKCDColors.ColorTranslator.ToHtml(node.color);


        // position of placeable may be wrong (becaues updatePermas might not have been called yet).
        // don't send a screen position to communicator.
        // use world positions and have it converted that way, instead.
        
        Vector3 pos = placeable.screenPosition;
        if (pos == Vector3.zero)
        {
            newNode.wx = placeable.Middle.x;
            newNode.wy = placeable.Middle.y;

            //need to check later and send it again when the screen position is set
            PIOSAPI.missingScreenPosition.Add(newNode);
        }
        else
        {
            // Flips y from bottom-origin screen space to top-origin: on a 1080-pixel-high screen,
            // 100 becomes 980. Both coordinates are then rounded.
            pos.y = Screen.height - pos.y;

            newNode.x = Mathf.RoundToInt(pos.x);
            newNode.y = Mathf.RoundToInt(pos.y);
        }


        newNode.name = node.data.name;
        newNode.uniqueID = node.uniqueID;

        //Inputs
        newNode.inputs = node.data.inputs;
        newNode.inputToolTips = new int[newNode.inputs.Length];
        newNode.inputIcons = new string[newNode.inputs.Length];
        newNode.inputLinks = new uint[newNode.inputs.Length];
        newNode.inputPowered = new bool[newNode.inputs.Length];
        newNode.inputPositions = new sVector2[newNode.inputs.Length];

        for (int i = 0; i < newNode.inputLinks.Length; i++)
        {
            // An empty tooltip keeps ID 0. Otherwise the text is looked up in the shared mapping.
            // The first time a text appears it gets the next toolTipIndex and its laid-out entry
            // is added to PIOSAPI.tooltips; later inputs or outputs with the same text reuse that
            // ID.
            if (node._inputs[i].tooltip != string.Empty)
            {
                int index = 0;

                //if doesn't already exist, create new tooltip
                if (!PIOSAPI.tooltipMapping.TryGetValue(node._inputs[i].tooltip, out index))
                {
                    ElementLayout layout = new ElementLayout();
                    layout.AddParagraph(node._inputs[i].tooltip, null);

                    PIOSAPI.tooltips.Add(new ToolTipHash() { ID = PIOSAPI.toolTipIndex, tooltip = layout.GetInfoObject() });
                    
                    PIOSAPI.tooltipMapping.Add(node._inputs[i].tooltip, PIOSAPI.toolTipIndex);
                    index = PIOSAPI.toolTipIndex;

                    PIOSAPI.toolTipIndex++;
                }
                
                newNode.inputToolTips[i] = index;
            }
            
            newNode.inputIcons[i] = node._inputs[i].icon;
            newNode.inputLinks[i] = node._inputs[i].uniqueID;
            newNode.inputPowered[i] = node._inputs[i].Powered;
            newNode.inputPositions[i] = new sVector2(node._inputs[i].position);
        }

        //Outputs
        newNode.outputs = node.data.outputs;
        newNode.outputToolTips = new int[newNode.outputs.Length];
        newNode.outputIcons = new string[newNode.outputs.Length];
        newNode.outputLinks = new uint[newNode.outputs.Length];
        newNode.outputPowered = new bool[newNode.outputs.Length];
        newNode.outputLinkChildren = new uint[newNode.outputs.Length];
        newNode.outputPositions = new sVector2[newNode.outputs.Length];

        for (int i = 0; i < newNode.outputLinks.Length; i++)
        {
            // Same interning as for inputs, sharing one counter and mapping.
            if (node._outputs[i].tooltip != string.Empty)
            {
                int index = 0;

                //if doesn't already exist, create new tooltip
                if (!PIOSAPI.tooltipMapping.TryGetValue(node._outputs[i].tooltip, out index))
                {
                    ElementLayout layout = new ElementLayout();
                    layout.AddParagraph(node._outputs[i].tooltip, null);

                    PIOSAPI.tooltips.Add(new ToolTipHash() { ID = PIOSAPI.toolTipIndex, tooltip = layout.GetInfoObject() });

                    PIOSAPI.tooltipMapping.Add(node._outputs[i].tooltip, PIOSAPI.toolTipIndex);
                    index = PIOSAPI.toolTipIndex;

                    PIOSAPI.toolTipIndex++;
                }

                newNode.outputToolTips[i] = index;
            }

            newNode.outputIcons[i] = node._outputs[i].icon;
            newNode.outputLinks[i] = node._outputs[i].uniqueID;
            newNode.outputPowered[i] = node._outputs[i].Powered;
            newNode.outputLinkChildren[i] = node._outputs[i].childID;
            newNode.outputPositions[i] = new sVector2(node._outputs[i].position);
        }

        return newNode;
    }

    /// <summary>
    /// Lighter snapshot from a bare node. Icon, icons, tooltips and positions stay null, x and y
    /// stay 0, and powered stays false.
    /// </summary>
    public static PlaceablePIOSNode Create(PIOSNode node)
    {
        PlaceablePIOSNode newNode = new PlaceablePIOSNode();

        newNode.color = XKCDColors.ColorTranslator.ToHtml(node.color);

        newNode.name = node.data.name;
        newNode.uniqueID = node.uniqueID;

        //Inputs
        newNode.inputs = node.data.inputs;
        newNode.inputLinks = new uint[newNode.inputs.Length];
        newNode.inputPowered = new bool[newNode.inputs.Length];

        for (int i = 0; i < newNode.inputLinks.Length; i++)
        {
            newNode.inputLinks[i] = node._inputs[i].uniqueID;
            newNode.inputPowered[i] = node._inputs[i].Powered;
        }

        //Outputs
        newNode.outputs = node.data.outputs;
        newNode.outputLinks = new uint[newNode.outputs.Length];
        newNode.outputPowered = new bool[newNode.outputs.Length];
        newNode.outputLinkChildren = new uint[newNode.outputs.Length];

        for (int i = 0; i < newNode.outputLinks.Length; i++)
        {
            newNode.outputLinks[i] = node._outputs[i].uniqueID;
            newNode.outputPowered[i] = node._outputs[i].Powered;
            newNode.outputLinkChildren[i] = node._outputs[i].childID;
        }

        return newNode;
    }
}
