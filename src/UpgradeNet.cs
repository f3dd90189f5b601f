/*
 * Network subject that carries one upgrade tree's rank: SendUpgrade sends the tree ID and its
 * current rank as two bytes, and ReceivePacket applies upgrades to the local player until its rank
 * for that tree reaches the received one. A received rank at or below the local rank changes
 * nothing, so ranks never go down through this path. CreatePacket and OnDisconnected do nothing.
 */
using Lidgren.Network;

public class UpgradeNet : INetworkSubject
{
    /// <summary>
    /// Used by INetworkSubject.
    /// </summary>
    private NetworkSubjectInfo _info = new NetworkSubjectInfo();

    public UpgradeNet()
    {
        this.info.networkScope = NetworkScope.Observer;
    }

    public NetworkSubjectInfo info
    {
        get { return _info; }
    }

    public byte SubjectTypeID
    {
        get { return (byte)NetSubjects.UpgradeNet; }
    }

    public int SubjectChannelID
    {
        get { return 1; }
    }

    public void SendUpgrade(UpgradeSet upgrades, PlayerUpgrade changed)
    {
        int upgradeRank = upgrades.GetUpgrade(changed);

        NetOutgoingMessage msg = gc.net.CreateMessage(0);
        // Both values are cast to a byte; a rank is at most UPGRADE_COUNT_PER_TREE, which fits.
        msg.Write((byte)changed);
        msg.Write((byte)upgradeRank);

        info.SendSubjectMessage(this, false, msg);
    }

    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case (SubjectEvent.Message):
                {
                    PlayerUpgrade upgrade = (PlayerUpgrade)evt.message.ReadByte();
                    int remoteRank = evt.message.ReadByte();

                    // Tree IDs outside the enum and ranks above UPGRADE_COUNT_PER_TREE are
                    // rejected before the player is touched.
                    if ((int)upgrade >= (int)PlayerUpgrade.Count || remoteRank > UpgradeSet.UPGRADE_COUNT_PER_TREE)
                    {
                        break;
                    }

                    PlayerEntity player = EGame.i.getLocalPlayer();

                    UpgradeSet set = player.Stats.upgradeSet;

                    int localRank = set.GetUpgrade(upgrade);


                    // Each ApplyUpgrade raises the local rank by one, so local 3 and remote 5
                    // applies two upgrades, both recorded at upgrade index 0.
                    for (int i = localRank; i < remoteRank; i++)
                    {
                         set.ApplyUpgrade(0, upgrade);
                    }
                   
                    break;
                }
            default:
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
