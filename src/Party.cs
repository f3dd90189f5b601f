/*
 * Tracks one party of up to six players as a network subject, keeping member ids in fixed slots
 * where 0 marks a free slot. On the server, AddMember, RemoveMember and SetLeaderID change the
 * slots and send a Message subject event that starts with a PartyPacket byte. On clients,
 * ReceivePacket applies the same changes, and its Add case reads the full snapshot that
 * CreatePacket writes. Client-side changes go through OnMembersUpdated, which resolves member
 * entities and refreshes the party frame and the social list. Update drops departed members on the
 * server and refreshes the frame on clients.
 */
using System.Collections.Generic;
using System.Linq;
using Coherent.UI;
using Coherent.UI.Binding;
using Lidgren.Network;
using UnityEngine;

/// <summary>
/// Kinds of Message subject event; the byte value is written first, followed by a player id as a
/// ushort.
/// </summary>
public enum PartyPacket : byte {
    Add = 0,
    Remove,
    Leader
}

public class Party : INetworkSubject {

    private const int MAX_PARTY_SIZE = 6;

    private ushort leaderID = 0;
    private NetworkSubjectInfo _info = new NetworkSubjectInfo();
    /// <summary>
    /// Slot i here pairs with slot i of memberEntities. A 0 id marks a free slot, so an id of 0
    /// cannot be held as a member, and ContainsPlayer(0) is true whenever any slot is free.
    /// </summary>
    private ushort[] memberIds = new ushort[MAX_PARTY_SIZE];
    /// <summary>
    /// Cache of resolved entities, refreshed by OnMembersUpdated on clients and overwritten by
    /// Update on the server.
    /// </summary>
    private PlayerEntity[] memberEntities = new PlayerEntity[MAX_PARTY_SIZE];

    public Party() {
        info.networkScope = NetworkScope.All;
    }

    public NetworkSubjectInfo info {
        get { return _info; }
    }

    public virtual byte SubjectTypeID {
        get { return 27; }
    }

    public int SubjectChannelID {
        get { return 1; }
    }

    /// <summary>
    /// Promote a player to party leader.
    /// </summary>
    /// <returns>
    /// <c>true</c>
    /// if the promote was successful; otherwise,
    /// <c>false</c>
    /// .
    /// </returns>
    public bool SetLeaderID(ushort leaderID) {
        // A player who is not a member is refused with false, and the leader stays as it was.
        if (ContainsPlayer(leaderID)) {
            this.leaderID = leaderID;
            if (gc.net.IsServer) {
                NetOutgoingMessage msg = gc.net.CreateMessage();
                // 2 is the byte value of PartyPacket.Leader, which clients read back in
                // ReceivePacket as a leader change.
                msg.Write((byte)2);
                msg.Write(leaderID);
                info.SendSubjectMessage(this, false, msg);
            }
            return true;
        } else {
            return false;
        }
    }

    public ushort GetLeaderID() {
        return leaderID;
    }

    public bool IsEmpty() {
        for (int i = 0; i < memberIds.Length; i++) {
            if (memberIds[i] != 0) {
                return false;
            }
        }
        return true;
    }

