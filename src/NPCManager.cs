/*
 * Keeps the world's registered NPCs keyed by data guid, persists their state and custom data, and
 * runs timed ambient conversations between them. Load only queues NPCInfo records. Ready must
 * follow: it spawns each NPC in the overworld, anchors it and restores its state, then adds the
 * boss NPC if it is absent. Update drives StartNPCChats, which picks a chat and speaks one entry
 * per timer expiry. On a server, each line is broadcast as a DOCHAT subject message that clients
 * replay with DoSingleChat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;

/// <summary>
/// Kinds of subject message, sent as the leading byte of a Message payload; DOCHAT is the only one
/// handled.
/// </summary>
public enum NPCMANAGEREVENT
{
    DOCHAT = 0,
}

public class NPCManager : INetworkSubject
{
    NetworkSubjectInfo _info = new NetworkSubjectInfo();

    #region types

    #endregion
    /// <summary>
    /// Written first by Flush. Load treats version 0 as no data and reads customData only from
    /// version 2 onward.
    /// </summary>
    const ushort CURRENT_VERSION = 2;


    /// <summary>
    /// Live NPCs keyed by their NPCData guid. Each guid can appear once, which is why RegisterNPC
    /// skips a guid that is already present.
    /// </summary>
    Dictionary<string, NPC> activeRegisteredNPCs = new Dictionary<string, NPC>();

    /// <summary>
    /// Filled by Load and consumed by Ready, which clears it after spawning.
    /// </summary>
    List<NPCInfo> savedNPCs = new List<NPCInfo>();

    /// <summary>
    /// The network scope is World, with a fixed world id; on the server the manager registers
    /// itself as a network subject as soon as it is constructed.
    /// </summary>
    public NPCManager()
    {
        info.networkScope = NetworkScope.World;
        info.worldID = 3;

        if (gc.net.IsServer)
            gc.net.RegisterSubject(this);
    }

    System.Random random = new System.Random();

    #region INetworkSubject
    public NetworkSubjectInfo info
    {
        get { return _info; }
    }

    public virtual byte SubjectTypeID
    {
        get { return 26; }
    }

    public int SubjectChannelID { get { return 1; } }

    #endregion

    /// <summary>
    /// Layout: a ushort version, a ushort count, then for each NPC its guid string, its state index
    /// as one byte, and its customData. The byte cast means state indexes must stay below 256 to
    /// load back unchanged.
    /// </summary>
    public void Flush(BinaryWriter writer)
    {
        writer.Write(CURRENT_VERSION);
        writer.Write((UInt16)activeRegisteredNPCs.Count);
        foreach (NPC npc in activeRegisteredNPCs.Values)
        {
            writer.Write(npc.data.guid);
            writer.Write((byte)npc.GetStateIndex());
            npc.customData.Flush(writer);
        }
    }

    /// <summary>
    /// Reads the Flush layout. Example: a version 1 stream holds only the guid and state byte, so
    /// each record gets an empty CustomData. A record whose guid is missing from the database, or
    /// whose data has an empty anchor GUID, is logged and dropped; its bytes are already read, so
    /// later records stay in step.
    /// </summary>
    public void Load(BinaryReader reader)
    {
        UInt16 version = reader.ReadUInt16();
        if (version == 0)
            return;
        UInt16 count = reader.ReadUInt16();
        for (int i = 0; i < count; i++)
        {
            string guid = reader.ReadString();
            byte whichState = reader.ReadByte();
            CustomData customData = new CustomData();
            if (version >= 2)
                customData.Load(reader);

            NPCData data = EGame.i.getDatabase().getTangible<NPCData>(guid);
            if (data == null)
            {
                UnityEngine.Debug.LogError("Failed to load NPCData::Guid::" + guid);
                continue;
            }

            if (data.anchorPlaceableGUID == string.Empty)
            {
                UnityEngine.Debug.LogError("NPC has no anchor placeable::" + guid);
                continue;
            }
            savedNPCs.Add(new NPCInfo()
            {
                data = data,
                state = whichState,
                customData = customData 
            });

        }
    }

    #region Update
    public void Update()
    {
        StartNPCChats();
    }
    #endregion

    #region Ready
    /// <summary>
    /// Saved NPCs are created at 0,0 and then moved by AnchorNPC. The loaded customData replaces
    /// the fresh NPC's own before the saved state index is applied. Dictionary.Add throws if two
    /// saved records share a guid.
    /// </summary>
    public void Ready()
    {
        EdgeOverworld overWorld = EGame.i.getOverworld();
        foreach (NPCInfo info in savedNPCs)
        {
            NPC npc = EGame.i.getNPCFactory().Create(info.data, overWorld, 0, 0);
            if (npc == null)
            {
                UnityEngine.Debug.LogError("Failed to create NPC::GUID::" + info.data.guid);
                continue;
            }
            AnchorNPC(npc);
            npc.customData = info.customData;
            npc.SetStateIndex(info.state);
            activeRegisteredNPCs.Add(info.data.guid, npc); 
        }
        // Clearing the queue keeps a second Ready call from spawning the saved NPCs again.
        savedNPCs.Clear();
        // Spawn the default boss NPC if it has not been registered yet.
        if (!activeRegisteredNPCs.ContainsKey("BOSSNPC136"))
        {
            // RegisterNPC both records the boss NPC and anchors it.
            NPC npc = EGame.i.getNPCFactory().Create(EGame.i.getDatabase().getTangible<NPCData>("BOSSNPC136"), overWorld, 0, 0);
            RegisterNPC(npc);
        }
    }
    #endregion

    #region Anchoring
    /// <summary>
    /// Uses the first placeable in the overworld that matches the NPC's anchor GUID. When none
    /// matches, the master pod's placeable is used instead. The NPC is moved to the placeable's
    /// middle before SetAnchor is called.
    /// </summary>
    void AnchorNPC(NPC npc)
    {
        EdgeOverworld world = EGame.i.getOverworld();
        List<Placeable> ret = world.placeableLayer.GetPlaceables(((NPCData)npc.data).anchorPlaceableGUID);
        Placeable place = null;
        if (ret.Count == 0)
        {
            place = EGame.i.GetMasterPod().placeable;
        }
        else
        {
            place = ret[0];
        }

        npc.pos = place.Middle;
        if (npc == null)
        {
            UnityEngine.Debug.LogError("Failed to anchor NPC::GUID::" + npc.data.guid);
            return;
        }
        npc.SetAnchor(place);
    }

    /// <summary>
    /// Only the first registered NPC whose anchor GUID equals this placeable's guid is handled,
    /// because the loop returns after it. If that NPC is anchored to this very placeable, it moves
    /// to the master pod. If it has no anchor, or sits at the master pod, it takes this placeable.
    /// If it is anchored to another placeable with the same guid, nothing changes.
    /// </summary>
    public void CheckAnchor( Placeable anchor)
    {
        foreach (NPC n in activeRegisteredNPCs.Values)
        {
            if (n.data == null)
                continue;
            if (((NPCData)n.data).anchorPlaceableGUID != anchor.data.guid)
                continue;
            // Match!
            if ((object)anchor == (object)n.GetAnchor())
            {
                // Remove anchor.
                n.SetAnchor(EGame.i.GetMasterPod().placeable);
            }
            else if ( n.GetAnchor() == null || (object)n.GetAnchor() == (object)EGame.i.GetMasterPod().placeable )
            {
                // if the NPC is already anchored to the close-scene AND it isn't an actives anchor, set this new anchor.
                n.SetAnchor(anchor);
            }
            return;
        }
    }

    #endregion

    #region RegisterNPC
    /// <summary>
    /// A guid that is already registered is ignored, so the first NPC keeps its slot and is not
    /// re-anchored.
    /// </summary>
    public void RegisterNPC(NPC npc)
    {
        if (!activeRegisteredNPCs.ContainsKey(npc.data.guid))
        {
            activeRegisteredNPCs.Add(npc.data.guid, npc);
            AnchorNPC(npc);
        }
    }

    public void UnregisterNPC(NPC npc)
    {
        if (activeRegisteredNPCs.ContainsKey(npc.data.guid))
        {
            activeRegisteredNPCs.Remove(npc.data.guid);
        }
    }
    #endregion

    public NPC GetRegisteredNPCByGUID(string npcGUID)
    {
        if (!activeRegisteredNPCs.ContainsKey(npcGUID))
            return null;
        return activeRegisteredNPCs[npcGUID];
    }

    #region Network Code
    /// <summary>
    /// On Add, the manager's uniqueID is written; ReceivePacket reads it back as a UInt16 and
    /// adopts it.
    /// </summary>
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
    {
		if (eventType == SubjectEvent.Add)
		{
			evt.message.Write(info.uniqueID);
        }
    }
	public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
	{
		if (eventType == SubjectEvent.Add)
		{
			// Must mirror the CreatePacket write; an Add event then stops at the check below,
			// since it is not a Message.
			info.uniqueID = evt.message.ReadUInt16();
		}

		if (eventType != SubjectEvent.Message)
			return;

		// A Message payload is the event byte followed, for DOCHAT, by the chat id, the speaker's
		// subject id and the entry index, in the order DoSingleChat writes them.
		NPCMANAGEREVENT type = (NPCMANAGEREVENT)evt.message.ReadByte();

		switch (type)
		{
			case NPCMANAGEREVENT.DOCHAT:
				uint chatID = evt.message.ReadUInt32();
				ushort npcID = evt.message.ReadUInt16();
				byte whichEntry = evt.message.ReadByte();
				// Every side reads all three fields to consume the message, but only a client
				// plays the line.
				if (gc.net.IsClient)
				{
					DoSingleChat(chatID, npcID, whichEntry);
				}
				break;
		}
	}
    #endregion

    public void OnDisconnected()
    {
    }

    #region NPC CHATS

	/// <summary>
	/// The chat being played and the index of its next entry; a null selectedChat means the next
	/// timer expiry chooses a new chat.
	/// </summary>
	NPCChatData selectedChat;
	int chatStep;

	List<NPCChatData> allChats = new List<NPCChatData>();

	/// <summary>
	/// Paces StartNPCChats, and each branch resets it: 5 s after loading chats, 30 s when nothing
	/// qualifies, entry.delay between lines, and 120 s after a chat ends.
	/// </summary>
	Timer chatTimer = new Timer(30.0);
	
	/// <summary>
	/// Does nothing until chatTimer expires, and the first run only loads all NPCChatData. With no
	/// chat selected, it gathers chats whose repeat time has passed and whose check passes, keeping
	/// only the highest priority. Example: eligible priorities 1, 3 and 3 leave the two priority-3
	/// chats. One of them is chosen at random and stamped with the current time.
	/// </summary>
	void StartNPCChats()
    {
		if (!chatTimer.expired())
			return;
		
		if (allChats.Count == 0)
		{
			allChats = EGame.i.getDatabase().getTangibles<NPCChatData>();
			chatTimer.set(5.0);
			return;
		}
		
		List<NPCChatData> possibleChats = new List<NPCChatData>();
		int maxPriority = 0;
		
		if (selectedChat == null)
		{
			List<NPCChatData> oocChats = new List<NPCChatData>();
			
			for (int i = 0; i < allChats.Count; i++)
			{
				// DateTime ticks are 100 ns, so dividing by 10,000,000 gives seconds;
				// lastSpokenTime and repeatTime are therefore compared in seconds.
				if (allChats[i].lastSpokenTime + allChats[i].repeatTime < System.DateTime.Now.Ticks / 10000000)
				{
					// Confirm check is true.
					if (allChats[i].check != string.Empty)
					{
						try
						{
							// The check string names a script function that is called with no
							// arguments, and a false result skips the chat. If evaluation throws a
							// JavaScriptException, the error is logged and the chat stays
							// eligible.
							if (!EGame.i.javaEngine.Evaluate<bool>(allChats[i].check + "();"))
								continue;
						}
						catch (Jurassic.JavaScriptException e)
						{
							UnityEngine.Debug.LogError("Exception during the evaluation of Chat: " + allChats[i].guid + ". " + e.ToString() + "::Check::" + allChats[i].check);
						}
					}
					
					// maxPriority starts at 0, so a chat of priority 0 or below joins the list
					// without clearing it, while a higher priority discards everything gathered so
					// far.
					if (allChats[i].priority > maxPriority)
					{
						possibleChats.Clear();
						maxPriority = allChats[i].priority;
					}
					possibleChats.Add(allChats[i]);
				}
			}
			
			if (possibleChats.Count == 0)
			{
				chatTimer.set(30.0);
				return;
			}
            int index = random.Next(0, possibleChats.Count); 
			if (index < possibleChats.Count)
			{
				selectedChat = possibleChats[index];
				chatStep = 0;
				index = allChats.IndexOf(selectedChat);
				if (index >= 0)
				{
					allChats[index].lastSpokenTime = System.DateTime.Now.Ticks / 10000000;
				}
			}
		}
		
		if (selectedChat != null)
		{
			// After the last entry has been played, the chat is dropped and the next selection
			// waits 120 s.
			if (chatStep >= selectedChat.entries.Length)
			{
				selectedChat = null;
				chatTimer.set(120.0);
				return;
			}
			
			// Ok we've selected a chat, start displaying it.
			ChatEntry entry = selectedChat.entries[chatStep];

			// An entry whose speaker is not registered is skipped silently, but it still advances
			// the step and waits its delay.
			NPC npc = GetRegisteredNPCByGUID(entry.speakerGUID);

			if (npc != null)
			{
				// The server sends the line to clients; the local Speak below runs only when
				// gc.net reports no connection.
				if (gc.net.IsServer)
				{
					DoSingleChat(this.selectedChat.uniqueID, npc.info.uniqueID, (byte)chatStep);
				}
			
				if (!gc.net.IsConnected)
				{
					npc.Chat.Speak(entry.speakerLine );
				}
			}
			chatStep++;
			chatTimer.set(entry.delay);
		}
		else
		{
			chatTimer.set(120.0);
		}
	}

	/// <summary>
	/// On the server, this only builds and sends the DOCHAT message. On a client, it looks up the
	/// chat by id and the NPC by network subject id, then speaks the entry. It returns quietly if
	/// either is missing or the step is past the last entry.
	/// </summary>
	void DoSingleChat(uint chatId, ushort npcId, byte step)
	{
		if (gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage(0);
			msg.Write((byte)NPCMANAGEREVENT.DOCHAT);
			msg.Write(chatId);
			msg.Write(npcId);
			msg.Write(step);
			info.SendSubjectMessage(this, true, msg);
			return;
		}

		NPCChatData chat = EGame.i.getDatabase().getTangible<NPCChatData>(chatId);
		if (chat == null || step >= chat.entries.Length)
		{
			return;
		}
		
		ChatEntry entry = chat.entries[step];

		NPC npc = (NPC)ENet.i.GetNetworkSubject(npcId);
		if (npc == null)
		{
			return;
		}
		
		npc.Chat.Speak(entry.speakerLine);
	}
	#endregion

}
