/*
 * Keeps the list of active parties and answers membership questions by scanning it. On the server,
 * CreateParty, AddMemberToParty, SetPartyLeader, RemoveMemberFromParty and DestroyParty change
 * parties and their network registration. Clients fill the same list through ClientAddParty and
 * ClientRemoveParty as Party subjects arrive and leave. Every access to the list takes a lock on
 * it, and Update forwards to each party's own Update.
 */
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using UnityEngine;

public class PartyManager {
    private List<Party> activeParties = new List<Party>();

    public PartyManager() {
    }

    public void ClientAddParty(Party party) {
        lock (activeParties) {
            activeParties.Add(party);
        }
    }

    public void ClientRemoveParty(Party party) {
        lock (activeParties) {
            activeParties.Remove(party);
        }
    }

    /// <summary>
    /// Server only; it returns null when the leader is already in a party. The party is registered
    /// as a network subject before the leader is added, because AddMember and SetLeaderID send
    /// subject messages on the server. The party joins the local list last.
    /// </summary>
    public Party CreateParty(ushort leaderID) {
        if (!gc.net.IsServer) {
            Debug.LogError("Cannot create party because we are not the server");
            return null;
        }

        if (GetParty(leaderID) != null) {
            return null;
        }

        Party newParty = new Party();
        gc.net.RegisterSubject(newParty);
        newParty.AddMember(leaderID);
        newParty.SetLeaderID(leaderID);
        lock (activeParties) {
            activeParties.Add(newParty);
        }
        return newParty;
    }

    /// <summary>
    /// Check if a player is already in a party.
    /// </summary>
    /// <returns>
    /// <c>true</c>
    /// if the player is already in another party; otherwise,
    /// <c>false</c>
    /// .
    /// </returns>
    public bool HasParty(ushort playerID) {
        return GetParty(playerID) != null;
    }

    /// <summary>
    /// True only when both players are in parties and those parties are the same; a player without
    /// a party gives false.
    /// </summary>
    public bool IsPartyMember(ushort myID, ushort theirID) {
        Party p1 = GetParty(myID);
        Party p2 = GetParty(theirID);
        if (p1 == null || p2 == null) {
            return false;
        }
        return p1 == p2;
    }

    /// <summary>
    /// True only when both players are in parties and those parties differ.
    /// </summary>
    public bool IsInOtherParty(ushort myID, ushort theirID) {
        Party p1 = GetParty(myID);
        Party p2 = GetParty(theirID);
        if (p1 == null || p2 == null) {
            return false;
        }
        return p1 != p2;
    }

    /// <summary>
    /// Linear scan that returns the first party whose slots contain the id, or null if none does.
    /// </summary>
    private Party GetParty(ushort playerID) {
        lock (activeParties) {
            for (int i = 0; i < activeParties.Count; i++) {
                if (activeParties[i].ContainsPlayer(playerID)) {
                    return activeParties[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Set a new party leader.
    /// </summary>
    /// <param name="currentLeaderID">
    /// The current party leader.
    /// </param>
    /// <param name="newLeaderID">
    /// The new party leader.
    /// </param>
    /// <returns>
    /// <c>true</c>
    /// if the leader was successfully changed; otherwise,
    /// <c>false</c>
    /// .
    /// </returns>
    public bool SetPartyLeader(ushort currentLeaderID, ushort newLeaderID) {
        // Both players must be in one party and currentLeaderID must be its leader. SetLeaderID
        // then makes the change and, on the server, sends it to clients.
        Party p1 = GetParty(currentLeaderID);
        Party p2 = GetParty(newLeaderID);
        if (p1 == null || p1 != p2) {
            return false;
        }

        if (p1.GetLeaderID() != currentLeaderID) {
            return false;
        }

        return p1.SetLeaderID(newLeaderID);
    }

    /// <summary>
    /// The invitee must have no party and the inviter must be in one. A full party makes AddMember
    /// return false.
    /// </summary>
    public bool AddMemberToParty(ushort inviterID, ushort playerID) {
        Party invitingParty = GetParty(inviterID);
        Party currentParty = GetParty(playerID);
        if (currentParty != null) {
            return false;
        }

        if (invitingParty == null) {
            return false;
        }

        return invitingParty.AddMember(playerID);
    }

    /// <summary>
    /// Removes a member from a party.
    /// </summary>
    /// <param name="playerID">
    /// The unique player id of the player to remove.
    /// </param>
    public bool RemoveMemberFromParty(ushort playerID) {
        Party party = GetParty(playerID);
        if (party == null) {
            return false;
        }

        bool result = party.RemoveMember(playerID);
        // A party left with one member or none is destroyed. For example, removing one player from
        // a pair leaves one member and ends the party.
        if (result && party.GetMemberCount() <= 1) {
            DestroyParty(party);
        }
        return result;
    }

    public void DestroyParty(Party party) {
        // Only the server registers subjects, so only the server unregisters them; clients just
        // drop the party from the list.
        if (gc.net.IsServer) {
            gc.net.UnregisterSubject(party);
        }
        lock (activeParties) {
            activeParties.Remove(party);
        }
    }

    public void Update() {
        lock (activeParties) {
            for (int i = 0; i < activeParties.Count; i++) {
                // The server updates every party. A client updates only the party that holds its
                // local player, and none while there is no local player.
                if (gc.net.IsServer) {
                    activeParties[i].Update();
                } else if (EGame.i.getLocalPlayer() != null) {
                    if (activeParties[i].ContainsPlayer(EGame.i.getLocalPlayer().info.uniqueID)) {
                        activeParties[i].Update();
                    }
                }
            }
        }
    }
}