    public bool ContainsPlayer(ushort playerID) {
        for (int i = 0; i < memberIds.Length; i++) {
            if (memberIds[i] == playerID) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts the non-zero slots, so a full party gives 6 and an empty one gives 0.
    /// </summary>
    public int GetMemberCount() {
        int memberCount = 0;
        for (int i = 0; i < memberIds.Length; i++) {
            if (memberIds[i] != 0) {
                memberCount++;
            }
        }
        return memberCount;
    }

    /// <summary>
    /// Fills the first free slot. The id is not checked for duplicates, so callers keep a player
    /// out of a second slot (PartyManager.AddMemberToParty requires the player to have no party).
    /// Returns false when all six slots are taken.
    /// </summary>
    public bool AddMember(ushort playerID) {
        for (int i = 0; i < memberIds.Length; i++) {
            if (memberIds[i] == 0) {
                memberIds[i] = playerID;
                SocialUIAPI.UpdatePlayer(memberIds[i]); // this feels hacky
                if (gc.net.IsServer) {
                    NetOutgoingMessage msg = gc.net.CreateMessage();
                    msg.Write((byte)PartyPacket.Add);
                    msg.Write(playerID);
                    info.SendSubjectMessage(this, false, msg);
                }
                OnMembersUpdated();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the first slot that holds the id, and returns false if no slot holds it.
    /// </summary>
    public bool RemoveMember(ushort playerID) {
        for (int i = 0; i < memberIds.Length; i++) {
            if (memberIds[i] == playerID) {
                // On a client whose local player is the one leaving, the party frame is emptied
                // before the slot is cleared.
                if (gc.net.IsClient && EGame.i.getLocalPlayer() != null) {
                    if (EGame.i.getLocalPlayer().info.uniqueID == playerID) {
                        PartyUIAPI.ClearMembers();
                    }
                    SocialUIAPI.UpdatePlayer(memberIds[i]);
                }

                memberIds[i] = 0;
                if (gc.net.IsServer) {
                    NetOutgoingMessage msg = gc.net.CreateMessage();
                    msg.Write((byte)PartyPacket.Remove);
                    msg.Write(playerID);
                    info.SendSubjectMessage(this, false, msg);
                    // When the leader leaves, each remaining member is promoted in turn through
                    // SetLeaderID. The last non-empty slot ends up as leader, and one Leader
                    // message is sent per promotion. If no one is left, leaderID keeps the removed
                    // id.
                    if (leaderID == playerID) {
                        for (int j = 0; j < memberIds.Length; j++) {
                            if (j == i) {
                                continue;
                            }
                            if (memberIds[j] != 0) {
                                SetLeaderID(memberIds[j]);
                            }
                        }
                    }
                }
                OnMembersUpdated();
                return true;
            }
        }
        return false;
    }

    #region Network Message Callbacks

    /// <summary>
    /// This is called when the entity is sending data from the server to the client.
    /// </summary>
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt) {
        // Only the Add event writes data: the six slot ids in slot order, zeros included, then the
        // leader id, 14 bytes in all. The Add case of ReceivePacket reads them back in the same
        // order.
        switch (eventType) {
            case SubjectEvent.Add: {
                    for (int i = 0; i < memberIds.Length; i++) {
                        evt.message.Write(memberIds[i]);
                    }
                    evt.message.Write(leaderID);
                } break;
        }
    }

    /// <summary>
    /// This is called when the client is handling the data sent by the server.
    /// </summary>
    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt) {
        ushort memberID = 0;
        switch (eventType) {
            case SubjectEvent.Add: {
                // All six ids are read so that the stream stays aligned. A zero skips its slot and
                // leaves the slot's current value in place.
                for (int i = 0; i < memberIds.Length; i++) {
                    memberID = evt.message.ReadUInt16();
                    if (memberID == 0) {
                        continue;
                    }
                    memberIds[i] = memberID;
                    SocialUIAPI.UpdatePlayer(memberIds[i]); // this feels hacky
                }
                leaderID = evt.message.ReadUInt16();
                OnMembersUpdated();
                // Registers the party with the local PartyManager so that GetParty and Update can
                // find it on this client.
                EGame.i.getOverworld().partyManager.ClientAddParty(this);
            } break;
            case SubjectEvent.Remove: {
                    // On subject removal, a local player who was a member has the party frame and
                    // social state reset before the party leaves the manager. After that, every
                    // slot, empty ones included, gets a social refresh; the ids themselves are not
                    // cleared.
                    if (EGame.i.getLocalPlayer() != null && ContainsPlayer(EGame.i.getLocalPlayer().info.uniqueID)) {
                        PartyUIAPI.ClearMembers();
                        SocialUIAPI.UpdateState(false, false);
                    }
                    EGame.i.getOverworld().partyManager.ClientRemoveParty(this);
                    for (int i = 0; i < memberIds.Length; i++) {
                        SocialUIAPI.UpdatePlayer(memberIds[i]);
                    }
                } break;
            case SubjectEvent.Message: {
                    // Message payloads start with a PartyPacket byte, written on the server by
                    // AddMember, RemoveMember or SetLeaderID.
                    PartyPacket packetType = (PartyPacket)evt.message.ReadByte();
                    switch (packetType) {
                        case PartyPacket.Add: {
                                memberID = evt.message.ReadUInt16();
                                // Uses the same first-free-slot rule as AddMember on the server,
                                // so slot positions follow the server's as long as messages arrive
                                // in order.
                                if (memberID != 0) {
                                    for (int i = 0; i < memberIds.Length; i++) {
                                        if (memberIds[i] == 0) {
                                            memberIds[i] = memberID;
                                            SocialUIAPI.UpdatePlayer(memberIds[i]); // this feels hacky
                                            OnMembersUpdated();
                                            break;
                                        }
                                    }
                                }
                            } break;
                        case PartyPacket.Remove: {
                                memberID = evt.message.ReadUInt16();
                                if (memberID != 0) {
                                    for (int i = 0; i < memberIds.Length; i++) {
                                        if (memberIds[i] == memberID) {
                                            // If the local player is the one removed, the whole
                                            // frame and the social state are reset. If another
                                            // member leaves while the local player is still in the
                                            // party, only that member's frame entry is removed.
                                            if (gc.net.IsClient && EGame.i.getLocalPlayer() != null) {
                                                if (EGame.i.getLocalPlayer().info.uniqueID == memberID) {
                                                    PartyUIAPI.ClearMembers();
                                                    SocialUIAPI.UpdateState(false, false);
                                                } else if (ContainsPlayer(EGame.i.getLocalPlayer().info.uniqueID)) {
                                                    PartyUIAPI.RemoveMember(memberIds[i]);
                                                }
                                            }
                                            // The social entry is refreshed before the slot is
                                            // zeroed, while the id is still there to pass.
                                            SocialUIAPI.UpdatePlayer(memberIds[i]); // this feels hacky
                                            memberIds[i] = 0;
                                            OnMembersUpdated();
                                            break;
                                        }
                                    }
                                }
                            } break;
                        case PartyPacket.Leader: {
                                leaderID = evt.message.ReadUInt16();
                                // Becoming leader locally turns on leader state in the social UI.
                                // OnMembersUpdated then recomputes that state for any local player
                                // still in the party.
                                if (EGame.i.getLocalPlayer() != null && leaderID == EGame.i.getLocalPlayer().info.uniqueID) {
                                    SocialUIAPI.UpdateState(true, true);
                                }
                                OnMembersUpdated();
                            } break;
                    }
                } break;
        }
    }

    /// <summary>
    /// Client-only sync of the cached entities with memberIds, and of the party frame and social
    /// list with both. It returns at once on the server or with no local player, and a local player
    /// outside the party only has its social state turned off.
    /// </summary>
    private void OnMembersUpdated() {
        if (gc.net.IsServer) {
            return;
        }

        if (EGame.i.getLocalPlayer() == null) {
            return;
        }

        if (!ContainsPlayer(EGame.i.getLocalPlayer().info.uniqueID)) {
            SocialUIAPI.UpdateState(false, false);
            return;
        }

        for (int i = 0; i < memberEntities.Length; i++) {
            if (memberIds[i] != 0) {
                // A slot is resolved again only when its cached entity is missing or holds a
                // different id, so members that have not changed are not added to the frame twice.
                if (memberEntities[i] == null || memberEntities[i].info.uniqueID != memberIds[i]) {
                    memberEntities[i] = ENet.i.GetNetworkSubject(memberIds[i]) as PlayerEntity;
                    if (memberEntities[i] != null) {
                        PartyUIAPI.AddMember(memberIds[i], memberIds[i] == leaderID);
                        if (memberIds[i] != EGame.i.getLocalPlayer().info.uniqueID) {
                            SocialUIAPI.AddPlayer(memberEntities[i].name, memberIds[i]);
                        }
                    } else {
                        Debug.LogError("Party: Could not find subject: " + memberIds[i] + " " + ENet.i.GetNetworkSubject(memberIds[i]));
                    }
                }
            } else if (memberEntities[i] != null) {
                // An emptied slot drops its cached entity. If that player is not the local one and
                // is still a known subject, it is passed to SocialUIAPI.AddPlayer again.
                if (memberEntities[i].info.uniqueID != EGame.i.getLocalPlayer().info.uniqueID && ENet.i.GetNetworkSubject(memberEntities[i].info.uniqueID) != null) {
                    SocialUIAPI.AddPlayer(memberEntities[i].name, memberEntities[i].info.uniqueID);
                }
                memberEntities[i] = null;
            }
        }
        // Final social state: the leader flag comes from leaderID, and the in-party flag is true.
        bool isLeader = EGame.i.getLocalPlayer().info.uniqueID == leaderID;
        SocialUIAPI.UpdateState(isLeader, true);
    }

    #endregion Network Message Callbacks

    /// <summary>
    /// On the server, each member is resolved afresh, and a missing entity or a null playerLink
    /// counts as a departed player. On clients, each member's current data is pushed to the party
    /// frame on every call.
    /// </summary>
    public void Update() {
        if (gc.net.IsServer) {
            for (int i = 0; i < memberIds.Length; i++) {
                if (memberIds[i] != 0) {
                    memberEntities[i] = ENet.i.GetNetworkSubject(memberIds[i]) as PlayerEntity;
                    if (memberEntities[i] == null || memberEntities[i].playerLink == null) {
                        // A departing leader hands over leadership first, with the last other
                        // non-empty slot winning as in RemoveMember. A leader who is alone
                        // destroys the party instead. In both cases the member is removed
                        // afterwards.
                        if (memberIds[i] == leaderID) {
                            if (GetMemberCount() > 1) {
                                for (int j = 0; j < memberIds.Length; j++) {
                                    if (j == i) {
                                        continue;
                                    }
                                    if (memberIds[j] != 0) {
                                        SetLeaderID(memberIds[j]);
                                    }
                                }
                            } else {
                                EGame.i.getOverworld().partyManager.DestroyParty(this);
                                if (EGame.i.getLocalPlayer() != null && ContainsPlayer(EGame.i.getLocalPlayer().info.uniqueID)) {
                                    SocialUIAPI.UpdateState(false, false);
                                    PartyUIAPI.ClearMembers();
                                }
                            }
                        }
                        RemoveMember(memberIds[i]);
                    }
                }
            }
        } else if (gc.net.IsClient) {
            for (int i = 0; i < memberIds.Length; i++) {
                if (memberIds[i] != 0) {
                    PartyUIAPI.UpdateMember(memberIds[i], memberIds[i] == leaderID);
                }
            }
        }
    }

    public void OnDisconnected() {
    }
}
