/*
 * Acts as a powered sensor that sets two outputs from whether a chosen entity type is nearby. On
 * the server, OnUpdate asks the placeable layer to delay its next update by 1.0. If the node is
 * powered, it then scans a 10-unit radius and turns on exactly one of Positive or Negative; if
 * unpowered, both go false. onPowerInputChange copies the input link state onto the node's powered
 * flag.
 */
using UnityEngine;

[Factory("Placeables" , "ProximitySensor")]
public class ProximitySensor : PlaceableScript
{
    int entityType = 0;

    Entity[] nearEntities = new Entity[12];

    public override void OnInit()
    {
        string myType = string.Empty;
        placeable.data.customData.getString("SensorEntityType", out myType);
        // An empty setting picks type 2 and "Creature" picks type 5. Any other string leaves
        // entityType at 0.
        if (myType == string.Empty)
        {
            entityType = 2;
        }
        if (myType == "Creature")
        {
            entityType = 5;
        }
    }

    public override void OnUpdate()
    {
        if (gc.net.IsClient)
            return;

        // The delay is requested before the early returns below, so it is requested on every
        // server run, even one that exits early.
        placeable.world.placeableLayer.DelayUpdate(placeable, 1.0);

        if (placeable.getPIOSNode() == null)
            return;
     
        if (!placeable.IsPowered())
        {
            placeable.getPIOSNode().SetPoweredOutput("Positive", false);
            placeable.getPIOSNode().SetPoweredOutput("Negative", false);
            return;
        }

        bool found = false;
        placeable.world.getEntitiesInRange(placeable.Middle, 10, null, ref nearEntities);
        foreach (Entity entity in nearEntities)
        {
            if (entity == null)
            {
                continue;
            }

            // One matching entity is enough. The scan stops at the first match.
            if (entity.entityTypeID == entityType)
            {
                found = true;
                break;
            }
            
        }
        if (found)
        {
            placeable.getPIOSNode().SetPoweredOutput("Positive", true);
            placeable.getPIOSNode().SetPoweredOutput("Negative", false);
        }

        else
        {
            placeable.getPIOSNode().SetPoweredOutput("Positive", false);
            placeable.getPIOSNode().SetPoweredOutput("Negative", true);
        }
    }

    public override void onPowerInputChange(string linkName, LinkStateChange change)
    {
        if (gc.net.IsClient)
            return;

        if (placeable.getPIOSNode() == null)
            return;
        switch (change)
        {
            case LinkStateChange.Powered:
                placeable.getPIOSNode().SetPowered(true);
                break;
            // Unlinking is handled the same way as losing power.
            case LinkStateChange.Unlinked:
            case LinkStateChange.Unpowered:
                placeable.getPIOSNode().SetPowered(false);
                break;
        }
    }
}
