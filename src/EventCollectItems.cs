/*
 * Drives a predefined-event stage that ends once players have received a set number of one item.
 * OnInit reads the item GUID and count from the current stage and starts the countdown at the full
 * count. When not running as a client, each matching PlayerReceivedItem event lowers the count,
 * sends a state update and advances the stage at zero. Saving and loading keep only the remaining
 * count.
 */
using UnityEngine;
using Lidgren.Network;

[PEStageField("itemGUID", PredefinedEventFieldType.StringField, true, "The item required to be collected to complete the stage")]
[PEStageField("itemCount", PredefinedEventFieldType.IntField, true, "The amount of the required items needed to collect")]
[Factory("PredefinedEvents", "EventCollectItems")]
public class EventCollectItems : PredefinedEventStageScript
{
    string itemGUID;
    int itemCount;
    /// <summary>
    /// Remaining items before the stage advances; it counts down from itemCount.
    /// </summary>
    int itemsNeeded;

    TangibleData itemData;

    public override void OnInit(PredefinedEvent evt)
    {
        itemGUID = evt.GetCurrentStage().GetStringField("itemGUID");
        itemCount = evt.GetCurrentStage().GetIntField("itemCount");
        itemsNeeded = itemCount;
        itemData = EGame.i.getDatabase().getTangible<TangibleData>(itemGUID);
    }

    public override void OnSendStatePacket(PredefinedEvent evt, NetOutgoingMessage msg)
    {
        msg.Write(itemsNeeded);
    }

    public override void OnReceiveStatePacket(PredefinedEvent evt, NetIncomingMessage msg)
    {
        itemsNeeded = msg.ReadInt32();
    }

    public override void OnSave(PredefinedEvent evt, CustomData data)
    {
        data.set("itemsNeeded", itemsNeeded);
    }

    public override void OnLoad(PredefinedEvent evt, CustomData data)
    {
        // When no saved value exists, the countdown restarts at the full count instead of keeping
        // a stale or zero value.
        if (!data.get<int>("itemsNeeded", out itemsNeeded))
        {
            itemsNeeded = itemCount;
        }
    }

    public override void OnGameEvent(PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter)
    {
        // Only the non-client side counts items; clients get the new remaining count from the
        // packet written by OnSendStatePacket.
        if (gc.net.IsClient)
        {
            return;
        }
        if (gameEvt == PredefinedEventGameEvents.PlayerReceivedItem)
        {
            Item item = (Item)parameter;

            if (item.getTangibleData().guid == itemGUID)
            {
                itemsNeeded--;

                evt.SendStateUpdate();

                if (itemsNeeded <= 0)
                {
                    evt.AdvanceStage();
                }
            }
        }
    }

    public override string GetGoal(PredefinedEvent evt)
    {
        if (itemData == null)
        {
            return "*ERR: No target data";
        }
        // Shows collected over total, e.g. itemCount 5 and itemsNeeded 2 give "(3/5) <name>
        // required".
        return "(" + (itemCount - itemsNeeded) + "/" + itemCount + ") " + itemData.name + " required";
    }
}
