/*
 * Mirrors one world over the network. On a server, Setup registers this subject plus one
 * WorldNetChunk subject per 64-by-64 block. CreatePacket then serializes the world id, custom
 * data, daytime, size, seed and system name with its world-data id, plus a compressed
 * magnetosphere for the overworld. On a client, ReceivePacket's Add case stores those values in
 * fields, and Setup copies them onto the local world; before that, the fields hold their defaults.
 * The Send methods broadcast a one-byte message type plus payload, decoded in the Message case.
 */
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

public class WorldNet : INetworkSubject{

	public ushort worldID;
	public string systemName;
	public uint worldDataUUID;
	public int worldWidth;
	public int worldHeight;

	/// <summary>
	/// Keyed by the point hash of each chunk's block coordinates; see AddChunk.
	/// </summary>
	public Dictionary<int,WorldNetChunk> chunks = new Dictionary<int,WorldNetChunk>();


	private NetworkSubjectInfo _info = new NetworkSubjectInfo();
	public NetworkSubjectInfo info {get{return _info;}}

	EdgeDynamicWorld world; //Main World

	int worldSeed;

	CustomData customData = new CustomData();

	List<Rect> overworldPlanetoidRects = new List<Rect>(); //A list containing the world planoetoids for minimap

	/// <summary>
	/// Stays true unless an Add packet says otherwise.
	/// </summary>
	bool loadedDaytime = true;
	public WorldNet(){
		info.networkScope = NetworkScope.World;
	}

	public byte SubjectTypeID {get {return (byte)NetSubjects.WorldNet;}}
	public int SubjectChannelID {get {return (int)NetChannel.World;}}


	/// <summary>
	/// Each sender writes a WorldNetMessage byte first, then the payload in the order the Message
	/// case reads it.
	/// </summary>
	public void SetCustomSky(string sky){
		NetOutgoingMessage msg = gc.net.CreateMessage((int)NetChannel.World);
		msg.Write ((byte)WorldNetMessage.SetCustomSky);
		msg.Write(sky);

		info.SendSubjectMessage(this,false,msg);
	}

	public void SetSkyMove(float x,float y){
		NetOutgoingMessage msg = gc.net.CreateMessage((int)NetChannel.World);
		msg.Write ((byte)WorldNetMessage.SetSkyMove);
		msg.Write(x);msg.Write(y);
		info.SendSubjectMessage(this,false,msg);
	}

	public void PlaySound (uint soundUUID, float x = 0, float y = 0) {
		NetOutgoingMessage msg = gc.net.CreateMessage((int)NetChannel.World);
		msg.Write ((byte)WorldNetMessage.PlaySound);
		msg.Write (soundUUID);
		msg.Write (x);
		msg.Write (y);
		info.SendSubjectMessage(this, false, msg);
	}

	public void ResetPlaceables(){
		NetOutgoingMessage msg = gc.net.CreateMessage((int)NetChannel.World);
		msg.Write ((byte)WorldNetMessage.ResetPlaceables);
		info.SendSubjectMessage(this,false,msg);
	}

	public void SendDay(){
		NetOutgoingMessage msg = gc.net.CreateMessage((int)NetChannel.World);
		msg.Write ((byte)WorldNetMessage.Day);
		info.SendSubjectMessage(this,false,msg);
	}
	public void SendNight(){
		NetOutgoingMessage msg = gc.net.CreateMessage((int)NetChannel.World);
		msg.Write ((byte)WorldNetMessage.Night);
		info.SendSubjectMessage(this,false,msg);

	}


