/*
 * Runs one scripted dialog exchange between a player and a converser, and syncs it as a network
 * subject. Start records the participants and calls Open to pick the first dialog; a server then
 * registers the conversation for the player's observer, whose client rebuilds it from the Add
 * packet and shows the UI. Each chosen response travels through SendSelectedResponse and
 * ReceivePacket to SelectedResponse, which runs script actions, follows forward links and either
 * shows the next dialog or closes the conversation. Dialog checks and actions are JavaScript
 * strings run by EGame.i.javaEngine.
 */
using System.Collections.Generic;
using UnityEngine;
using Jurassic;
using Lidgren.Network;

public class Conversation : INetworkSubject
{
    NetworkSubjectInfo _info = new NetworkSubjectInfo();

    public NetworkSubjectInfo info
    {
        get { return _info; }
    }

    public virtual byte SubjectTypeID
    {
        get
        {
            return (byte)NetSubjects.Conversation;
        }
    }
    public int SubjectChannelID
    {
        get { return 1; }
    }

    ConversationData data;
    ConversationDialog currentDialog;
    PlayerEntity player;
    IConverser owner;

    Vector2 startPosition = Vector2.zero;

    /// <summary>
    /// Passing an existing conversation reuses it, as ReceivePacket does when a client rebuilds a
    /// server's conversation; otherwise a new one is made.
    /// </summary>
    public static void Start( ConversationData data, PlayerEntity player, IConverser owner, Conversation conversation = null )
    {
        if(conversation == null)
            conversation = new Conversation();

        //enforce convo restrictions
        player.Container.currentConversation = conversation;

        // currentConversation, set just above, is where ConversationUIAPI.Select sends the
        // player's choices; startPosition is captured here and sent in the Add packet.
        conversation.data = data;
        conversation.owner = owner;
        conversation.player = player;
        conversation.startPosition = player.pos;

        ConversationInfo convoInfo = conversation.Open();

		if(!gc.net.IsServer)
        {
            ConversationUIAPI.ShowConversation(convoInfo);
        }
		else
        {
            // On the server no UI is shown; the conversation is instead registered as a network
            // subject aimed at the player's client observer.
            conversation.info.targetObserver = player.playerLink.client.observer;
            gc.net.RegisterSubject(conversation);
        }
	}

    public Conversation()
    {
        info.networkScope = NetworkScope.Observer;
    }

    public void OnDisconnected()
    { }

    public Vector2 GetPosition()
    {
        return startPosition;
    }

    //calls a conversations action field
    public ConversationInfo Open()
    {
        // GlobalHook is pointed at this player and converser before any check or action below is
        // evaluated.
        GlobalHook.currentPlayer = this.player;
        GlobalHook.currentConverser = this.owner;
        

        List<int> rootDialogs = new List<int>();
        // Root ids are gathered in dictionary enumeration order, which decides which root wins
        // when several pass their checks.
        foreach(ConversationDialog dialog in data.dialogs.Values)
        {
            if (dialog.rootDialog == false)
                continue;
            rootDialogs.Add(dialog.id);
        }
        
        // If no root passes its check, startIndex stays 0, so dialog 0 is shown; the
        // ConversationData constructor marks dialog 0 as a root.
        int startIndex = 0;
        //check each dialogs condition for display
        foreach (int rootDialog in rootDialogs)
        {
            ConversationDialog dialog = data.dialogs[rootDialog];
            // An empty check counts as passing; a check that throws is logged and counts as
            // failing, so the next root is tried.
            if (dialog.check == string.Empty)
            {
                startIndex = rootDialog;
                break;
            }

            try
            {
                // Each check string gets a fixed suffix appended before evaluation and is read as
                // a boolean.
                if (EGame.i.javaEngine.Evaluate<bool>(dialog.check + f.S.A.jn(-1639526181)) == true)
                {
                    //display the dialog
                    startIndex = rootDialog;
                    break;
                }
            }
            catch (JavaScriptException e)
            {
                Debug.LogError(
                    f.S.A.jn(-1639526198) + data.guid + f.S.A.jn(-1639527390) + e + f.S.A.jn(-1639526104)
                    + dialog.check
                );
            }
        }


        string[] responses = new string[data.dialogs[startIndex].responses.Length];
        bool[] hideResponses = new bool[data.dialogs[startIndex].responses.Length];
        for (int i = 0; i < responses.Length; i++)
        {
            responses[i] = data.dialogs[startIndex].responses[i].text;

            if (data.dialogs[startIndex].responses[i].check != string.Empty)
            {
                //check the options condition
                try
                {
                    // A response is hidden when its check evaluates false; an empty check or a
                    // check that throws leaves it shown.
                    hideResponses[i] = EGame.i.javaEngine.Evaluate<bool>(
                        data.dialogs[startIndex].responses[i].check
                        + f.S.A.jn(-1639526181)) == false;
                }
                catch (JavaScriptException e)
                {
                    Debug.LogError(
                        f.S.A.jn(-1639526198) + data.guid + f.S.A.jn(-1639527390) + e + f.S.A.jn(-1639526104)
                        + data.dialogs[startIndex].responses[i].check
                    );
                };
            }
        }

        currentDialog = data.dialogs[startIndex];

        if (currentDialog.action != string.Empty)
        {
            //run the dialog's action
            try
            {
                // The action's result is discarded; it runs only for its effects, and a failure is
                // logged without stopping the conversation.
                bool result = EGame.i.javaEngine.Evaluate<bool>(
                    currentDialog.action
                    + f.S.A.jn(-1639526117));
            }
            catch (JavaScriptException e)
            {
                Debug.LogError(
                    f.S.A.jn(-1639526133) + data.guid + f.S.A.jn(-1639527390) + e + f.S.A.jn(-1639526058)
                    + currentDialog.action
                );
            }
        }

        //build the info to display to player
        ConversationInfo info = new ConversationInfo
        {
            text = data.dialogs[startIndex].text,
            responses = responses,
            hideResponse = hideResponses,
            voice = data.voice,
            mood = currentDialog.mood
        };

        return info;
    }

