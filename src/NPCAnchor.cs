/*
 * Acts as a placeable behaviour that, on the server only, makes sure the NPC named by the
 * placeable's "npcuuid" string exists. When a placement finds no registered NPC with that GUID, it
 * creates and registers one from the database. Otherwise, including when the string is empty, and
 * on removal, it asks the NPC manager to re-check anchors.
 */
using Lidgren.Network;
using UnityEngine;

[Factory("Placeables", "NPCAnchor")]
public class NPCAnchor : PlaceableScript {
    public NPCAnchor() {
	}

	public override void OnPlaced(PlayerEntity placer) {
        if (gc.net.IsClient)
            return;
        string s_npcuuid = string.Empty;
        placeable.data.customData.getString("npcuuid", out s_npcuuid, string.Empty);
        //make sure we have one
        if (s_npcuuid != string.Empty && EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(s_npcuuid) == null)
        {
            NPC anpc = null;
            NPCData ndata = EGame.i.getDatabase().getTangible<NPCData>(s_npcuuid);
            if (ndata != null)
            {
                // Created at (0,0); an unknown GUID or a failed creation registers nothing.
                anpc = EGame.i.getNPCFactory().Create(ndata, placeable.world, 0f, 0f);
                if (anpc != null)
                    EGame.i.getOverworld().npcManager.RegisterNPC(anpc);
            }
        }
        else
            EGame.i.getOverworld().npcManager.CheckAnchor(placeable);
	}

	public override void OnRemoved()
    {
        if (gc.net.IsClient)
            return;
        EGame.i.getOverworld().npcManager.CheckAnchor(placeable);
    }
}
