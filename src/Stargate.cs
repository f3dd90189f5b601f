using Lidgren.Network;
using Jurassic.Library;
using UnityEngine;
using System;

/// <summary>
/// Registered with the factory under the "Placeables" category as "Stargate".
/// </summary>
[Factory("Placeables", "Stargate")]
public class Stargate : PlaceableScript
{
	/// <summary>
	/// Eight input slots, one per 4-bit nybble of the 32-bit dungeon hash built in "improv". They
	/// are mirrored into GameSlot.StarGate_1 to StarGate_8 when opened.
	/// </summary>
	private Item[] inputs = new Item[8];

	private string currentWorldUUID = string.Empty;
	private ushort currentWorldID;

	private bool worldReady = false;
	/// <summary>
	/// The setter acts only on a real change and swaps between the "open" and "hovering"
	/// animations. "closed" is set only in OnInit.
	/// </summary>
	private bool WorldReady
	{
		get
		{
			return this.worldReady;
		}
		set
		{
			if(this.worldReady != value)
			{
				this.worldReady = value;

				if(this.worldReady)
				{
					this.placeable.currentAnimation = this.placeable.animations["open"];
				}
				else
				{
					this.placeable.currentAnimation = this.placeable.animations["hovering"];
				}
			}
		}
	}

	/// <summary>
	/// Kept in the placeable's custom data under "dungeonHash". It reads 0 when unset, and Activate
	/// treats 0 as no dungeon.
	/// </summary>
	public uint DungeonUUID {
		get {
			uint hash = 0;

			placeable.customData.get<uint>("dungeonHash", out hash);

			return hash;
		}
		set {
			placeable.customData.set("dungeonHash", value);
		}
	}

	public override void OnInit ()
	{
		this.SetupSlots ();

		this.placeable.currentAnimation = this.placeable.animations["closed"];
	}

