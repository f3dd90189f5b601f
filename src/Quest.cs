/*
 * Tracks one quest for its owning player and syncs it as a network subject. The server owns the
 * quest state and goal list and broadcasts their changes. Clients send requests up to the server:
 * state actions, and item-related game events for non-local quests. The behaviour script gets each
 * lifecycle, state and game event, and shares this quest's custom data. CreatePacket and
 * ReceivePacket must read and write fields in the same order. Load and Flush persist custom data
 * and the seed.
 */
using System;
using System.IO;
using Lidgren.Network;
using UnityEngine;

public delegate void OnQuestEvent(QuestEventType evtType, Quest quest);

public class Quest : INetworkSubject
{
	public QuestScript script;
	public QuestData data;
	public PlayerEntity owner;
	
	private QuestState state;
	
	public bool markToRemove;
	
	#region INetworkSubject implementation
	private NetworkSubjectInfo _info = new NetworkSubjectInfo();
	
	public NetworkSubjectInfo info { get { return _info; } }
	
	public virtual byte SubjectTypeID { get { return (byte)NetSubjects.Quest; } }
	
	public int SubjectChannelID { get { return 1; } }
	#endregion
	
	public CustomData customData = new CustomData();

	private System.Random random;

	/// <summary>
	/// Shared by all quests and used only to pick a seed when none is given.
	/// </summary>
	private static System.Random staticRandom = new System.Random();
	
	public int seed;

	public Quest()
	{
	}

	public Quest (string questGUID)
	{
		data = EGame.i.getDatabase().getTangible<QuestData>(questGUID);
		
		if(data != null)
		{
			if (EGame.i.getQuestFactory().Create(data.behaviour, out script))
			{
				script.customData = customData;
			}
		}
	}

	public Quest(QuestData questData, int seed = 0)
	{
		// A seed of 0 means none was given, so a random one is chosen and later saved and sent.
		if (seed == 0)
			seed = staticRandom.Next();

		this.seed = seed;
		random = new System.Random(seed);

		data = questData;

				
		if(data != null)
		{
			if (EGame.i.getQuestFactory().Create(data.behaviour, out script))
			{
				script.customData = customData;
			}
		}

	}
	
	public event OnQuestEvent onChanged;

	public virtual void SendMessage(NetOutgoingMessage msg, bool replicated = false)
	{
		NetOutgoingMessage om = gc.net.CreateMessage(NetMessageType.ReceiveData);
		
		om.Write((byte)QuestPacketType.ScriptMessage);
		om.Write(msg);
		info.SendSubjectMessage(this, replicated, om);
	}
	
	
	/// <summary>
	/// The network packets always carry exactly eight goal slots.
	/// </summary>
	private string[] goalText = new string[8];
	private bool[] goalComplete = new bool[8];
	
	public QuestState State { get{ return state; } }
	
	public void RequestAbortQuest()
	{
		DoStateAction();
	}
	
	public void RequestCompleteQuest()
	{
		// Completion can be requested only once the quest has reached the Complete state.
		if (state != QuestState.Complete)
			return;
		
		DoStateAction();
	}
	
	private void DoStateAction()
	{
		// A client with a non-local quest only forwards the request; the server runs it when the
		// StateAction message arrives.
		if (gc.net.IsClient && !data.local)
		{
			NetOutgoingMessage om = gc.net.CreateMessage(NetMessageType.ReceiveData);
			
			om.Write((byte)QuestPacketType.StateAction);
			info.SendSubjectMessage(this, true, om);
		}
		
		else
		{
			switch (state)
			{
				
			case QuestState.Failed: // Abort 
				Abort();
					break;
					
			// An active quest can be abandoned only if its data marks it abortable; failed quests
			// can always be aborted.
			case QuestState.Active:	// Abort
				if (data.abortable)
				{
					Abort();
				}
				break;
				
			case QuestState.Complete:
				Complete();
				break;
					
			}
		}
	}
	
	public void Abort()
	{
		owner.Stats.quests.AbortQuest(this);
	}
	
	public void Complete()
	{
		owner.Stats.quests.CompleteQuest(this);
	}
	
	
	public void SetState(QuestState newState)
	{
			
		if (state == newState)
			return;
			
		if (script != null)
		{
			// The script is called before the field changes, so it sees both the old and new
			// states.
			script.OnStateChange (this, state, newState);
		}
	
		if (gc.net.IsServer)
		{
			NetOutgoingMessage om = gc.net.CreateMessage(NetMessageType.ReceiveData);
			
			om.Write((byte)QuestPacketType.ChangeState);
			om.Write((byte)newState);
			info.SendSubjectMessage(this, true, om);
		}
		
		state = newState;
		
		if(onChanged != null)
			onChanged(QuestEventType.Update, this);
		
		// A client completes locally when the server's state change arrives.
		if (state == QuestState.Complete)
		{
			markToRemove = true;
			if(gc.net.IsClient)
			{
				Complete();
			}
		}
			
	}
	
