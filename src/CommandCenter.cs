/*
 * Drives a placed command center. On placement it starts a looping sound at the placeable's
 * position and builds a name tag from the data name and hex ID. On clients it also sends a Rename
 * message so peers store the same tag. The loop is stopped on removal and restarted from
 * OnVisibleUpdate once OnWorldReady has set loaded. The local player opens its UI by activating
 * it, and UI strings come back through OnGUIMessage to rename it, list teleport targets or warp
 * the player to one.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;


[Factory("Placeables", "CommandCenter")]
public class CommandCenter : PlaceableScript
{
	/// <summary>
	/// Forwarded from OnAlert with the alert type and coordinates, only when something has
	/// subscribed.
	/// </summary>
	public event OnBaseAlert onAlert;
	private SoundInstance operatingLoop;
	/// <summary>
	/// Set by OnWorldReady; until then OnVisibleUpdate does not restart the loop sound.
	/// </summary>
	bool loaded = false;

	public event onCallback onCheckUpdate;

	public override void OnPlaced(PlayerEntity placer)
	{
		operatingLoop = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((CommandCenterData)placeable.data).loopSound), placeable.GetPosition());
		operatingLoop.loop = true;

		placeable.NameTag = placeable.data.name + " #" + placeable.HexID + " Command Center";
		Debug.Log("Name:" + placeable.NameTag);

		// Only clients send the tag; OnReceiveMessage on the other side reads the same byte and
		// then the string.
		if (gc.net.IsClient)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage(0);
			msg.Write((byte)CommandCenterMessage.Rename);
			msg.Write(placeable.NameTag);
			placeable.SendMessage(msg);
		}
	}

	/* Clean up */
	public override void OnRemoved()
	{
		if (operatingLoop != null)
		{
			operatingLoop.Stop();
			operatingLoop = null;
		}
	}

	public override void OnWorldReady()
	{
		loaded = true;
	}

	public override void OnVisibleUpdate()
	{
		if (!placeable.IsDisabled)
		{
			placeable.currentAnimation = placeable.animations["idle"];
		}
		else
		{
			placeable.currentAnimation = placeable.animations["off"];
		}

		// Restarts the loop when OnRemoved cleared it or it was never started, but only once the
		// world is ready.
		if (loaded && operatingLoop == null)
		{
			operatingLoop = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((CommandCenterData)placeable.data).loopSound), placeable.GetPosition());
			operatingLoop.loop = true;
		}
	}

	public void OnCheck()
	{
		if (onCheckUpdate != null)
			onCheckUpdate();
	}

	public override void OnAlert(BaseAlertType alert, int x, int y)
	{
		if (onAlert != null)
			onAlert(alert, x, y);
	}

	/* Player interface */
	public override bool CanActivate()
	{
		return EGame.i.getLocalPlayer().checkStationValid(placeable.data.guid);
	}

	public override void OnActivate(PlayerEntity activator)
	{
		if (activator != EGame.i.getLocalPlayer())
			return;
		if (!placeable.IsDisabled)
		{
			UIManager.SendPlaceableMessage(placeable, "Show");
		}
	}

	public override void OnPlayerExit(PlayerEntity player)
	{
		if (player != EGame.i.getLocalPlayer())
			return;

		UIManager.SendPlaceableMessage(placeable, "Hide");
		UIManager.SendPlaceableMessage(placeable, "close");
	}

	public override void OnGUIMessage(string message)
	{
		string value = string.Empty;
		// A Choice message carries a list index, e.g. "Choice2" gives value "2", and is handled by
		// the RenameProperty case below, which warps rather than renames.
		if (message.StartsWith("Choice"))
		{
			value = message.Replace("Choice", string.Empty);
			message = "RenameProperty";
		}
		// A rename message carries the new base name, e.g. "renameAlpha" becomes "Alpha #" plus
		// the hex ID plus " Command Center".
		if (message.StartsWith("rename"))
		{
			string newName = message.Replace("rename", string.Empty);
			placeable.NameTag = newName + " #" + placeable.HexID + " Command Center";

			Debug.Log("Name:" + placeable.NameTag);

			if (gc.net.IsClient)
			{
				NetOutgoingMessage msg = gc.net.CreateMessage(0);
				msg.Write((byte)CommandCenterMessage.Rename);
				msg.Write(placeable.NameTag);
				placeable.SendMessage(msg);
			}
			return;
		}
		switch (message)
		{
			case "GetLocations":
				UIManager.SendPlaceableMessage(placeable, "GetLocations", GetTeleporters());
				break;
			case "RenameProperty":
				// Indexes the same list GetTeleporters builds: transport pads, then corpse
				// portals, with this placeable skipped, so ids shown in the UI match positions
				// here.
				int dancesWithFate = int.Parse(value);
				var u1 = EGame.i.GetUniversalPlaceables().GetPlaceables("TransportPad");
				var u2 = EGame.i.GetUniversalPlaceables().GetPlaceables("CorpsePortal");
				List<Placeable> complied = new List<Placeable>();
				if (u1 != null)
				{
					for (int i = 0; i < u1.Count; i++)
						if (u1[i].UniqueID != placeable.UniqueID)
							complied.Add(u1[i]);
				}

				if (u2 != null)
				{
					for (int i = 0; i < u2.Count; i++)
						if (u2[i].UniqueID != placeable.UniqueID)
							complied.Add(u2[i]);
				}
				// An index outside the list leaves without warping.
				if (dancesWithFate < 0 || dancesWithFate >= complied.Count)
					return;
				EGame.i.WarpEntity(complied[dancesWithFate].Middle, EGame.i.getLocalPlayer(), EGame.i.getOverworld());
				break;
		}

	}
	public override void OnReceiveMessage(NetIncomingMessage msg)
	{
		// The first byte selects the message kind; only Rename is handled, and its name string
		// follows.
		CommandCenterMessage bad = (CommandCenterMessage)msg.ReadByte();
		switch (bad)
		{
			case CommandCenterMessage.Rename:
				placeable.NameTag = msg.ReadString();
				break;
		}
	}

	/* Universal gui placeable, any in the world changes everyone's units placeables */
	public override bool IsUniversalPlaceable()
	{
		return true;
	}

	/// <summary>
	/// Ids count up across both groups, so with two other pads and one portal, the portal gets id
	/// 2.
	/// </summary>
	TeleportInfo[] GetTeleporters()
	{
		int index = 0;
		var u1 = EGame.i.GetUniversalPlaceables().GetPlaceables("TransportPad");
		var u2 = EGame.i.GetUniversalPlaceables().GetPlaceables("CorpsePortal");
		List<TeleportInfo> teli = new List<TeleportInfo>();
		if (u1 != null)
		{
			for (int i = 0; i < u1.Count; i++)
				if (u1[i].UniqueID != placeable.UniqueID)
					teli.Add(new TeleportInfo
					{
						id = index++,
						name = u1[i].NameTag,
						posX = u1[i].Middle.x,
						posY = u1[i].Middle.y
					});
		}

		if (u2 != null)
		{
			for (int i = 0; i < u2.Count; i++)
				if (u2[i].UniqueID != placeable.UniqueID)
					teli.Add(new TeleportInfo
					{
						id = index++,
						name = u2[i].NameTag,
						posX = u2[i].Middle.x,
						posY = u2[i].Middle.y
					});
		}

		return teli.ToArray();
	}
	public override string GetHoverText()
	{
		return placeable.NameTag;
	}
}
