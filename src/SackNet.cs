/*
 * Network subject that synchronizes one slot of a player's inventory, gear, toolbar or open chest
 * at a time. UpdateSack writes the sack type, the slot and the item into a subject message.
 * ReceivePacket reads them back in the same order and writes the item into the matching slot of
 * the right player.
 */
using Lidgren.Network;
public class SackNet : INetworkSubject
{
    private NetworkSubjectInfo _info = new NetworkSubjectInfo();
    public SackNet()
    {
        info.networkScope = NetworkScope.Observer;
    }

    public NetworkSubjectInfo info
    {
        get
        {
            return this._info;
        }
    }
    public byte SubjectTypeID
    {
        get
        {
            return 9;
        }
    }
    public int SubjectChannelID
    {
        get
        {
            return 1;
        }
    }

    public void UpdateSack(SackType stackType, int slot, Item newItem)
    {
        NetOutgoingMessage message = gc.net.CreateMessage(0);
        // Type and slot each go out as one byte, and ReceivePacket must read them in this order
        // before the item.
        message.Write((byte)stackType);
        message.Write((byte)slot);
        newItem.Send(message);
        this.info.SendSubjectMessage(this, false, message);
    }

    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Message:
                SackType stackType = (SackType)evt.message.ReadByte();
                int slot = evt.message.ReadByte();
                PlayerEntity playerEntity = EGame.i.getLocalPlayer();
                // On the server, the target is the player linked to the sending client's observer,
                // not the local player.
                if (gc.net.IsServer)
                {
                    PlayerLink playerLink = (PlayerLink)gc.net.GetNetworkSubject(evt.client.observer.hostSubjectID);
                    playerEntity = playerLink.playerEntity;
                }

                Item item = new Item();
                item.Receive((NetIncomingMessage)evt.message);
                switch (stackType)
                {
                    case SackType.InventoryItem:
                        // Out-of-range slots are ignored, and a chest update applies only while
                        // the player has a chest sack open.
                        if (slot < playerEntity.Container.inventory.Count)
                            playerEntity.Container.inventory[slot].Set(item, gc.net.IsServer);
                        break;
                    case SackType.GearItem:
                        if (slot < playerEntity.Container.gear.Count)
                            playerEntity.Container.gear[slot].Set(item, gc.net.IsServer);
                        break;
                    case SackType.ToolbarItem:
                        if (slot < playerEntity.Container.toolbar.Count)
                            playerEntity.Container.toolbar[slot].Set(item, gc.net.IsServer);
                        break;
                    case SackType.ChestItem:
                        if (playerEntity.Container.openChestSack != null && slot < playerEntity.Container.openChestSack.Count)
                        {
                            playerEntity.Container.openChestSack[slot].Set(item, gc.net.IsServer);
                        }
                        break;
                }
                break;
        }
    }
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {

    }
    public void OnDisconnected()
    {

    }
}
