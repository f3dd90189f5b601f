/*
 * Routes messages from the UI to placeables. Bind registers a handler for the
 * "CoherentUIPlaceableMessage" UI event. The handler decodes the integer ID as a world point hash,
 * finds the placeable whose home cell is at that point in the local player's world, and passes it
 * the string through OnGUIMessage.
 */
using System;
using UnityEngine;

public class PlaceableUIAPI
{
    public static void Bind()
    {
        UIManager.RegisterEvent("CoherentUIPlaceableMessage", new Action<int, string>(OnPlaceableMessage));
    }

    static void OnPlaceableMessage(int placeableID, string message)
    {
        // A message is dropped when there is no local player, no world, or no placeable at the
        // decoded point.
        if (EGame.i.getLocalPlayer() == null)
            return;

        EdgeDynamicWorld world = EGame.i.getLocalPlayer().EOSWorld;

        if (world == null)
            return;

        ushort x, y;
        EdgeWorld.GetPointHash(placeableID, out x, out y);

        Placeable placeable = world.placeableLayer.GetPlaceableHome(new Point(x, y));
        if (placeable != null)
        {
            placeable.OnGUIMessage(message);
        }
    }

}