	public void Setup(EdgeDynamicWorld world){
		//Do not confuse the initialization of the response subject and this worldnet as the same subject..
		if(world == null) return;
		this.world = world;
		if(gc.net.IsServer){
			world.worldNet = this;
			worldID = world.worldID;
			info.worldID = worldID;
			//Register server subjects for addition
			gc.net.RegisterSubject(this);


			Debug.Log("Registering main world subject..");

			// Integer division leaves partial edge blocks without a chunk; for example, a
			// 200-by-130 world gets 3 by 2 chunks.
			for (int x = 0; x < world.width / 64; x++) {
				for (int y = 0; y < world.height / 64; y++) {
					WorldNetChunk chunk = new WorldNetChunk();
					chunk.SetWorld(world,x,y);
					AddChunk(chunk);
					gc.net.RegisterSubject(chunk);
				}
			}

		}else{
			//These things are all derived from the world packet:

			world.customData = customData;
			world.energyMap = new EnergyMap(world,worldSeed);
			world.width = worldWidth;
			world.height = worldHeight;
			world.worldNet = this;

				Debug.Log("Registering main world subject..");

			// Only the overworld applies the day or night state received in the Add packet.
			if(world == EGame.i.getOverworld()){
				if(loadedDaytime)
					EGame.i.getOverworld().SetDay(true, true);
				else
					EGame.i.getOverworld().SetNight(true, true);
			}

			if (world == EGame.i.getOverworld()) {
				EGame.i.getOverworld().planetoidRects = overworldPlanetoidRects;
			}
			else if (world is EdgeAlternateWorld) {
				(world as EdgeAlternateWorld).systemName = systemName;
				// Zero means no world data; the server writes 0 when none is set.
				if (worldDataUUID != 0) {
					(world as EdgeAlternateWorld).worldData = EGame.i.getDatabase().getTangible<AlternateWorldData>(worldDataUUID);
				}
				(world as EdgeAlternateWorld).Allocated();
			}

		}

	}
	/// <summary>
	/// Unregisters every chunk, empties the table, then unregisters this subject.
	/// </summary>
	public void Shutdown(){
		foreach(WorldNetChunk c in chunks.Values){
			gc.net.UnregisterSubject(c);
		}
		chunks.Clear();
		gc.net.UnregisterSubject(this);

	}

	public void AddChunk(WorldNetChunk chunk){
		// A chunk whose block hash is already present is logged and not added.
		int pointHash = EdgeWorld.GetPointHash((ushort)(chunk.sectorX / 64), (ushort)(chunk.sectorY / 64));
		if(chunks.ContainsKey(pointHash)){
			Debug.LogError("Trying to add an existing chunk...(?)");
			return;
		}
		chunks.Add(pointHash,chunk);
	}
	public void RemoveChunk(WorldNetChunk chunk){
		int pointHash = EdgeWorld.GetPointHash((ushort)(chunk.sectorX / 64), (ushort)(chunk.sectorY / 64));

		if(!chunks.ContainsKey(pointHash))
			return;

		chunks.Remove(pointHash);
	}
	public bool getChunk(float x,float y,out WorldNetChunk chunk){
		chunk = getChunk(x,y);
		return chunk != null;
	}
	public WorldNetChunk getChunk(float x,float y){
		// World coordinates fall into 64-unit blocks; for example, (130, 70) looks up block (2,
		// 1). Absent blocks return null.
		int pointHash = EdgeWorld.GetPointHash((ushort)(x / 64f), (ushort)(y / 64f));
		WorldNetChunk result = null;
		chunks.TryGetValue(pointHash, out result);
		return result;
	}
//WORLD NETWORK STUFF:

	public void CreatePacket (SubjectEvent eventType , NetworkEvent evt)
	{
		// Field order here must match ReceivePacket exactly. Non-overworld worlds write true for
		// daytime, and non-alternate worlds put world.name in the system-name slot. WritePadBits
		// byte-aligns the stream after the bool, and ReadPadBits mirrors it.
		switch(eventType) {
		case SubjectEvent.Add:
			evt.message.Write(worldID);

			world.customData.Send((NetOutgoingMessage)evt.message);

			if (world == EGame.i.getOverworld()) {
				evt.message.Write(EGame.i.getOverworld().IsDaytime()); //Daytime
			}
			else {
				evt.message.Write(true); //Values currently don't matter for non-overworld worlds
			}
			evt.message.WritePadBits();
			evt.message.Write(world.width);
			evt.message.Write(world.height);
			evt.message.Write(world.seed);

			if (world is EdgeAlternateWorld) {
				evt.message.Write((world as EdgeAlternateWorld).systemName);
				if ((world as EdgeAlternateWorld).worldData != null) {
					evt.message.Write((world as EdgeAlternateWorld).worldData.uniqueID);
				}
				else {
					evt.message.Write(0u);
				}
			}
			else {
				evt.message.Write(world.name);
				evt.message.Write(0u); //no worlddata
			}

			// Only the overworld appends the magnetosphere. The client reads it back when the
			// world id equals OVERWORLD_ID.
			if (world == EGame.i.getOverworld()) {
				System.IO.MemoryStream m = new System.IO.MemoryStream ();
				System.IO.BinaryWriter writer = new System.IO.BinaryWriter (m);
				if (EGame.i.getOverworld ().magnetosphere != null)
					EGame.i.getOverworld ().magnetosphere.Flush (EGame.i.getOverworld (), writer);
				else
					writer.Write (0);
				byte[] data = m.ToArray ();
				// The compressed bytes are sent length-first so the receiver can read them back
				// with ReadBytes.
				data = QuickLZ.compress (data, 1);
				evt.message.Write (data.Length);
				evt.message.Write (data);
			}

			break;
		}

	}

	public void ReceivePacket (SubjectEvent eventType , NetworkEvent evt)
	{

		switch(eventType) {
		case SubjectEvent.Add:
			worldID = evt.message.ReadUInt16();
			customData.Receive((NetIncomingMessage)evt.message);
			loadedDaytime = evt.message.ReadBoolean();
			evt.message.ReadPadBits();
			worldWidth = evt.message.ReadInt32();
			worldHeight = evt.message.ReadInt32();
			worldSeed = evt.message.ReadInt32();

			systemName = evt.message.ReadString();
			worldDataUUID = evt.message.ReadUInt32();

			if (worldID == EGame.OVERWORLD_ID) {
				int len = evt.message.ReadInt32 ();
				byte[] data = evt.message.ReadBytes (len);
				data = QuickLZ.decompress (data);
				// If decompression yields null, the overworld keeps its current magnetosphere.
				if (data != null) {
					System.IO.BinaryReader reader = new System.IO.BinaryReader (new System.IO.MemoryStream (data));
					EGame.i.getOverworld ().magnetosphere = Magnetosphere.Load (EGame.i.getOverworld (), reader);
				}
			}



			break;
		case SubjectEvent.Message: {
				WorldNetMessage messageType = (WorldNetMessage)evt.message.ReadByte();
				switch(messageType) {
				case WorldNetMessage.ResetPlaceables:
					List<Placeable> placeables = world.placeableLayer.GetPlaceableValues();
					foreach (Placeable p in placeables)
					{
						p.Reset();
					}
					break;

				case WorldNetMessage.Day:
					if(world == EGame.i.getOverworld()){
						EGame.i.getOverworld().SetDay(true, false);
					}
					break;
				case WorldNetMessage.Night:
					if(world == EGame.i.getOverworld()){
						EGame.i.getOverworld().SetNight(true, false);
					}
					break;
				case WorldNetMessage.PlaySound:
					uint soundUUID = evt.message.ReadUInt32 ();
					float x = evt.message.ReadFloat();
					float y = evt.message.ReadFloat();
					world.PlaySound(soundUUID, x, y);
					break;
				case WorldNetMessage.SetCustomSky:
					// Sky changes apply only when this world is the current one; otherwise the
					// payload is left unread.
					if(EGame.i.currentWorld == world)
						world.SetCustomSky(evt.message.ReadString());

					break;
				case WorldNetMessage.SetSkyMove:
					if(EGame.i.currentWorld == world)
						world.SetSkyMove(evt.message.ReadFloat(), evt.message.ReadFloat());
					break;
				}
			}break;
		}
	}
	public void OnDisconnected(){
	}

}