	public override void OnPlaced (PlayerEntity placer)
	{
		this.SetupSlots ();

		// The warning goes only to the player who placed it, never to other peers.
		if(placeable.data.powerNodeGUID != string.Empty
			&& placer == EGame.i.getLocalPlayer())
		{
			BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " will not operate without a power connection.");
		}
	}

	/// <summary>
	/// Only the local player, and only while occupying this gate, gets the slot UI.
	/// </summary>
	public override void OnActivate (PlayerEntity activator)
	{
		if(activator != EGame.i.getLocalPlayer())
			return;

		if(activator.occupyingPlaceables.Contains(this.placeable))
		{
			ItemSlot.SetSlotsItem(GameSlot.StarGate_1, inputs[0]);
			ItemSlot.SetSlotsItem(GameSlot.StarGate_2, inputs[1]);
			ItemSlot.SetSlotsItem(GameSlot.StarGate_3, inputs[2]);
			ItemSlot.SetSlotsItem(GameSlot.StarGate_4, inputs[3]);
			ItemSlot.SetSlotsItem(GameSlot.StarGate_5, inputs[4]);
			ItemSlot.SetSlotsItem(GameSlot.StarGate_6, inputs[5]);
			ItemSlot.SetSlotsItem(GameSlot.StarGate_7, inputs[6]);
			ItemSlot.SetSlotsItem(GameSlot.StarGate_8, inputs[7]);

			UIManager.SendPlaceableMessage(placeable, new object[]{ "open" });
		}
	}

	public override void OnPlayerExit (PlayerEntity player)
	{
		if(player != EGame.i.getLocalPlayer())
			return;

		UIManager.SendPlaceableMessage (placeable, new object[]{ "close" });
	}

	/// <summary>
	/// The first byte is the StargateMessage type. Later fields must be read in the same order the
	/// sender wrote them.
	/// </summary>
	public override void OnReceiveMessage (NetIncomingMessage msg)
	{
		StargateMessage type = (StargateMessage)msg.ReadByte();

		switch(type)
		{
		case StargateMessage.SetHash:
			// Read the hash first
			DungeonUUID = msg.ReadUInt32();

			GenerateWorld();
			break;
		// The subject ID is read as UInt16, matching the uniqueID written in "test".
		case StargateMessage.Activate:
			// Activate for the sending player
			Activate((PlayerEntity)gc.net.GetNetworkSubject(msg.ReadUInt16()));
			break;
		// Ready carries a bool followed by pad bits, mirroring WritePadBits on the sending side.
		case StargateMessage.Ready:
			// Read the ready byte
			WorldReady = msg.ReadBoolean();
			
			// Pad
			msg.ReadPadBits();
			break;
		}
	}

	public override void OnGUIMessage (string message)
	{
		NetOutgoingMessage msg = null;

		switch(message)
		{
		// Each slot adds the low nybble of its GUID hash at position i. For example, 0xA in slot 0
		// and 0x3 in slot 1 give 0x3A, and empty slots add 0. Nybbles never overlap, so += acts as
		// a bitwise OR. Every slot is emptied even when the hash ends up 0.
		case "improv":
			uint hashID = 0;
			uint rawHash = 0;

			// Loop through all input slots
			for(int i = 0; i < inputs.Length; i++)
			{
				hashID = 0;

				// If it isnt empty
				if(!inputs[i].isEmpty())
				{
					// Convert the Guid to an int
					hashID = (uint)inputs[i].TangibleGUID.GetHashCode();
				}

				// Reduce this number down to a 4 bit number (16 values)
				hashID &= 0xF;

				// Shift it over to the place in the nybble based on the current index
				hashID <<= (i * 4);

				// Add it to the other numbers for the raw hash
				rawHash += hashID;

				// Empty the input slot
				inputs[i].Empty();
			}

			// If the hash is anything BUT 8 zeroes
			if(rawHash != 0)
			{
				DungeonUUID = rawHash;

				// The server generates directly. A client sends SetHash instead, and the receiver
				// stores the hash and generates.
				if(!gc.net.IsClient)
					GenerateWorld();
				else
				{
					msg = gc.net.CreateMessage();
					// We are sending a SetHash
					msg.Write((byte)StargateMessage.SetHash);
					// With this number
					msg.Write(DungeonUUID);
					// Send that
					placeable.SendMessage(msg, true);
				}
			}
			
			Debug.Log("Hash" + rawHash);
			break;
		// Runs Activate locally on the server. A client asks the receiver to run it for the local
		// player.
		case "test":
			Debug.Log("Stargate" + DungeonUUID);

			// Are we a client?
			if(!gc.net.IsClient)
			{
				// If not, simply run the activate
				Activate(EGame.i.getLocalPlayer());
			}
			else
			{
				// Create a new network message
				msg = gc.net.CreateMessage();
				// Set the type to activate
				msg.Write((byte)StargateMessage.Activate);
				// Send the local player
				msg.Write(EGame.i.getLocalPlayer().info.uniqueID);
				// Send the message
				placeable.SendMessage(msg, false);
			}
			break;
		}
	}

	// Generate the world
	private void GenerateWorld()
	{
		// A hash already recorded in the overworld reloads its saved world. Any other hash
		// generates a new saved world seeded with the hash and records it. WorldReady stays false
		// until the world exists, and the server broadcasts Ready false, then true, so clients
		// follow.
		string overWorldUUID = string.Empty;

		// Check to see if it has the UUID
		if(EGame.i.getOverworld().stargateWorlds.TryGetValue(DungeonUUID, out overWorldUUID))
		{
			// Take that world and use it for the currentWorldUUID
			currentWorldUUID = overWorldUUID;

			// Set that that world hasnt been loaded yet
			WorldReady = false;

			// Tell the world manager we need to load a world
			EGame.i.getWorldManager().AllocateLoadWorld(currentWorldUUID, delegate(ushort worldID) {
				// Store the returned world ID
				currentWorldID = worldID;

				// Let clients know the server is ready
				if(gc.net.IsServer)
				{
					NetOutgoingMessage msg = gc.net.CreateMessage();
					// We want to send a byte
					msg.Write((byte)StargateMessage.Ready);
					// That makes us ready to go
					msg.Write(true);
					// Pad the place
					msg.WritePadBits();
					// Send
					placeable.SendMessage(msg, false);
				}

				WorldReady = true;
			});
		}
		else
		{
			// Well we need to generate something
			WorldReady = false;

			// Again, servers need to let people know they arent ready
			if(gc.net.IsServer)
			{
				NetOutgoingMessage msg = gc.net.CreateMessage();
				// Same thing as above
				msg.Write((byte)StargateMessage.Ready);
				// No, we arent ready
				msg.Write(false);
				// Pad
				msg.WritePadBits();
				// Send to clients
				placeable.SendMessage(msg, false);
			}

			// Initialize the world generator
			AlternateWorldGenerator gen = null;
			// Create it from the factory
			EGame.i.getWorldGenerators().Create("StarGateWorldGenerator", out gen);
			// Tell the world manager to make an alternate world with this generator
			EGame.i.getWorldManager().AllocateGenerateWorld(EGame.i.getOverworld(), "onyx", AlternateWorldType.Saved, gen, delegate(ushort worldID) {
				// The UUID and ID are only valid once the world is pushed, so the ready signal and
				// the record wait for this callback.
				EGame.i.getWorldManager().PushAlternateWorld(worldID, delegate() {
					
					// Cast this new world into an alternate world to get its UUID
					EdgeAlternateWorld world = (EdgeAlternateWorld)EGame.i.getWorldByID(worldID);
					currentWorldUUID = world.systemName;

					// Setup the world ID
					currentWorldID = worldID;

					// Once again, to let clients know the server is ready
					if(gc.net.IsServer)
					{
						NetOutgoingMessage msg = gc.net.CreateMessage();
						// Same thing as above
						msg.Write((byte)StargateMessage.Ready);
						// But we are ready now
						msg.Write(true);
						// Pad
						msg.WritePadBits();
						// Send
						placeable.SendMessage(msg, false);
					}

					// Set this world and this dungeon UUID to the overworld for re-logging purposes
					EGame.i.getOverworld().stargateWorlds.Add(DungeonUUID, currentWorldUUID);

					WorldReady = true;
				});
			}, DungeonUUID);
		}
	}

	// Warp the player
	private void Activate(PlayerEntity player)
	{
		// Check everything first!
		if(DungeonUUID == 0)
			return;

		// Check to see if the worlds ready
		if(!WorldReady)
			return;

		// If we have a world id
		if(currentWorldID != 0
			&& EGame.i.getWorldByID(currentWorldID) != null)
		{
			// Warp the player to that world
			EGame.i.WarpEntity("onyx", player, (EdgeDynamicWorld)EGame.i.getWorldByID(currentWorldID), true);
		}
		else if(currentWorldUUID != string.Empty)
		{
			// The world ID is missing or its world is gone, so the saved world is reloaded and the
			// warp happens in the callback. With neither an ID nor a UUID, nothing happens.
			WorldReady = false;

			if(gc.net.IsServer)
			{
				NetOutgoingMessage msg = gc.net.CreateMessage();
				msg.Write((byte)StargateMessage.Ready);
				msg.Write(false);
				msg.WritePadBits();
				placeable.SendMessage(msg, false);
			}

			// Otherwise we need to load the world
			EGame.i.getWorldManager().AllocateLoadWorld(currentWorldUUID, delegate(ushort worldID) {
				// Set the current world id
				currentWorldID = worldID;

				if(gc.net.IsServer)
				{
					NetOutgoingMessage msg = gc.net.CreateMessage();
					msg.Write((byte)StargateMessage.Ready);
					msg.Write(true);
					msg.WritePadBits();
					placeable.SendMessage(msg, false);
				}

				// Unlock
				WorldReady = true;

				// Warp the player to that world
				EGame.i.WarpEntity("onyx", player, (EdgeDynamicWorld)EGame.i.getWorldByID(worldID), true);
			});
		}
	}

	/// <summary>
	/// Called from both OnInit and OnPlaced, so slots always start as Item.ItemEmpty.
	/// </summary>
	private void SetupSlots()
	{
		for(int i = 0; i < this.inputs.Length; i++)
			this.inputs[i] = Item.ItemEmpty;
	}
}
