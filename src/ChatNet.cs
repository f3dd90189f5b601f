/*
 * Carries chat over the network on subject channel 1 using two packet kinds, Broadcast and Speak.
 * The packet kind byte comes first, then the text, and Speak puts the speaking entity between
 * them. On the server, incoming text starting with "/" goes to SlashCommands and the result is
 * sent privately to the sender. Any other text is re-sent to everyone with the sender's name
 * attached, and chatCallback is raised. On clients, received lines are printed to the chat UI, and
 * Speak also shows the text over the speaking entity.
 */
using UnityEngine;
using Lidgren.Network;

/// <summary>
/// Plain data holder for one chat line: speaker GUID, text and an integer delay.
/// </summary>
public class ChatEntry
{
	public string speakerGUID;
	public string speakerLine;
	public int delay;
}

public class ChatNet : INetworkSubject 
{
	private NetworkSubjectInfo _info = new NetworkSubjectInfo();
	/// <summary>
	/// Raised only on the server, with the "name: message" text of each non-command line it relays.
	/// </summary>
	public static event System.Action<string> chatCallback;
	
	public ChatNet()
	{
	}
	
	#region INetworkSubject
	public NetworkSubjectInfo info 
	{
		get { return _info; }
	}
	
	public byte SubjectTypeID
	{
		get { return (byte)NetSubjects.Chat; }
	}
	
	public int SubjectChannelID 
	{
		get { return 1; }
	}
	
	public void BroadcastMessage(string message)
	{
		NetOutgoingMessage packet = gc.net.CreateMessage(0);
		//packetType
		packet.Write((byte)ChatPacket.Broadcast);
		//message
		packet.Write(message);
		
		info.SendSubjectMessage(this, false, packet);
	}
	
	public void Speak(PlayerEntity player, string message)
	{
		//create a speaking packet
		NetOutgoingMessage packet = gc.net.CreateMessage(0);
		//packetType
		packet.Write((byte)ChatPacket.Speak);
		//entitySpeaking
		EoSEntity.Send(player, packet);
		//message
		packet.Write(message);
		
		info.SendSubjectMessage(this, false, packet);
	}
	
	
	public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt)
	{
		switch(eventType)
		{
			case SubjectEvent.Message:
				// Fields must be read in the same order the sender wrote them: kind byte, then the
				// entity for Speak, then the string.
				ChatPacket packetType = (ChatPacket)evt.message.ReadByte();
				switch(packetType)
				{
					case ChatPacket.Broadcast:
						string message = evt.message.ReadString();
						if(gc.net.IsServer)
						{
							//send the chat message to the client
							//call the CMD Processor if its a command
							
							//if it's a command don't broadcast to the other clients
							INetworkSubject sub = gc.net.GetNetworkSubject(evt.client.observer.hostSubjectID);
							// The sender is found through its hostSubjectID, and a sender that is
							// not a PlayerLink has its packet dropped.
							if(sub != null)
							{
								if(sub is PlayerLink == false)
									break;
									
								PlayerLink link = (PlayerLink)sub;
									
								if(message.StartsWith("/") == true)
								{
									if(link.playerEntity != null)
										link.SendPrivateMessage(SlashCommands.ProcessCommand(message, link.playerEntity));
								}
								else
								{
									// Falls back to "guest" when the sender has no avatar save.
									string nameStuff = "guest";
									if(link.avatarSave != null)
										nameStuff = link.avatarSave.name;
										
									NetOutgoingMessage realMessage = gc.net.CreateMessage(0);
									realMessage.Write((byte)ChatPacket.Broadcast);
									realMessage.Write(nameStuff + ": " + message);
									info.SendSubjectMessage(this, false, realMessage);
									if(chatCallback != null) chatCallback(nameStuff + ": " + message);
								}
							}
						}
						else
						{
							UIManager.ChatPrint(message);
						}
						break;
					case ChatPacket.Speak:
						// Reads the entity before the text, matching the write order in Speak.
						EoSEntity ent = EoSEntity.Receive<PlayerEntity>((NetIncomingMessage)evt.message);
						
						string who = "guest";
						if(ent != null)
							if(ent.name != null)
								if(ent.name != string.Empty)
									who = ent.name;
						
						message = evt.message.ReadString();
						
						
						if(gc.net.IsServer)
						{
							//if it's a command don't broadcast to the other clients
							INetworkSubject sub = gc.net.GetNetworkSubject(evt.client.observer.hostSubjectID);
							if(sub != null)
							{
								if(sub is PlayerLink == false)
									break;
									
								PlayerLink link = (PlayerLink)sub;
									
								// The relayed Speak uses the server's own link.playerEntity rather
								// than the entity read from the packet.
								if(message.StartsWith("/") == false)
								{
									//send the chat message to the client
									NetOutgoingMessage realMessage = gc.net.CreateMessage(0);
									realMessage.Write((byte)ChatPacket.Speak);
									//entitySpeaking
									EoSEntity.Send(link.playerEntity, realMessage);
									//message
									realMessage.Write(message);
									info.SendSubjectMessage(this, false, realMessage);
									if(chatCallback != null) chatCallback(who + ": " + message);
								}//call the CMD Processor if its a command
								else if(link.playerEntity != null)
									link.SendPrivateMessage(SlashCommands.ProcessCommand(message, link.playerEntity));
							}
						}
						else
						{
							// A known entity also gets a speech bubble; otherwise the line is
							// credited to the fallback name.
							if(ent != null)
							{
								ent.Chat.Speak(message);
								message = ent.name + ": " + message;
							}
							else
								message = who + ": " + message;
							
							UIManager.ChatPrint(message);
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
	#endregion
}