	public void OnGameEvent(QuestGameEvent evt, object parameter)
	{
		// Item-related events are sent to the server. For non-local quests the client then stops,
		// and the server's script handles the replayed event.
		if (gc.net.IsClient)
		{
			switch (evt)
			{
				case QuestGameEvent.ReceivedItem:
				case QuestGameEvent.ActivatedItem:
				case QuestGameEvent.CraftHopperAdded:
				case QuestGameEvent.CraftHopperRemoved:
				case QuestGameEvent.ToolbarSet:
				case QuestGameEvent.EquipItem:
					
					//Replicate event
					NetOutgoingMessage om = gc.net.CreateMessage(NetMessageType.ReceiveData);
					
					om.Write((byte)QuestPacketType.ReplicatedGameEvent);

					om.Write((byte)evt);

					(parameter as Item).Send(om);
					
					info.SendSubjectMessage(this, true, om);
					break;
					
			}
			
			if (!data.local)
				return;
		}
		
		if (script != null)
		{
			script.OnGameEvent (this, evt, parameter);
		}
	}
	
	public void SetGoalInfo (int index, string text, bool completed = false)
	{
		// Indexes past the eight slots are ignored. An unchanged goal returns before broadcasting
		// or firing onChanged.
		if (index >= goalText.Length)
			return;
			
		if (goalComplete[index] == completed && text == goalText[index])
			return;
			
		if (text == null)
			text = string.Empty;
		
		goalText[index] = text;
		goalComplete[index] = completed;
		
		if (gc.net.IsServer)
		{
			NetOutgoingMessage om = gc.net.CreateMessage(NetMessageType.ReceiveData);
			om.Write((byte)QuestPacketType.Goal);
			
			om.Write((byte)index);
			om.Write(text);
			om.Write(completed);
			// Pad bits keep the message byte-aligned; the reading side calls ReadPadBits to match.
			om.WritePadBits();
			
			info.SendSubjectMessage(this, true, om);
			
		}
		
		if(onChanged != null)
			onChanged(QuestEventType.Update, this);
	}
	
	public string GetGoalText (int index)
	{
		return goalText[index];
	}
	
	public bool GetGoalComplete (int index)
	{
		return goalComplete[index];
	}
	
	public void Load(BinaryReader reader, int version, int currentVersion)
	{
		customData.Load(reader);

		// Saves older than version 2 have no seed, so the current value is kept.
		if(version>=2)
		{
			seed = reader.ReadInt32();
		}
	}
	
	public void Flush (BinaryWriter writer, int currentVersion)
	{
		// The script saves first so anything it writes into customData goes into the file.
		if (script != null)
		{
			script.OnSave (this);
		}
		
		customData.Flush(writer);

		writer.Write(seed);
	}
	
	public void _Reloaded()
	{
		if (script != null)
		{
			script.OnLoaded (this);
		}
		
	}
	
	public void _Added()
	{
		if (script != null)
		{
			script.OnAdded (this);
		}
		
	}
	
	
	public void _Completed()
	{
		if (script != null)
		{
			script.OnCompleted (this);
		}
		
	}
	
	public void _Aborted()
	{
		if (script != null)
		{
			script.OnAbort (this);
		}
		
	}
	
	public void Update()
	{
		if (owner == null)
			return;
		
		if (script != null)
		{
			script.OnUpdate(this);
		}
	}
	
	public void CreatePacket(SubjectEvent eventType, NetworkEvent evt)
	{
		switch (eventType)
		{
		case SubjectEvent.Add: // Send data
			// Add packet order is owner id, quest GUID, state, seed, eight text and flag pairs,
			// then custom data.
			evt.message.Write(((EoSEntity)owner).info.uniqueID);
			
			evt.message.Write(data.guid);
			evt.message.Write((byte)state);
			evt.message.Write(seed);

			for (int i = 0; i < 8; i++)
			{
				if (goalText[i] == null)
					evt.message.Write(string.Empty);
				else evt.message.Write(goalText[i]);
				evt.message.Write(goalComplete[i]);
				evt.message.WritePadBits();
			}

			customData.Send((NetOutgoingMessage)evt.message);

			break;
			
		case SubjectEvent.Remove:	// Nothing to do
			break;
		}
	}
	
