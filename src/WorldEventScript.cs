/*
 * Base class for world event behaviours: every hook is an empty virtual, so a subclass overrides
 * only what it needs. The write and read hooks come in pairs that must match: OnPreSave with
 * OnPostLoad, and OnCreateAddPacket with OnReceiveAddPacket.
 */
using System.IO;
using Lidgren.Network;

public class WorldEventScript
{
    public WorldEvent worldEvent;

	public WorldEventScript()
	{
	}

    public virtual string Goal { get { return string.Empty; } }

    public virtual void OnCreated() { }
    public virtual void OnRemoved() { }
    public virtual void OnUpdate() { }
    public virtual void OnPreSave(BinaryWriter writer) { }
    public virtual void OnPostLoad(BinaryReader reader) { }
    public virtual void OnReceiveMessage(NetIncomingMessage msg) { }

    public virtual void OnCreateAddPacket(NetOutgoingMessage msg) { }
    public virtual void OnReceiveAddPacket(NetIncomingMessage msg) { }
}