	/// <summary>
	/// Sends the selected response to the conversation events server
	/// </summary>
	/// <param name="index">Index.</param>
	public void SendSelectedResponse(int index)
	{
        // The index is written as one byte, so only values 0 to 255 arrive intact.
        NetOutgoingMessage m = gc.net.CreateMessage((byte)NetMessageType.ReceiveData);
        m.Write((byte)index);
        info.SendSubjectMessage(this, false, m);
	}
	
	/// <summary>
	/// Do a thing when a response is selected.
	/// </summary>
	/// <param name="index">Index.</param>
	public void SelectedResponse(int index)
	{
        GlobalHook.currentPlayer = this.player;
        GlobalHook.currentConverser = this.owner;

        // A null currentDialog or an out-of-range index closes the conversation: the server
        // unregisters the subject and a client hides the UI by showing null.
        if (currentDialog == null)
        {
            if (gc.net.IsServer)
            {
                gc.net.UnregisterSubject(this);
            }
            else
            {
                ConversationUIAPI.ShowConversation(null);
            }
            return;
        }

        if (index < 0 || index >= currentDialog.responses.Length)
        {
            //what the dialog thinks is the result is out of bounds
            //  on the client side
            if (gc.net.IsServer)
            {
                gc.net.UnregisterSubject(this);
            }
            else
            {
                ConversationUIAPI.ShowConversation(null);
            }

            return;
        }

        //select next dialog based on check

        int startIndex = 0;
        //if the player responded to the dialog,
        // execute the dialog's action
        //do the current dialogs action first
        ConversationResponse response = currentDialog.responses[index];
        // The response's action runs before the next dialog is chosen, so it can change what the
        // forward dialogs' checks see.
        if (response.action != string.Empty)
        {
            //run the response's action
            try
            {
                bool result = EGame.i.javaEngine.Evaluate<bool>(
                    response.action
                    + f.S.A.jn(-1639526117));
            }
            catch (JavaScriptException e)
            {
                Debug.LogError(
                    f.S.A.jn(-1639526133) + data.guid +
                    f.S.A.jn(-1639527390) +
                    e +
                    f.S.A.jn(-1639526058) +
                    response.action
                );
            }
        }


        //if this response has no forward we close the dialog
        if (currentDialog.responses[index].forward.Count == 0)
        {
            if (gc.net.IsServer)
            {
                gc.net.UnregisterSubject(this);
            }
            else
            {
                ConversationUIAPI.ShowConversation(null);
            }

            return;
        }

        // Forward ids are tried in list order and the first with an empty or true check wins; if
        // all fail, startIndex stays 0 and dialog 0 is shown. For forward [4, 7] where 4's check
        // is false and 7 has no check, dialog 7 is chosen.
        for (int i = 0; i < response.forward.Count; i++)
        {
            ConversationDialog nextDialog = data.dialogs[response.forward[i]];
            //check each dialogs condition for display
            if (nextDialog.check == string.Empty)
            {
                startIndex = response.forward[i];
                break;
            }

            try
            {
                //check the dialogs condition
                if (EGame.i.javaEngine.Evaluate<bool>(
                    nextDialog.check
                    + f.S.A.jn(-1639526181)) == true)
                {
                    startIndex = response.forward[i];
                    break;
                }
            }
            catch (JavaScriptException e)
            {
                Debug.LogError(
                    f.S.A.jn(-1639526198) + data.guid + f.S.A.jn(-1639527390) + e + f.S.A.jn(-1639526058)
                    + nextDialog.check
                );
            }
        }


        // Unlike Open, the next dialog's action runs before its responses' checks, so those checks
        // see its effects.
        currentDialog = data.dialogs[startIndex];

        if (currentDialog.action != string.Empty)
        {
            //run the dialog's action
            try
            {
                bool result = EGame.i.javaEngine.Evaluate<bool>(
                    currentDialog.action
                    + f.S.A.jn(-1639526117));
            }
            catch (JavaScriptException e)
            {
                Debug.LogError(
                    f.S.A.jn(-1639526133) + data.guid + f.S.A.jn(-1639527390) + e + f.S.A.jn(-1639526058)
                    + currentDialog.action
                );
            }
        }

        string[] responses = new string[currentDialog.responses.Length];
        bool[] hideResponses = new bool[currentDialog.responses.Length];
        for (int i = 0; i < responses.Length; i++)
        {
            responses[i] = currentDialog.responses[i].text;

            if (currentDialog.responses[i].check != string.Empty)
            {
                //check the options condition
                try
                {
                    hideResponses[i] = EGame.i.javaEngine.Evaluate<bool>(
                        currentDialog.responses[i].check
                        + f.S.A.jn(-1639526181)) == false;
                }
                catch (JavaScriptException e)
                {
                    Debug.LogError(f.S.A.jn(-1639526198) + data.guid + f.S.A.jn(-1639527390) + e + f.S.A.jn(-1639526058)
                        + currentDialog.responses[i].check
                    );
                };
            }
        }

        //build the info to display to player
        ConversationInfo info = new ConversationInfo
        {
            text = currentDialog.text,
            responses = responses,
            hideResponse = hideResponses,
            voice = data.voice,
            mood = currentDialog.mood
        };

        // The server advances its state without UI; only clients show the new dialog.
        if( !gc.net.IsServer ) {
            ConversationUIAPI.ShowConversation(info);
        }
	}