	public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
	{
		switch (eventType)
		{
		case SubjectEvent.Add: // Recv data!
			
			
			UInt16 uniqueID = evt.message.ReadUInt16();
			
			owner = (PlayerEntity)ENet.i.GetNetworkSubject(uniqueID);
			string questGuid = evt.message.ReadString();
			state = (QuestState)evt.message.ReadByte();
			int seed = evt.message.ReadInt32();
			
			// A seed of 0 from the sender gives an unseeded generator.
			if (seed == 0)
				random = new System.Random();
			else random = new System.Random(seed);

			for (int i = 0; i < 8; i++)
			{
				string text = evt.message.ReadString();
				goalText[i] = text;
				goalComplete[i] = evt.message.ReadBoolean();
				evt.message.ReadPadBits();
			}
			
			customData.Receive((NetIncomingMessage)evt.message);
			
			{
				data = EGame.i.getDatabase().getTangible<QuestData>(questGuid);
				if(data != null)
				{
					if (EGame.i.getQuestFactory().Create(data.behaviour, out script))
					{
						script.customData = customData;
					}
				}
			// If the owner isn't known yet, the quest waits in the local player's queue.
			if (owner != null)
				{
					owner.Stats.quests.AddQuest(this, false);
				}
				else ENet.i.localPlayerLink.queuedQuests.Add(this);
			}
			break;
			
		case SubjectEvent.Remove:
			
			owner.Stats.quests.AbortQuest(this, false);
			break;
			
		case SubjectEvent.Message:
			
			QuestPacketType messageType = (QuestPacketType)evt.message.ReadByte();
			switch (messageType)
			{
			case QuestPacketType.Goal:
				
				int index = evt.message.ReadByte();
				string text = evt.message.ReadString();
				bool complete = evt.message.ReadBoolean();
				evt.message.ReadPadBits();
				// Applying through SetGoalInfo fires onChanged so listeners update.
				SetGoalInfo (index, text, complete);
				
				break;
				
			case QuestPacketType.ReplicatedGameEvent:
				QuestGameEvent ev = (QuestGameEvent)evt.message.ReadByte();

				switch(ev)
				{
					case QuestGameEvent.ToolbarSet:
					case QuestGameEvent.EquipItem:
					case QuestGameEvent.ActivatedItem:
					case QuestGameEvent.CraftHopperAdded:
					case QuestGameEvent.CraftHopperRemoved:
					case QuestGameEvent.ReceivedItem:
						
						Item item = new Item();
						item.Receive((NetIncomingMessage)evt.message);
												
						
						OnGameEvent(ev, item);
						break;
				}
				break;
			case QuestPacketType.ChangeState:
				SetState((QuestState)evt.message.ReadByte());
				break;
			case QuestPacketType.StateAction:
				// Reached on the server when a client forwards an abort or complete request.
				DoStateAction();
				break;
			case QuestPacketType.ScriptMessage:
				OnReceiveMessage((NetIncomingMessage)evt.message);
				break;
			}
			break;
		}
	}
	
	private void OnReceiveMessage(NetIncomingMessage msg)
	{
		if (script != null)
		{
			script.OnReceiveMessage(this, msg);
		}
	}
	
	
	public void OnDisconnected() {}


	
	public bool checkMarked (IEventMarker marker)
	{
		if (script != null)
		{
			return script.OnCheckMarked(this, marker);
		}
		// With no script, nothing is marked and every craft is allowed.
		return false;
	}
	
	public bool PowerPlaceable(string placeableName)
	{
		if (owner != null && owner.EOSWorld != null)
		{
			Placeable placeable = owner.EOSWorld.placeableLayer.getPlaceableByTag (placeableName);
			if (placeable != null)
			{
				placeable.SetPowered(true);
				return true;
			}
		}
		return false;
	}
	
	public bool UnPowerPlaceable(string placeableName)
	{
		if (owner != null && owner.EOSWorld != null)
		{
			Placeable placeable = owner.EOSWorld.placeableLayer.getPlaceableByTag (placeableName);
			if (placeable != null)
			{
				placeable.SetPowered(false);
				return true;
			}
		}
		return false;
	}
	
	public bool CheckPlaceable(object parameterPlaceable, string nameTag)
	{
		Placeable placeable = parameterPlaceable as Placeable;
		
		if (placeable == null)
			return false;
		
		
		if (placeable.NameTag == nameTag)
			return true;
		
		return false;
	}
	
	public void MoveOwnerTo(string worldName, string placeableNameTag)
	{
		if (owner == null)
			return;

		// The loading screen opens before the owner is moved.
		LoadingUI.Open();

		EGame.i.getWorldManager().MoveToWorld(owner, AlternateWorldType.Static, worldName, placeableNameTag);
	}
	
	public bool OnValidateCraft(SchematicData data, int count)
	{
		if (script != null)
		{
			return script.OnValidateCraft(this, data, count);
		}
		return true;
	}
}
