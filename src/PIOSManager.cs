/*
 * Holds every PIOS node and link by uniqueID and hands out new IDs from two counters. It also
 * saves and loads nodes and acts as a network subject. On the server, node creation, removal and
 * power changes are broadcast. Clients send link and unlink requests, and ReceivePacket applies
 * every incoming kind of message to the local graph. A joining peer gets a full snapshot
 * compressed with QuickLZ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Primer Industrial Object System
/// 
/// PIOS is the part of the system that handles
///  industrial creation, 
///  customization and 
///  behaviours
/// 
/// </summary>
public class PIOSManager : INetworkSubject
{
    /// <summary>
    /// Written as the first value of every save; Load reads it back and passes it to PIOSNode.Load
    /// next to the current value.
    /// </summary>
    private const ushort CURRENT_VERSION = 2;
    NetworkSubjectInfo _info = new NetworkSubjectInfo();

    public NetworkSubjectInfo info { get { return _info; } }

    Dictionary<uint, PIOSNode> nodes = new Dictionary<uint, PIOSNode>();
    Dictionary<uint, PIOSLink> links = new Dictionary<uint, PIOSLink>();

    /// <summary>
    /// Both counters start at 1, so ID 0 is never handed out and can mean "none" in parentID and
    /// childID.
    /// </summary>
    uint lastNodeID = 1;
    uint lastLinkID = 1;

    public PIOSManager()
    {
        info.networkScope = NetworkScope.All;
    }

    public virtual byte SubjectTypeID
    {
        get
        {
            return (byte)NetSubjects.PIOSManager;
        }
    }

    public int SubjectChannelID
    {
        get
        {
            return (int)NetChannel.World;
        }
    }

    public PIOSLink getLink(uint id)
    {
        PIOSLink link = null;
        if (links.TryGetValue(id, out link))
        {
            return link;
        }
        return null;
    }

    public PIOSNode getNode(uint id)
    {
        PIOSNode node = null;
        if (nodes.TryGetValue(id, out node))
        {
            return node;
        }
        return null;
    }

    /// <summary>
    /// Reads fields in the same order Save writes them: version, both counters, node count, then
    /// the nodes. Restoring the counters keeps new IDs from clashing with loaded ones. Each node is
    /// built and loaded here but not added to the dictionaries in this method.
    /// </summary>
    public void Load(BinaryReader reader)
    {
        ushort CURRENT_MAJOR = reader.ReadUInt16();
        lastNodeID = reader.ReadUInt32();
        lastLinkID = reader.ReadUInt32();
        int numNodes = reader.ReadInt32();
        for (int i = 0; i < numNodes; i++)
        {
            var node = new PIOSNode();
            node.Load(reader, CURRENT_MAJOR, CURRENT_VERSION);
        }

    }

    /// <summary>
    /// Only nodes flagged save are written. They are collected first so the count written matches
    /// the number of nodes that follow.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write((ushort)CURRENT_VERSION);
        writer.Write(lastNodeID);
        writer.Write(lastLinkID);

        List<PIOSNode> save = new List<PIOSNode>();
        foreach (var kp in nodes)
        {
            if (kp.Value.save)
            {
                save.Add(kp.Value);
            }
        }
        writer.Write(save.Count);
        foreach (var node in save)
        {
            node.Save(writer);
        }
    }
    /// <summary>
    /// Post-increment gives the first node ID 1 and leaves the counter at 2. The node is not
    /// registered until _addNode is called.
    /// </summary>
    public PIOSNode _internalCreateNewNode()
    {
        var node = new PIOSNode();
        node.uniqueID = lastNodeID++;
        return node;
    }

    /// <summary>
    /// Registers every input and output link before the node itself. Dictionary.Add throws on a
    /// repeated ID. Subscribing to onPoweredChange is what lets the server broadcast this node's
    /// power changes.
    /// </summary>
    public void _addNode(PIOSNode node)
    {
        for (int i = 0; i < node._inputs.Length; i++)
        {
            _addLink(node._inputs[i]);
        }
        for (int i = 0; i < node._outputs.Length; i++)
        {
            _addLink(node._outputs[i]);
        }

        node.onPoweredChange += onPoweredChange;
        nodes.Add(node.uniqueID, node);
        OnNodeCreated(node);
    }

    public PIOSLink _internalCreateNewLink()
    {
        var newLink = new PIOSLink();
        newLink.uniqueID = lastLinkID++;
        return newLink;
    }

    public void _addLink(PIOSLink link)
    {
        links.Add(link.uniqueID, link);
    }

    /// <summary>
    /// Unsubscribes before removal so a removed node raises no further broadcasts.
    /// </summary>
    public void _internalRemoveNode(PIOSNode node)
    {
        Debug.Log("Destroying PIOS node " + node.uniqueID);
        node.onPoweredChange -= onPoweredChange;
        nodes.Remove(node.uniqueID);
        OnNodeRemoved(node);
    }

    public void _internalRemoveLink(PIOSLink link)
    {
        Debug.Log("Destroying PIOS link " + link.uniqueID);
        links.Remove(link.uniqueID);
    }

    private void OnNodeCreated(PIOSNode node)
    {
        //Sync with clients
        if (gc.net.IsServer)
        {
            SendAddNode(node);
        }
    }

    private void OnNodeRemoved(PIOSNode node)
    {
        //Sync with clients
        if (gc.net.IsServer)
        {
            SendRemoveNode(node);
        }
    }

    private void onPoweredChange(PIOSNode node, bool powered)
    {

        if (!gc.net.IsServer)
            return;

        SendNodePowered(node, powered);
    }

    /// <summary>
    /// Only Powered and Unpowered become messages; every other change value is ignored.
    /// </summary>
    private void onOutputChanged(PIOSNode node, PIOSLink link, LinkStateChange change)
    {
        if (!gc.net.IsServer)
            return;
        switch (change)
        {
            case LinkStateChange.Powered:
                SendLinkPowered(link, true);
                break;
            case LinkStateChange.Unpowered:
                SendLinkPowered(link, false);
                break;
        }
    }

    private void onInputChanged(PIOSNode node, PIOSLink link, LinkStateChange change)
    {
        if (!gc.net.IsServer)
            return;
        switch (change)
        {
            case LinkStateChange.Powered:
                SendLinkPowered(link, true);
                break;
            case LinkStateChange.Unpowered:
                SendLinkPowered(link, false);
                break;
        }
    }

    /// <summary>
    /// For Add, writes a snapshot of all nodes, not just those flagged save. It is the node count
    /// followed by each node, compressed with QuickLZ at level 3 and prefixed by the compressed
    /// length. Other event types write nothing.
    /// </summary>
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                var ms = new MemoryStream();
                var writer = new BinaryWriter(ms);
                writer.Write(nodes.Count);
                foreach (var node in nodes.Values)
                {
                    node.Save(writer);
                }
                byte[] data = ms.ToArray();
                data = QuickLZ.compress(data, 3);
                evt.message.Write(data.Length);
                evt.message.Write(data);
                break;
        }
    }

    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        BinaryReader reader;
        int byteLength;
        byte[] bytes;
        PIOSNode node = null;
        PIOSLink link = null;
        PIOSLink linkOut = null;
        switch (eventType)
        {
            case SubjectEvent.Add:
                // Reads the length-prefixed compressed block written by CreatePacket and unpacks
                // it before reading the node count.
                byteLength = evt.message.ReadInt32();
                bytes = evt.message.ReadBytes(byteLength);
                bytes = QuickLZ.decompress(bytes);
                reader = new BinaryReader(new MemoryStream(bytes));
                int num = reader.ReadInt32();
                for (int i = 0; i < num; i++)
                {
                    node = new PIOSNode();
                    node.Load(reader, CURRENT_VERSION, CURRENT_VERSION);
                }
                break;
            case SubjectEvent.Message:
                // The first byte picks the message kind; the IDs that follow depend on it, as
                // written by the matching Send method.
                PIOSMessage msg = (PIOSMessage)evt.message.ReadByte();
                uint id = 0;
                uint id_out = 0;
                uint id_in = 0;
                switch (msg)
                {
                    case PIOSMessage.AddNode:
                        byteLength = evt.message.ReadInt32();
                        bytes = evt.message.ReadBytes(byteLength);
                        // Unlike the snapshot, a single added node is sent uncompressed.
                        reader = new BinaryReader(new MemoryStream(bytes));
                        node = new PIOSNode();
                        node.Load(reader, CURRENT_VERSION, CURRENT_VERSION);
                        break;
                    case PIOSMessage.RemoveNode:
                        id = evt.message.ReadUInt32();
                        node = getNode(id);
                        if (node != null)
                        {
                            node.Remove();
                        }
                        break;
                    case PIOSMessage.Link:
                        // The first ID is the output pin and the second the input, matching
                        // SendLink. LinkChild is always called on the output.
                        id_out = evt.message.ReadUInt32();
                        id_in = evt.message.ReadUInt32();
                        link = getLink(id_out);
                        linkOut = getLink(id_in);
                        if (link != null && linkOut != null)
                        {
                            link.LinkChild(linkOut);
                        }
                        break;
                    case PIOSMessage.Unlink:
                        id_out = evt.message.ReadUInt32();
                        link = getLink(id_out);
                        if (link != null)
                        {
                            link.Unlink();
                        }
                        break;
                    case PIOSMessage.NodePowered:
                        id = evt.message.ReadUInt32();
                        node = getNode(id);
                        if (node != null)
                        {
                            node.SetPowered(true);
                        }
                        break;
                    case PIOSMessage.NodeUnpowered:
                        id = evt.message.ReadUInt32();
                        node = getNode(id);
                        if (node != null)
                        {
                            node.SetPowered(false);
                        }
                        break;
                    case PIOSMessage.LinkPowered:
                        // The link ID is read even when no such link exists, so the stream stays
                        // in order.
                        link = getLink(evt.message.ReadUInt32());
                        if (link != null)
                        {
                            link.Powered = true;
                        }
                        break;
                    case PIOSMessage.LinkUnpowered:
                        link = getLink(evt.message.ReadUInt32());
                        if (link != null)
                        {
                            link.Powered = false;
                        }
                        break;
                }
                break;
        }
    }

    //Everyone
    public void SendAddNode(PIOSNode node)
    {
        // Sends the node's full saved form with a length prefix, so the receiver reads exactly
        // those bytes.
        var msg = gc.net.CreateMessage(0);
        msg.Write((byte)PIOSMessage.AddNode);
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        node.Save(writer);
        var bytes = stream.ToArray();
        msg.Write(bytes.Length);
        msg.Write(bytes);
        info.SendSubjectMessage(this, false, msg);
    }
    public void SendRemoveNode(PIOSNode node)
    {
        var msg = gc.net.CreateMessage(0);
        msg.Write((byte)PIOSMessage.RemoveNode);
        msg.Write(node.uniqueID);
        info.SendSubjectMessage(this, false, msg);
    }

    /// <summary>
    /// The order is output then input, which ReceivePacket relies on.
    /// </summary>
    public void SendLink(uint output, uint input)
    {
        var msg = gc.net.CreateMessage(0);
        msg.Write((byte)PIOSMessage.Link);
        msg.Write(output);
        msg.Write(input);
        info.SendSubjectMessage(this, true, msg);
    }

    public void SendUnlink(uint output)
    {
        var msg = gc.net.CreateMessage(0);
        msg.Write((byte)PIOSMessage.Unlink);
        msg.Write(output);
        info.SendSubjectMessage(this, true, msg);
    }

    /// <summary>
    /// Power state is carried by the message kind instead of an extra bool field.
    /// </summary>
    public void SendNodePowered(PIOSNode node, bool powered)
    {
        var msg = gc.net.CreateMessage(0);
        if (powered)
            msg.Write((byte)PIOSMessage.NodePowered);
        else
            msg.Write((byte)PIOSMessage.NodeUnpowered);
        msg.Write(node.uniqueID);
        info.SendSubjectMessage(this, true, msg);
    }

    public void SendLinkPowered(PIOSLink link, bool powered)
    {
        var msg = gc.net.CreateMessage(0);
        if (powered)
            msg.Write((byte)PIOSMessage.LinkPowered);
        else
            msg.Write((byte)PIOSMessage.LinkUnpowered);
        msg.Write(link.uniqueID);
        info.SendSubjectMessage(this, true, msg);
    }

    public void OnDisconnected()
    {
        
    }
}