    /// <summary>
    /// Only Add carries data: the conversation's data id, player id, owner net id and start
    /// position, in the order ReceivePacket reads them.
    /// </summary>
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                //add everything in the conversation
                evt.message.Write(this.data.uniqueID);
                evt.message.Write(this.player.info.uniqueID);
                evt.message.Write(this.owner.getEntityNetID());
                evt.message.Write(this.startPosition.x);
                evt.message.Write(this.startPosition.y);
                break;
            case SubjectEvent.Message:
                break;
            case SubjectEvent.Remove:
                break;
        }
    }

    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
    {
        switch (eventType)
        {
            case SubjectEvent.Add:
                //read and create EVERTHING!
                uint entityID = evt.message.ReadUInt32();
                ushort playerID = evt.message.ReadUInt16();
                ushort ownerID = evt.message.ReadUInt16();
                startPosition.x = evt.message.ReadFloat();
                startPosition.y = evt.message.ReadFloat();

                ConversationData data = EGame.i.getDatabase().getTangible<ConversationData>(entityID);
                PlayerEntity player = (PlayerEntity)gc.net.GetNetworkSubject(playerID);
                // A data id missing from the local database leaves the conversation unstarted.
                if (data != null)
                {
                    Conversation.Start(data, player, (IConverser)gc.net.GetNetworkSubject(ownerID), this);
                }
                break;
            case SubjectEvent.Message:
                // On the server, the chosen index is echoed to the client before being applied
                // locally, so both sides advance through the same dialogs.
                byte index = evt.message.ReadByte();
                if( gc.net.IsServer ) {
                    SendSelectedResponse(index);
                }

                SelectedResponse(index);

                Debug.Log(f.S.A.jn(-1639526074) + index);
                break;
            case SubjectEvent.Remove: break;
        }
    }
}

/// <summary>
/// Display payload built by Open and SelectedResponse and passed to
/// ConversationUIAPI.ShowConversation; hideResponse runs parallel to responses.
/// </summary>
public class ConversationInfo
{
    public string text;
    public string[] responses;
    public bool[] hideResponse;
    public string voice;
    public ConversationMood mood;
}
