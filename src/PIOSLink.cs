/*
 * One pin of a PIOS node. An output pin points to its input pin through childID, and an input pin
 * points back to its output through parentID; 0 means no link. Linking, unlinking and power
 * changes are all queued onto the PIOS thread, where they update both pins and tell the owning
 * nodes. Power flows downstream: an output that changes sets the Powered value of its child, which
 * queues the next step.
 */
using Coherent.UI;
using Coherent.UI.Binding;
using UnityEngine;

public class PIOSLink
{
    public uint uniqueID;
    public Vector2 position;
    public string tooltip;
    public string icon;
    public uint childID;//child
    public uint parentID;//parent
    public bool _powered;

    public bool input;
    public uint nodeID;
    public string nickName;

    /// <summary>
    /// Call this on the output pin. It first detaches this pin's old child (unpowered, parent
    /// cleared) and the new child's old parent, so each output has at most one child and each input
    /// one parent. It then wires the pair, notifies both nodes, and copies this pin's power into
    /// the child.
    /// </summary>
    public void LinkChild(PIOSLink newChild)
    {
        ThreadEvents.PIOS(() =>
        {
            System.Threading.Thread.Sleep(0);
            var thisNode = EGame.i.getOverworld().piosManager.getNode(nodeID);
            var newChildNode = EGame.i.getOverworld().piosManager.getNode(newChild.nodeID);

            if (this.childID != 0)
            {
                var existingChild = EGame.i.getOverworld().piosManager.getLink(this.childID);
                if (existingChild != null)
                {
                    // The old child is switched off before its parent is cleared, so its node sees
                    // power drop before the link goes.
                    existingChild.Powered = false;
                    existingChild.parentID = 0;
                }

            }
            if (newChild.parentID != 0)
            {
                var existingParentLink = EGame.i.getOverworld().piosManager.getLink(newChild.parentID);
                if (existingParentLink != null)
                {
                    existingParentLink.childID = 0;
                }

                newChild.parentID = 0;
            }


            this.childID = newChild.uniqueID;
            newChild.parentID = this.uniqueID;


            thisNode.OnOutputLinked(this.nickName, newChildNode, newChild.nickName);
            newChildNode.OnInputLinked(newChild.nickName, thisNode, this.nickName);

            // The setter skips equal values, so a child whose power already matches raises no
            // event.
            newChild.Powered = this.Powered;
        });
    }

    /// <summary>
    /// The input side switches itself off, asks its parent to unlink, and clears parentID. The
    /// output side clears childID before calling the child's Unlink, so the call back finds the
    /// reference gone and the exchange stops after one round.
    /// </summary>
    public void Unlink()
    {
        ThreadEvents.PIOS(() =>
        {
            System.Threading.Thread.Sleep(0);
            var thisNode = EGame.i.getOverworld().piosManager.getNode(nodeID);

            //input (we are the input link)
            if (input && parentID != 0)
            {
                this.Powered = false;

                var parentLink = EGame.i.getOverworld().piosManager.getLink(parentID);
                if (parentLink != null)
                {
                    parentLink.Unlink();
                }

                parentID = 0;

                thisNode.OnInputUnlinked(this.nickName);
            }
            //output (we are the output link)
            else if (childID != 0)
            {
                var childLink = EGame.i.getOverworld().piosManager.getLink(childID);
                childID = 0;
                if (childLink != null)
                {
                    childLink.Unlink();
                }

                thisNode.OnOutputUnlinked(this.nickName);
            }
        });
    }

    /// <summary>
    /// If a link is powered
    /// </summary>
    public bool Powered
    {
        get
        {
            return _powered;
        }
        set
        {
            // This equality guard also ends propagation along a chain once a pin already holds the
            // value.
            if (_powered == value) return;
            _powered = value;

            ThreadEvents.PIOS(() =>
            {
                System.Threading.Thread.Sleep(0);
                var thisNode = EGame.i.getOverworld().piosManager.getNode(nodeID);
                if (thisNode != null)
                {
                    if (input)
                    {
                        thisNode.OnInputPowerChanged(nickName, _powered);
                    }
                    else
                    {
                        thisNode.OnOutputPowerChanged(nickName, _powered);
                    }
                }
                // Only a pin with a child passes power on, so the change moves from an output into
                // its linked input.
                if (childID != 0)
                {
                    var childLink = EGame.i.getOverworld().piosManager.getLink(childID);
                    if (childLink == null)
                    {
                        Debug.LogError("Could not find child link " + childID);
                        return;
                    }

                    var childNode = EGame.i.getOverworld().piosManager.getNode(childLink.nodeID);
                    if (childNode == null)
                    {
                        Debug.LogError("Could not find child node " + childLink.nickName);
                        return;
                    }

                    childLink.Powered = _powered;
                }
            });
        }
    }
}
