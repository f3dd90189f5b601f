/*
 * Links the social HTML view to the party system. Bind registers three view events, and each one
 * opens a Yes/No popup. Only the "Yes" button (index 0) sends the party request through the local
 * player's playerLink. The server methods push AddPlayer, RemovePlayer and UpdateState events back
 * to the view. Each of them does nothing while UIManager.v is null, and queues its work with
 * ThreadEvents.Main so the view is touched on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Coherent.UI;
using Coherent.UI.Binding;
using UnityEngine;

/// <summary>
/// Class that holds all events and methods for the Social UI HTML view
/// </summary>
public class SocialUIAPI
{
    /// <summary>
    /// The event names here must match the names the HTML view raises, or the handlers are never
    /// called.
    /// </summary>
    public static void Bind()
    {
        //Register the JS events
        UIManager.RegisterEvent("PartyInvite", new Action<int>(OnPartyInvite));
        UIManager.RegisterEvent("PartyKick", new Action<int>(OnPartyKick));
        UIManager.RegisterEvent("PartyPromote", new Action<int>(OnPartyPromote));
    }

    //////////////////////////////////////
    //JS EVENTS
    //////////////////////////////////////

    public static void OnPartyInvite(int playerID)
    {
        if (EGame.i.getLocalPlayer() == null) return;

        PopupDialogUI.Open(new PopupDialog()
        {
            title = "Invite Player",
            body = "Would you like to invite target player to your party?",
            buttons = new string[]
            {
                "Yes",
                "No"
            },
            onDialogEvent = x =>
            {
                // The local player is looked up again when the button is pressed, not reused from
                // the check above. The int is cast to ushort, so out-of-range ids wrap, for
                // example 70000 becomes 4464.
                if (x == 0) EGame.i.getLocalPlayer().playerLink.PartyInvite((ushort)playerID);
            }
        });
    }

    public static void OnPartyKick(int playerID)
    {
        // -1 means the local player clicked their own entry. It is replaced with their own
        // uniqueID, so the kick request removes the local player from the party.
        if (playerID == -1)
        {
            //Leaving a party by having themselves clicked
            playerID = EGame.i.getLocalPlayer().info.uniqueID;

            PopupDialogUI.Open(new PopupDialog()
            {
                title = "Leave Party",
                body = "You want to leave this party?",
                buttons = new string[]
                {
                    "Yes",
                    "No"
                },
                onDialogEvent = x =>
                {
                    // The lambda captures playerID after it has been reassigned, so it kicks the
                    // local player's id rather than -1.
                    if (x == 0) EGame.i.getLocalPlayer().playerLink.PartyKick((ushort)playerID);
                }
            });
        }
        else
        {
            //Kicking player from party
            PopupDialogUI.Open(new PopupDialog()
            {
                title = "Kick Player",
                body = "Do you want to kick target player from your party?",
                buttons = new string[]
                {
                    "Yes",
                    "No"
                },
                onDialogEvent = x =>
                {
                    if (x == 0) EGame.i.getLocalPlayer().playerLink.PartyKick((ushort)playerID);
                }
            });
        }
    }

    public static void OnPartyPromote(int playerID)
    {
        PopupDialogUI.Open(new PopupDialog()
        {
            title = "Promote Player",
            body = "Are you sure you want to promote this player to party leader?",
            buttons = new string[]
            {
                "Yes",
                "No"
            },
            onDialogEvent = x =>
            {
                if (x == 0) EGame.i.getLocalPlayer().playerLink.PartyPromote((ushort)playerID);
            }
        });
    }

    //////////////////////////////////////
    //SERVER METHODS
    //////////////////////////////////////

    /// <summary>
    /// Called when we have a new player add or remove
    /// </summary>
    public static void UpdatePlayer(ushort playerID)
    {
        // The `as` cast gives null both when no network subject exists and when the subject is not
        // a player, and both cases are treated as the player having left.
        PlayerEntity player = ENet.i.GetNetworkSubject(playerID) as PlayerEntity;

        //They have joined the game
        if (player != null)
        {
            // The local player is never listed in their own social view.
            if(player != EGame.i.getLocalPlayer())
                AddPlayer(player.name, playerID);
        }
        else//They have left the game
        {
            RemovePlayer(playerID);
        }
    }

    /// <summary>
    /// Called to update all current players in game
    /// </summary>
    public static void AllPlayers()
    {
        if (EGame.i.getLocalPlayer() == null) return;

        //Get all players in the local player's world
        List<Entity> players = EGame.i.getLocalPlayer().currentWorld.GetAllEntityByID(EntityType.Player);

        //Send new message
        foreach (Entity entity in players)
        {
            PlayerEntity player = entity as PlayerEntity;
            if (player == null) return;
            // The local player is skipped for the same reason as in UpdatePlayer.
            if (player == EGame.i.getLocalPlayer()) continue;

            AddPlayer(player.name, player.info.uniqueID);
        }
    }

    public static void AddPlayer(string name, int id)
    {
        if (UIManager.v == null) return;
        if (EGame.i.getLocalPlayer() == null) return;

        // Both party flags are computed on the main thread when the queued action runs, not at the
        // moment AddPlayer is called.
        ThreadEvents.Main(() =>
        {
            // The first flag checks whether the local player and this id share a party. The second
            // asks partyManager.IsInOtherParty about the same pair.
            bool isSelfMemberOfParty = EGame.i.getOverworld().partyManager.IsPartyMember(EGame.i.getLocalPlayer().info.uniqueID, (ushort)id);
            bool isOtherPlayerInParty = EGame.i.getOverworld().partyManager.IsInOtherParty(EGame.i.getLocalPlayer().info.uniqueID, (ushort)id);
            UIManager.v.TriggerEvent("AddPlayer", name, id, isSelfMemberOfParty, isOtherPlayerInParty, false, false);
        }, null);
    }

    public static void RemovePlayer(int id)
    {
        if (UIManager.v == null) return;

        ThreadEvents.Main(() =>
        {
            UIManager.v.TriggerEvent("RemovePlayer", id);
        }, null);
    }

    /// <summary>
    /// Called to update the various controls availble upon party join and leave
    /// </summary>
    public static void UpdateState(bool isLeader, bool isMember)
    {
        // The log runs before the view check, so it is written even when no view exists.
        UnityEngine.Debug.Log("Leader is:" + isLeader + " , member is: " + isMember);

        if (UIManager.v == null) return;
        ThreadEvents.Main(() =>
        {
            UIManager.v.TriggerEvent("UpdateState", isLeader, isMember);
        }, null);
    }
}
