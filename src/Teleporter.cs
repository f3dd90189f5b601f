/*
 * Runs a placeable teleporter. It loops its activation sound, shows a name tag carrying its hex
 * id, and lets the local player pick another teleporter or dungeon gate from a UI list and warp
 * there in the overworld. Name tags set on placement or from the UI are sent as Rename messages
 * when running as a client, and are applied on receipt in OnReceiveMessage. The signal list and
 * the TeleportTarget handler build their candidates the same way, so a UI index refers to the same
 * placeable in both.
 */
using UnityEngine;
using System.Collections.Generic;

[FactoryAttribute("Placeables","Teleporter")]
public class Teleporter : PlaceableScript {

    /// <summary>
    /// Handle to the looping sound. Null until it is started, and cleared on removal.
    /// </summary>
    private SoundInstance operatingLoop;
    /// <summary>
    /// Set when the world is ready. OnVisibleUpdate restarts the sound only after that.
    /// </summary>
    private bool loaded = false;

    public override void OnPlaced(PlayerEntity placer)
    {
    	operatingLoop = gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>(placeable.data.activateSound), placeable.GetPosition() );
        operatingLoop.loop = true;

        // The tag is the display name, a dash, and the hex id in a grey color tag, such as
        // "Teleporter-<color=#666666>1A</color>".
        placeable.NameTag = placeable.data.name + "-" + "<color=#666666>" + placeable.HexID + "</color>";
        Debug.Log("PLACED AS: " + placeable.NameTag);
        if( gc.net.IsClient )
        {
            var msg = gc.net.CreateMessage( (byte)NetMessageType.ReceiveData );
            msg.Write( (byte)CommandCenterMessage.Rename );
            msg.Write( placeable.NameTag );
            placeable.SendMessage( msg, false );
        }
    }

    public override void OnRemoved()
    {
    	if(operatingLoop != null)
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
    	if( !placeable.IsDisabled )
    		placeable.currentAnimation = placeable.animations["Idle"];
    	else
    		placeable.currentAnimation = placeable.animations["Offline"];

        // Starts the loop again whenever none is held once the world is ready. This call plays at
        // the middle of the placeable, not at its position.
        if(loaded && operatingLoop == null)
        {
            operatingLoop = gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>(placeable.data.activateSound), placeable.Middle );
            operatingLoop.loop = true;
        }
    }

    public override bool CanActivate()
    {
        // Validity is checked for the local player, whoever activates.
        return EGame.i.getLocalPlayer().checkStationValid( placeable.data.guid );
    }

    public override void OnActivate(PlayerEntity activator)
    {
    	// Only the local player's activation opens the UI on this machine.
    	if(activator != EGame.i.getLocalPlayer())
    		return;

        if(!placeable.IsDisabled)
    	   UIManager.SendPlaceableMessage( placeable, "TeleporterActivate" );
    }

    public override void OnPlayerExit(PlayerEntity player)
    {
    	if(player != EGame.i.getLocalPlayer())
    		return;

    	UIManager.SendPlaceableMessage( placeable, "TeleporterDeactivate" );
        UIManager.SendPlaceableMessage( placeable, "TeleporterLeave" );
    }

    public override void OnGUIMessage(string message)
    {
        string messageContent = string.Empty;
        // "CheckAvailableSignals:<n>" is rewritten into the TeleportTarget case carrying n. For
        // example, "CheckAvailableSignals:2" selects the third entry.
        if(message.StartsWith("CheckAvailableSignals:"))
        {
            messageContent = message.Replace("CheckAvailableSignals:",string.Empty);
            message = "TeleportTarget";
        }

        // A rename keeps the hex id suffix, and on a client it is sent the same way as in
        // OnPlaced.
        if(message.StartsWith("ChangeSignalName:"))
        {
            string newname = message.Replace("ChangeSignalName:",string.Empty);
            placeable.NameTag = newname + "-" + "<color=#666666>" + placeable.HexID + "</color>";
            Debug.Log("CHANGED NAME TO : " + placeable.NameTag);
            
            if( gc.net.IsClient )
            {
                var msg = gc.net.CreateMessage( (byte)NetMessageType.ReceiveData );
                msg.Write( (byte)CommandCenterMessage.Rename );
                msg.Write( placeable.NameTag );
                placeable.SendMessage( msg, false );
            }

            return;
        }

        switch(message)
        {
            case "GetSignals":
                
                UIManager.SendPlaceableMessage( placeable, "GetSignals", GetTeleporters() );

                break;
            case "TeleportTarget":

                // int.Parse throws on content that is not a number.
                int targetIndex = int.Parse(messageContent);

                // Uses the same lists, order and self-exclusion as GetTeleporters, so targetIndex
                // matches the id shown in the UI as long as the lists have not changed in between.
                List<Placeable> teleportPlaceable = EGame.i.GetUniversalPlaceables().GetPlaceables("Base.Placeables.Teleporter");
                List<Placeable> gatePlaceable = EGame.i.GetUniversalPlaceables().GetPlaceables("Base.Placeables.DungeonGate");
                List<Placeable> allTeleports = new List<Placeable>();
                if(teleportPlaceable != null)
                {
                    for( int i=0; i< teleportPlaceable.Count; i++)
                    {
                        if(teleportPlaceable[i].UniqueID != placeable.UniqueID)
                            allTeleports.Add(teleportPlaceable[i]);
                    }
                }
                if(gatePlaceable != null)
                {
                    for( int i=0; i< gatePlaceable.Count; i++)
                    {
                        if(gatePlaceable[i].UniqueID != placeable.UniqueID)
                            allTeleports.Add(gatePlaceable[i]);
                    }
                }
                
                // An out-of-range index does nothing.
                if( targetIndex < 0 || targetIndex >= allTeleports.Count )
                    return;

                // The local player is always warped, and always into the overworld.
                EGame.i.WarpEntity( allTeleports[targetIndex].Middle, EGame.i.getLocalPlayer(), EGame.i.getOverworld() );
                break;
        }
    }

    public override void OnReceiveMessage(Lidgren.Network.NetIncomingMessage msg)
    {
        // The first byte selects the message kind. Only Rename reads further data.
        CommandCenterMessage type = (CommandCenterMessage)msg.ReadByte();
        switch( type )
        {
        case CommandCenterMessage.Rename:
        {
            placeable.NameTag = msg.ReadString();
            break;
        }
        }
    }

    public override bool IsUniversalPlaceable()
    {
        return true;
    }

    TeleportInfo[] GetTeleporters()
    {
        // Ids count only the included entries, teleporters first and then gates, so each id is its
        // 0-based position in the returned array.
        int idx = 0;
        List<Placeable> teleportPlaceable = EGame.i.GetUniversalPlaceables().GetPlaceables("Base.Placeables.Teleporter");
        List<Placeable> gatePlaceable = EGame.i.GetUniversalPlaceables().GetPlaceables("Base.Placeables.DungeonGate");
        List<TeleportInfo> allTeleports = new List<TeleportInfo>();
        if(teleportPlaceable != null)
        {
            for( int i=0; i< teleportPlaceable.Count; i++)
            {
                if(teleportPlaceable[i].UniqueID != placeable.UniqueID)
                    allTeleports.Add( new TeleportInfo(){ id = idx ++, name = teleportPlaceable[i].NameTag, posX = teleportPlaceable[i].Middle.x, posY = teleportPlaceable[i].Middle.y } );
            }
        }
        if(gatePlaceable != null)
        {
            for( int i=0; i< gatePlaceable.Count; i++)
            {
                if(gatePlaceable[i].UniqueID != placeable.UniqueID)
                    allTeleports.Add( new TeleportInfo(){ id = idx ++, name = gatePlaceable[i].NameTag, posX = gatePlaceable[i].Middle.x, posY = gatePlaceable[i].Middle.y } );
            }
        }
        return allTeleports.ToArray();
    }

    public override string GetHoverText()
    {
        return placeable.NameTag;
    }
}
