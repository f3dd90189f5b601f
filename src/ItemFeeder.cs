/*
 * A placeable that takes one configured item or resource type through a single input slot and
 * consumes a fixed number of charges when the player feeds it. SetInput stores what is accepted
 * and how much. OnActivate binds the UI slot to the shared input item, installs ValidateDrop as
 * the slot's filter and builds the prompt text. The "feed_placeable" GUI message consumes the
 * required charges, returns any surplus to the player, then plays a sound, raises a PlaceableFed
 * event and closes the UI.
 */
using Jurassic.Library;
using Lidgren.Network;
using System;
using UnityEngine;

[Factory("Placeables", "ItemFeeder")]
public class ItemFeeder : PlaceableScript
{

    #region Vars
    /// <summary>
    /// Charges consumed per feed; also shown in the prompt.
    /// </summary>
    private int chargesRequired;
    private string inputResource = string.Empty;
    private string inputGUID = string.Empty;
    private string itemName = string.Empty;
    /// <summary>
    /// The item bound to the UI input slot, so dropping into that slot fills this field directly.
    /// </summary>
    private Item input = Item.ItemEmpty;
    #endregion

    #region Constructor
    public ItemFeeder()
    {
    }
    #endregion

    #region Methods
    public override void OnActivate(PlayerEntity activator)
    {
        // Only a player standing on the placeable gets the UI.
        if (activator.occupyingPlaceables.Contains(placeable))
        {
            ItemSlot.SetSlotsItem(GameSlot.ItemFeeder_Input_1, input);
            ItemSlot.SetSlotsValidateTransfer(GameSlot.ItemFeeder_Input_1, new ValidTransfer(ValidateDrop));

            itemName = "Feed " + chargesRequired + " of ";
            if (inputResource != string.Empty)
            {
                // The prompt uses only the last path segment of the resource, so "a/b/c" shows as
                // "c".
                string[] split = inputResource.Split('/');
                itemName += split[split.Length - 1];
            }
            else
            {
                // With no resource set, the display name is read from a temporary one-charge item
                // of inputGUID.
                Item tempItem = new Item();
                tempItem.TangibleGUID = inputGUID;
                tempItem.Charges = 1;
                itemName += tempItem.getTangibleData().name;
            }

            itemName += " to this";

            UIManager.SendPlaceableMessage(placeable, new object[] { "create_ui", itemName });
        }
    }

    /// <summary>
    /// Sets the accepted input and charge count that OnActivate, ValidateDrop and the feed handler
    /// read later.
    /// </summary>
    public void SetInput(string resource, string guid, int charges)
    {
        inputResource = resource;
        inputGUID = guid;
        chargesRequired = charges;
    }

    public bool ValidateDrop(ItemSlot source, ItemSlot target)
    {
        if (source.Item.isEmpty() || source.Item.getTangibleData() == null)
        {
            return false;
        }
        else
        {
            // An exact GUID match is accepted before any resource check.
            if (inputGUID != string.Empty && inputGUID == source.Item.TangibleGUID)
            {
                return true;
            }

            if (inputResource != string.Empty && source.Item.getTangibleData().resourceTypes != null)
            {
                string rs = string.Empty;
                // Resource types are joined with "/" and the trailing slash is cut off, so types
                // "A" and "B" give "A/B". That string matches a configured prefix such as "A" or
                // "A/B".
                for (int i = 0; i < source.Item.getTangibleData().resourceTypes.Length; i++)
                {
                    rs += (source.Item.getTangibleData().resourceTypes[i] + "/");
                }
                if (rs.Length > 0) rs = rs.Substring(0, rs.Length - 1);
                if (rs.StartsWith(inputResource))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public override void OnPlayerExit(PlayerEntity player)
    {
        if (player != EGame.i.getLocalPlayer()) return;

        UIManager.SendPlaceableMessage(placeable, new object[] { "destroy_ui" });
    }

    public override void OnGUIMessage(string message)
    {
        switch (message)
        {
            case "feed_placeable":
                {
                    if (!input.isEmpty() && input.getTangibleData() != null && input.Charges > 0)
                    {
                        // With 5 required, a stack of 8 consumes 5 and returns 3 to the player as
                        // a new reward item, a stack of exactly 5 is consumed whole, and a stack
                        // of 4 only shows a warning.
                        int input_charges = input.Charges;

                        if (input_charges < chargesRequired)
                        {
                            if (EGame.i.getLocalPlayer() != null)
                                BannerTextUIAPI.AddWarningBannerText("You need to insert at least " + chargesRequired + " of " + itemName);
                            return;
                        }
                        else if (input_charges > chargesRequired)
                        {
                            // calculating input remainder
                            int input_remaining = input_charges - chargesRequired;

                            if (EGame.i.getLocalPlayer() != null)
                            {
                                input.Charges -= chargesRequired;
                                Item itemToBeAdded = new Item();
                                itemToBeAdded.TangibleGUID = input.TangibleGUID;
                                itemToBeAdded.Charges = input.Charges;
                                EGame.i.getLocalPlayer().Container.AddReward(itemToBeAdded);
                            }
                        }

                        // The input is emptied only once enough charges were present; the code
                        // then plays a sound, sends the fed event at the first tile of the
                        // placeable's area and closes the UI.
                        input.Empty(true);
                        gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("Feeder_Use"), placeable.GetPosition());
                        placeable.world.predefinedEventManager.SendGameEvent(placeable.area[0].x, placeable.area[0].y, PredefinedEventGameEvents.PlaceableFed, placeable);

                        UIManager.SendPlaceableMessage(placeable, new object[] { "destroy_ui" });
                    }

                    break;
                }

            default: break;
        }
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        // Warns the local placer when the placeable needs a power connection.
        if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer())
        {
            BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " must be connected to a power source");
        }
    }
    #endregion
}
