/*
 * A powered placeable that turns up to three input stacks into a batch of one output item over
 * time. MakeItems consumes the inputs by their ratios and stores the pending count and duration in
 * the placeable's customData. It then starts finishedTimer and, on a client, sends the count over
 * the network. Once the timer has expired, OnActivate moves the pending count into the output slot
 * and broadcasts a zero count. OnReceiveMessage applies these counts on other machines. Leaving
 * the placeable or closing the UI drops every held item into the world.
 */
using System;
using Jurassic.Library;
using UnityEngine;
using Lidgren.Network;

[Factory("Placeables", "itemProcessor")]
public class ItemProcessor : PlaceableScript
{
    #region Vars
    /// <summary>
    /// Running while a batch is in production; until it expires, activation shows a countdown
    /// instead of the slots.
    /// </summary>
    private Timer finishedTimer = new Timer(0);
    /// <summary>
    /// Inputs 1 to 3 are bound to UI slots; inputs 4 and 5 are only ever touched by DropItems.
    /// </summary>
    private Item inputItem1 = new Item();
    private Item inputItem2 = new Item();
    private Item inputItem3 = new Item();
    private Item inputItem4 = new Item();
    private Item inputItem5 = new Item();
    private Item outputItem = new Item();
    private ItemProcessorData itemProcessorData;
    private TangibleData outputItemData;
    #endregion

    #region Constructor

    public ItemProcessor()
    {
    }

    #endregion

    #region Properties
    /// <summary>
    /// Kept in customData so a pending batch survives save and load. It reads as 0 when the key is
    /// absent, because r starts at 0.
    /// </summary>
    private int OutputItemCount
    {
        get
        {
            int r = 0;
            placeable.customData.get("outputItemCount", out r);
            return r;
        }
        set
        {
            placeable.customData.set("outputItemCount", value);
        }
    }

    /// <summary>
    /// Holds the batch duration in seconds, which OnPostLoad uses to restart the timer.
    /// </summary>
    private float FinishedTime
    {
        get
        {
            float r = 0.0f;
            placeable.customData.get("finishedTime", out r);
            return r;
        }
        set
        {
            placeable.customData.set("finishedTime", value);
        }
    }

    #endregion

    #region Methods
    /// <summary>
    /// The processor can only be activated while powered.
    /// </summary>
    public override bool CanActivate()
    {
        return placeable.IsPowered();
    }

    public override void OnInit()
    {
        itemProcessorData = (ItemProcessorData)placeable.data;
    }

