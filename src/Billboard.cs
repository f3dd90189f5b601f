using System.Collections.Generic;
using System.IO;
using Lidgren.Network;
using UnityEngine;

/// <summary>
/// A player's board of quests on offer (QuestData "in_game_listing"): listings come for their listing time and go,
/// and one the player takes becomes the player's quest. The server (or a single player game) keeps it, clients show it.
/// </summary>
public class Billboard : INetworkSubject
{
    private const ushort CURRENT_VERSION = 1;
    private const int MAX_LISTINGS = 5;

    NetworkSubjectInfo _info = new NetworkSubjectInfo();
    List<QuestListingInfo> listings = new List<QuestListingInfo>();
    PlayerEntity player;

    Timer listingTimer = new Timer(30d);
    Timer tickTimer = new Timer(0d);
    System.Random random = new System.Random();

    public NetworkSubjectInfo info { get { return _info; } }

    public byte SubjectTypeID { get { return (byte)NetSubjects.Billboard; } }

    public int SubjectChannelID { get { return 1; } }

    public void Setup(PlayerEntity player)
    {
        this.player = player;

        if (gc.net.IsServer)
        {
            info.networkScope = NetworkScope.Observer;
            info.targetObserver = player.playerLink.client.observer;
            gc.net.RegisterSubject(this);
        }
    }

    public QuestListingInfo[] GetQuestListings()
    {
        lock (listings)
            return listings.ToArray();
    }

    public void UpdateListing(PlayerEntity player)
    {
        float elapsed = (float)tickTimer.tick();
        if (gc.net.IsClient || this.player == null)
            return;

        foreach (QuestListingInfo listing in GetQuestListings())
        {
            listing.timeRemaining -= elapsed;
            if (listing.timeRemaining <= 0)
                Remove(listing, BillboardEvent.Remove);
        }

        if (!listingTimer.expired())
            return;
        listingTimer.reset();

        if (listings.Count >= MAX_LISTINGS)
            return;

        List<QuestData> offers = new List<QuestData>();
        foreach (QuestData quest in EGame.i.getDatabase().getTangibles<QuestData>())
        {
            if (!quest.billboard || player.Stats.quests.HasQuest(quest.guid) || Find(quest.guid) != null)
                continue;
            if (quest.depthRange != Vector2.zero && (player.pos.y < quest.depthRange.x || player.pos.y > quest.depthRange.y))
                continue;
            offers.Add(quest);
        }
        if (offers.Count == 0)
            return;

        QuestListingInfo added = new QuestListingInfo()
        {
            quest = offers[random.Next(offers.Count)],
            seed = random.Next(1, int.MaxValue)
        };
        added.timeRemaining = added.quest.listingTime;
        lock (listings)
            listings.Add(added);
        Notify(BillboardEvent.Added, added);
    }

    public void ClickAccept(string guid, int seed)
    {
        if (gc.net.IsClient)
        {
            NetOutgoingMessage msg = gc.net.CreateMessage();
            msg.Write((byte)BillboardEvent.Accept);
            msg.Write(guid);
            msg.Write(seed);
            info.SendSubjectMessage(this, true, msg);
            return;
        }

        QuestListingInfo listing = Find(guid);
        if (listing == null || listing.seed != seed || listing.taken)
            return;

        listing.taken = true;
        Remove(listing, BillboardEvent.Accept);
        player.Stats.quests.AddQuest(new Quest(listing.quest, seed));
    }

    QuestListingInfo Find(string guid)
    {
        lock (listings)
            return listings.Find(l => l.quest.guid == guid);
    }

    void Remove(QuestListingInfo listing, BillboardEvent evt)
    {
        lock (listings)
            listings.Remove(listing);
        Notify(evt, listing);
    }

    void Notify(BillboardEvent evt, QuestListingInfo listing)
    {
        if (gc.net.IsServer)
        {
            NetOutgoingMessage msg = gc.net.CreateMessage();
            msg.Write((byte)evt);
            Write(msg, listing);
            info.SendSubjectMessage(this, true, msg);
        }
        else
            TaskUIAPI.OnBillboardEvent(evt, listing);
    }

    static void Write(NetOutgoingMessage msg, QuestListingInfo listing)
    {
        msg.Write(listing.quest.guid);
        msg.Write(listing.seed);
        msg.Write(listing.timeRemaining);
    }

    static QuestListingInfo Read(NetIncomingMessage msg)
    {
        QuestListingInfo listing = new QuestListingInfo();
        listing.quest = EGame.i.getDatabase().getTangible<QuestData>(msg.ReadString());
        listing.seed = msg.ReadInt32();
        listing.timeRemaining = msg.ReadFloat();
        return listing;
    }

    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        if (eventType != SubjectEvent.Add)
            return;

        QuestListingInfo[] all = GetQuestListings();
        evt.message.Write(all.Length);
        foreach (QuestListingInfo listing in all)
            Write((NetOutgoingMessage)evt.message, listing);
    }

    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                int count = evt.message.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    QuestListingInfo listing = Read((NetIncomingMessage)evt.message);
                    if (listing.quest != null)
                        lock (listings)
                            listings.Add(listing);
                }
                break;
            case SubjectEvent.Message:
                BillboardEvent type = (BillboardEvent)evt.message.ReadByte();
                if (gc.net.IsServer)
                {
                    if (type == BillboardEvent.Accept)
                        ClickAccept(evt.message.ReadString(), evt.message.ReadInt32());
                    break;
                }

                QuestListingInfo received = Read((NetIncomingMessage)evt.message);
                if (received.quest == null)
                    break;
                if (type == BillboardEvent.Added)
                {
                    lock (listings)
                        listings.Add(received);
                }
                else
                {
                    QuestListingInfo listed = Find(received.quest.guid);
                    if (listed != null)
                        lock (listings)
                            listings.Remove(listed);
                }
                TaskUIAPI.OnBillboardEvent(type, received);
                break;
        }
    }

    public void Load(BinaryReader reader)
    {
        ushort version = reader.ReadUInt16();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            QuestListingInfo listing = new QuestListingInfo();
            listing.quest = EGame.i.getDatabase().getTangible<QuestData>(reader.ReadString());
            listing.seed = reader.ReadInt32();
            listing.timeRemaining = reader.ReadSingle();
            if (listing.quest != null)
                listings.Add(listing);
        }
    }

    public void Flush(BinaryWriter writer)
    {
        QuestListingInfo[] all = GetQuestListings();
        writer.Write(CURRENT_VERSION);
        writer.Write(all.Length);
        foreach (QuestListingInfo listing in all)
        {
            writer.Write(listing.quest.guid);
            writer.Write(listing.seed);
            writer.Write(listing.timeRemaining);
        }
    }

    public void OnDisconnected()
    {
        lock (listings)
            listings.Clear();
    }
}
