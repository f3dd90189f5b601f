using System.IO;
using UnityEngine;

/// <summary>
/// A node of the PIOS circuit: named input and output links, and a behaviour (PIOSBehaviour) that powers its outputs from its inputs
/// </summary>
public class PIOSNode
{
    static Factory<string, PIOSBehaviour> behaviours;

    public uint uniqueID;
    public PIOSNodeData data;
    public PIOSBehaviour script;
    public PIOSLink[] _inputs = new PIOSLink[0];
    public PIOSLink[] _outputs = new PIOSLink[0];
    public string icon;
    public Color color = Color.white;
    public bool save = true;
    bool powered;

    public event OnNodeChanged onPoweredChange;
    public event OnLinkChange onInputChanged;
    public event OnLinkChange onOutputChanged;

    public bool Powered { get { return powered; } }

    static PIOSManager manager { get { return EGame.i.getOverworld().piosManager; } }

    public static PIOSNode Create(string guid, TangibleDatabase database)
    {
        if (EGame.i.getOverworld() == null)
            return null;
        PIOSNodeData data = database.getTangible<PIOSNodeData>(guid);
        if (data == null)
        {
            Debug.LogError("Unable to find PIOS node data " + guid);
            return null;
        }

        PIOSNode node = manager._internalCreateNewNode();
        node.Setup(data, null);
        manager._addNode(node);
        node.script.OnCreated(node);
        return node;
    }

    void Setup(PIOSNodeData data, BinaryReader reader)
    {
        this.data = data;
        icon = data.icon;
        color = data.color;

        if (behaviours == null)
            behaviours = new Factory<string, PIOSBehaviour>("PIOSBehaviour");
        if (!behaviours.Create(data.behaviour, out script))
            behaviours.Create("default", out script);

        _inputs = CreateLinks(true, data.inputs, data.inputTooltips, data.inputIcons, data.inputPositions, reader);
        _outputs = CreateLinks(false, data.outputs, data.outputTooltips, data.outputIcons, data.outputPositions, reader);
    }

    PIOSLink[] CreateLinks(bool input, string[] names, string[] tooltips, string[] icons, Vector2[] positions, BinaryReader reader)
    {
        int saved = reader == null ? 0 : reader.ReadInt32();
        PIOSLink[] links = new PIOSLink[names.Length];
        for (int i = 0; i < Mathf.Max(saved, names.Length); i++)
        {
            PIOSLink link = i < saved ? new PIOSLink() : manager._internalCreateNewLink();
            if (i < saved)
            {
                link.uniqueID = reader.ReadUInt32();
                link.parentID = reader.ReadUInt32();
                link.childID = reader.ReadUInt32();
                link._powered = reader.ReadBoolean();
            }
            if (i >= names.Length)
                continue;

            link.input = input;
            link.nodeID = uniqueID;
            link.nickName = names[i];
            link.tooltip = tooltips[i];
            link.icon = icons[i];
            link.position = positions[i];
            links[i] = link;
        }
        return links;
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(uniqueID);
        writer.Write(data.guid);
        writer.Write(powered);
        SaveLinks(writer, _inputs);
        SaveLinks(writer, _outputs);
    }

    static void SaveLinks(BinaryWriter writer, PIOSLink[] links)
    {
        writer.Write(links.Length);
        foreach (PIOSLink link in links)
        {
            writer.Write(link.uniqueID);
            writer.Write(link.parentID);
            writer.Write(link.childID);
            writer.Write(link._powered);
        }
    }

    public void Load(BinaryReader reader, ushort major, ushort version)
    {
        uniqueID = reader.ReadUInt32();
        string guid = reader.ReadString();
        powered = reader.ReadBoolean();

        PIOSNodeData nodeData = EGame.i.getDatabase().getTangible<PIOSNodeData>(guid);
        if (nodeData == null)
        {
            Debug.LogError("Unable to find PIOS node data " + guid);
            for (int side = 0; side < 2; side++)
                reader.ReadBytes(reader.ReadInt32() * 13);
            return;
        }
        Setup(nodeData, reader);
        manager._addNode(this);
        script.OnLoaded(this);
    }

    public void Remove()
    {
        foreach (PIOSLink link in _inputs)
            link.Unlink();
        foreach (PIOSLink link in _outputs)
            link.Unlink();

        ThreadEvents.PIOS(() =>
        {
            foreach (PIOSLink link in _inputs)
                manager._internalRemoveLink(link);
            foreach (PIOSLink link in _outputs)
                manager._internalRemoveLink(link);
            manager._internalRemoveNode(this);
            script.OnRemoved(this);
        });
    }

    PIOSLink GetLink(PIOSLink[] links, string nickName)
    {
        for (int i = 0; i < links.Length; i++)
        {
            if (links[i].nickName == nickName)
                return links[i];
        }
        return null;
    }

    public bool HasOutput(string nickName)
    {
        return GetLink(_outputs, nickName) != null;
    }

    public bool IsInputPowered(string nickName)
    {
        PIOSLink link = GetLink(_inputs, nickName);
        return link != null && link.Powered;
    }

    public bool IsOutputPowered(string nickName)
    {
        PIOSLink link = GetLink(_outputs, nickName);
        return link != null && link.Powered;
    }

    public void SetPowered(bool powered)
    {
        if (this.powered == powered)
            return;
        this.powered = powered;

        script.OnNodePowerChanged(this);
        if (onPoweredChange != null)
            onPoweredChange(this, powered);
    }

    public void SetPoweredOutput(string nickName, bool powered)
    {
        PIOSLink link = GetLink(_outputs, nickName);
        if (link == null)
        {
            Debug.LogError("PIOS node " + data.name + " has no output " + nickName);
            return;
        }
        link.Powered = powered;
    }

    void InputChanged(string nickName, LinkStateChange change)
    {
        if (onInputChanged != null)
            onInputChanged(this, GetLink(_inputs, nickName), change);
    }

    void OutputChanged(string nickName, LinkStateChange change)
    {
        if (onOutputChanged != null)
            onOutputChanged(this, GetLink(_outputs, nickName), change);
    }

    public void OnInputLinked(string nickName, PIOSNode parent, string parentNickName)
    {
        InputChanged(nickName, LinkStateChange.Linked);
    }

    public void OnOutputLinked(string nickName, PIOSNode child, string childNickName)
    {
        OutputChanged(nickName, LinkStateChange.Linked);
    }

    public void OnInputUnlinked(string nickName)
    {
        InputChanged(nickName, LinkStateChange.Unlinked);
    }

    public void OnOutputUnlinked(string nickName)
    {
        OutputChanged(nickName, LinkStateChange.Unlinked);
    }

    public void OnInputPowerChanged(string nickName, bool powered)
    {
        script.OnInputPowerChanged(this, nickName, powered);
        script.OnUpdate(this, nickName, powered);
        InputChanged(nickName, powered ? LinkStateChange.Powered : LinkStateChange.Unpowered);
    }

    public void OnOutputPowerChanged(string nickName, bool powered)
    {
        script.OnOutputPowerChanged(this, nickName, powered);
        OutputChanged(nickName, powered ? LinkStateChange.Powered : LinkStateChange.Unpowered);
    }
}