    public override void OnActivate(PlayerEntity activator)
    {
        if (activator != EGame.i.getLocalPlayer()) return;
        if (!placeable.CanActivate()) return;
        if (!activator.occupyingPlaceables.Contains(placeable))
        {
            return;
        }

        itemProcessorData = (ItemProcessorData)placeable.data;

        if (!finishedTimer.expired())
        {
            // The seconds shown are the negated, truncated timer delta plus one.
            BannerTextUIAPI.AddCenterBannerText("Creating " + OutputItemCount + "  " + ((int)finishedTimer.delta() * -1 + 1) + "s", "Processor");
            return;
        }

        // Outside the server, a finished count becomes the output stack and the stored count and
        // time are cleared. A client also sends a count of 0 so other machines reset through
        // OnReceiveMessage.
        if (!gc.net.IsServer)
        {
            if (OutputItemCount > 0)
            {
                outputItem.Set(new Item() { TangibleGUID = itemProcessorData.outputGUID, Charges = OutputItemCount });
                OutputItemCount = 0;

                FinishedTime = 0.0f;

                if (gc.net.IsClient)
                {
                    NetOutgoingMessage buff = gc.net.CreateMessage(0);
                    buff.Write((ushort)0);
                    placeable.SendMessage(buff, true);
                }
            }
        }

        // Slots and validators are rebound on every activation. The output validator refuses every
        // drop into the output slot.
        ItemSlot.SetSlotsItem(GameSlot.Factory_Output, outputItem);
        ItemSlot.SetSlotsItem(GameSlot.Factory_Input_1, inputItem1);
        ItemSlot.SetSlotsItem(GameSlot.Factory_Input_2, inputItem2);
        ItemSlot.SetSlotsItem(GameSlot.Factory_Input_3, inputItem3);
        ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_1, new ValidTransfer(ValidateInput1));
        ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_2, new ValidTransfer(ValidateInput2));
        ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_3, new ValidTransfer(ValidateInput3));
        ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Output, new ValidTransfer(ValidateOutput));

        // The UI receives the three resource prefixes that the input slots accept.
        UIManager.SendPlaceableMessage(placeable, new object[] { "create_ui", itemProcessorData.inputResource1, itemProcessorData.inputResource2, itemProcessorData.inputResource3 });
    }

    /// <summary>
    /// Resource types are joined with a trailing "/", so types "A" and "B" give "A/B/". The item is
    /// accepted when that string starts with inputResource1. ValidateInput2 and ValidateInput3 do
    /// the same with their own prefixes.
    /// </summary>
    public bool ValidateInput1(ItemSlot source, ItemSlot dest)
    {
        string[] resourceTypes = source.Item.getTangibleData().resourceTypes;
        if (resourceTypes == null) return false;
        string rs = string.Empty;
        for (int i = 0; i < resourceTypes.Length; i++)
        {
            rs += (resourceTypes[i] + "/");
        }
        if (rs.StartsWith(itemProcessorData.inputResource1))
        {
            return true;
        }
        return false;
    }

    public bool ValidateInput2(ItemSlot source, ItemSlot dest)
    {
        string[] resourceTypes = source.Item.getTangibleData().resourceTypes;
        if (resourceTypes == null) return false;
        string rs = string.Empty;
        for (int i = 0; i < resourceTypes.Length; i++)
        {
            rs += (resourceTypes[i] + "/");
        }
        if (rs.StartsWith(itemProcessorData.inputResource2))
        {
            return true;
        }
        return false;
    }

    public bool ValidateInput3(ItemSlot source, ItemSlot dest)
    {
        string[] resourceTypes = source.Item.getTangibleData().resourceTypes;
        if (resourceTypes == null) return false;
        string rs = string.Empty;
        for (int i = 0; i < resourceTypes.Length; i++)
        {
            rs += (resourceTypes[i] + "/");
        }
        if (rs.StartsWith(itemProcessorData.inputResource3))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Always refuses, so nothing can be dropped into the output slot.
    /// </summary>
    public static bool ValidateOutput(ItemSlot source, ItemSlot dest)
    {
        return false;
    }

    public override void OnPlayerExit(PlayerEntity player)
    {
        if (player != EGame.i.getLocalPlayer()) return;

        // Leftover inputs and any output are spawned in the world before the UI closes.
        DropItems();
        UIManager.SendPlaceableMessage(placeable, new object[] { "destroy_ui" });
    }

    public override void OnGUIMessage(string message)
    {
        switch (message)
        {
            case "open_codex":
                {
                    if (itemProcessorData.codexBook != null && itemProcessorData.codexBook != string.Empty)
                    {
                        StatsUIAPI.ShowCodexBook(itemProcessorData.codexBook);
                    }
                    break;
                }

            case "exit_ui":
                {
                    DropItems();
                    UIManager.SendPlaceableMessage(placeable, new object[] { "destroy_ui" });
                    break;
                }

            case "make_thing":
                {
                    // A new batch starts only after the previous output has been collected and the
                    // inputs cover at least one item.
                    if (!outputItem.isEmpty())
                    {
                        BannerTextUIAPI.AddCenterBannerText("Collect item first", "Processor");
                        return;
                    }

                    if (!CanMakeOneItem())
                    {
                        BannerTextUIAPI.AddCenterBannerText("Insufficient inputs", "Processor");
                        return;
                    }

                    MakeItems();
                    break;
                }
            default: break;
        }
    }

    /// <summary>
    /// Each input's ratio must not exceed its charges; a ratio of 0 always passes.
    /// </summary>
    private bool CanMakeOneItem()
    {
        // loop through inputItems and make sure we have sufficient charges to make one item
        if (itemProcessorData.inputRatio1 > inputItem1.Charges)
        {
            return false;
        }

        if (itemProcessorData.inputRatio2 > inputItem2.Charges)
        {
            return false;
        }

        if (itemProcessorData.inputRatio3 > inputItem3.Charges)
        {
            return false;
        }
        return true;
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer())
        {
            BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " must be connected to a power source");
        }
    }

    public override void OnPostLoad()
    {
        // After loading, the timer restarts with the stored duration, but only when a batch is
        // pending.
        if (OutputItemCount > 0)
        {
            finishedTimer.set(FinishedTime);
        }

        Debug.Log("post loaded:" + OutputItemCount + " " + FinishedTime);
    }

    public override void OnVisibleUpdate()
    {
        // The animation follows the timer state.
        if (finishedTimer.expired())
        {
            placeable.currentAnimation = placeable.animations["broken"];
        }
        else
        {
            placeable.currentAnimation = placeable.animations["made"];
        }
    }

    /// <summary>
    /// A count of 0 means the output was collected, so the stored state is cleared and the timer
    /// finished. Any other count stores it and starts a fixed 3-second timer, not the sender's
    /// duration.
    /// </summary>
    public override void OnReceiveMessage(NetIncomingMessage msg)
    {
        int outputItemCount = msg.ReadUInt16();
        if (outputItemCount == 0)
        {
            OutputItemCount = 0;
            FinishedTime = 0.0f;
            finishedTimer.forceDone();
        }
        else
        {
            OutputItemCount = outputItemCount;
            FinishedTime = 3.0f;
            finishedTimer.set(3);
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// The batch size is the smallest whole quotient of charges over ratio. For example, 7 charges
    /// at ratio 2 give 3 and 10 charges at ratio 3 give 3. Making 3 items consumes 6 and 9 charges,
    /// leaves 1 and 1, and takes 3 × timePerItem seconds.
    /// </summary>
    private void MakeItems()
    {
        // First figure out how many can be made
        int itemsToMake = 10000;

        if (!inputItem1.isEmpty())
        {
            if (inputItem1.Charges / itemProcessorData.inputRatio1 < itemsToMake)
            {
                itemsToMake = inputItem1.Charges / itemProcessorData.inputRatio1;
            }
        }

        // Inputs 2 and 3 limit the count only when their ratio is positive.
        if (!inputItem2.isEmpty() && itemProcessorData.inputRatio2 > 0)
        {
            if (inputItem2.Charges / itemProcessorData.inputRatio2 < itemsToMake)
            {
                itemsToMake = inputItem2.Charges / itemProcessorData.inputRatio2;
            }
        }

        if (!inputItem3.isEmpty() && itemProcessorData.inputRatio3 > 0)
        {
            if (inputItem3.Charges / itemProcessorData.inputRatio3 < itemsToMake)
            {
                itemsToMake = inputItem3.Charges / itemProcessorData.inputRatio3;
            }
        }

        if (!inputItem1.isEmpty())
        {
            inputItem1.Charges -= (itemsToMake * itemProcessorData.inputRatio1);
            // A stack that reaches zero charges is emptied.
            if (inputItem1.Charges == 0) inputItem1.Empty(true);
        }

        if (!inputItem2.isEmpty())
        {
            inputItem2.Charges -= (itemsToMake * itemProcessorData.inputRatio2);
            if (inputItem2.Charges == 0) inputItem2.Empty(true);
        }

        if (!inputItem3.isEmpty())
        {
            inputItem3.Charges -= (itemsToMake * itemProcessorData.inputRatio3);
            if (inputItem3.Charges == 0) inputItem3.Empty(true);
        }

        // Count and duration are persisted before the timer starts, so a save taken during
        // production keeps the batch.
        OutputItemCount = itemsToMake;
        FinishedTime = itemsToMake * itemProcessorData.timePerItem;
        finishedTimer.set(itemsToMake * itemProcessorData.timePerItem);

        BannerTextUIAPI.AddCenterBannerText("Created " + itemsToMake + " total items in " + itemsToMake * itemProcessorData.timePerItem + "s", "Processor");

        // Clients announce the new count so other machines start the same batch.
        if (gc.net.IsClient)
        {
            NetOutgoingMessage buff = gc.net.CreateMessage(0);
            buff.Write((ushort)itemsToMake);
            placeable.SendMessage(buff, true);
        }
    }

    /// <summary>
    /// Spawns each non-empty input and the output as a world item at the placeable's middle, then
    /// empties that slot so nothing is spawned twice.
    /// </summary>
    private void DropItems()
    {
        if (!inputItem1.isEmpty())
        {
            WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
            {
                TangibleGUID = inputItem1.TangibleGUID,
                Charges = inputItem1.Charges
            });
            inputItem1.Empty(true);
        }

        if (!inputItem2.isEmpty())
        {
            WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
            {
                TangibleGUID = inputItem2.TangibleGUID,
                Charges = inputItem2.Charges
            });
            inputItem2.Empty(true);
        }

        if (!inputItem3.isEmpty())
        {
            WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
            {
                TangibleGUID = inputItem3.TangibleGUID,
                Charges = inputItem3.Charges
            });
            inputItem3.Empty(true);
        }

        if (!inputItem4.isEmpty())
        {
            WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
            {
                TangibleGUID = inputItem4.TangibleGUID,
                Charges = inputItem4.Charges
            });
            inputItem4.Empty(true);
        }

        if (!inputItem5.isEmpty())
        {
            WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
            {
                TangibleGUID = inputItem5.TangibleGUID,
                Charges = inputItem5.Charges
            });
            inputItem5.Empty(true);
        }

        if (!outputItem.isEmpty())
        {
            WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
            {
                TangibleGUID = outputItem.TangibleGUID,
                Charges = outputItem.Charges
            });
            outputItem.Empty(true);
        }
    }

    #endregion
}
