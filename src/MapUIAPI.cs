/*
 * Connects the in-game map to a Coherent UI view. Bind registers OnSaveMap as the UI's save
 * callback, and LoadMap pushes a named map's JSON to the UI. UpdateView sends player markers on
 * every call, but sends a camera move only when the centre or visible height differs from the last
 * values sent, kept in two static fields.
 */
using Coherent.UI;
using Coherent.UI.Binding;
using LitJson;
using UnityEngine;
using System.Collections.Generic;
public class MapUIAPI {

	public static Vector2 lastSentPoint = Vector2.zero;
	public static float lastZoom = 0;

	public static void Bind ()
	{
		UIManager.v.BindCall("OnSaveMap", (System.Action<string,string>)OnSaveMap);
	}

	public static void LoadMap (string name, string json)
	{
		if (UIManager.v == null)
			return;
		UIManager.v.TriggerEvent("LoadMap", name, json);
	}

	public static void OnSaveMap (string name, string json)
	{
		Inventory inventory = EGame.i.getLocalPlayer().Container.getInventory();
		Item existing = null;
			// Scans the active inventory slots for a map item with this name; if several match,
			// the last one found is updated.
			for (int i = 0; i < inventory.activeCount; i++)
			{
				if (inventory[i].isEmpty())
					continue;
				if (inventory[i].TangibleGUID == "GearPocketMap" && inventory[i].name == name)
				{
					existing = inventory[i];	
				}
					
			}

			// A new map item gets a random 64-bit serial and goes to the reward container if it
			// cannot be inserted into the player's inventory.
			if (existing == null)
			{
				existing = new Item();
				existing.name = name;
				existing.TangibleGUID = "GearPocketMap";
				existing.serialID = ItemDefine.Get64BitRandom();
				existing.customData.set("MapData", json);
				if (!EGame.i.getLocalPlayer().insertItem(existing,true))
					EGame.i.getLocalPlayer().Container.AddReward(existing);	
			}
			else
			{
				existing.customData.set("MapData", json);
			}
	}

	public static void UpdateView()
	{
		// Visible world height: pixel height divided by zoom. For example, 720 px at zoom 4 gives
		// 180.
		float camSize = gc.system.defaultCamera.pixelHeight / gc.system.zoom;


		if (UIManager.v == null)
				return;
		if (EGame.i.getLocalPlayer() == null)
				return;
		
		List<PlayerEntity> players = EGame.i.getOverworld().players;
		MapIcon[] icons = new MapIcon[players.Count];
		for (int i = 0; i < players.Count; i++)
		{
			// The local player is drawn Cyan and everyone else Green.
			icons[i] = new MapIcon {colorName = (players[i] == EGame.i.getLocalPlayer()) ? "Cyan" : "Green" , x = players[i].pos.x, y = players[i].pos.y};
		}
		UIManager.v.TriggerEvent("updatePlayers", icons);

		// Skips the camera event when neither the centre nor the height has changed since the last
		// send.
		if (gc.system.WorldScreenCenter == lastSentPoint && camSize == lastZoom)
			return;
		
		lastSentPoint = gc.system.WorldScreenCenter;
		lastZoom = camSize;
        UIManager.v.TriggerEvent("moveCamera", lastSentPoint.x, lastSentPoint.y, lastZoom);

		


	}
}
