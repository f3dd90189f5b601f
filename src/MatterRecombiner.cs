/*
 * Powered placeable that merges two refined items of the same kind into one item whose charges are
 * their sum. Opening it as the local player binds the three stored items to the recombiner UI
 * slots and installs ValidateTransfer on each slot. A "DoMix" message from the GUI then performs
 * the merge on those same stored items. Leaving sends "Close" to the UI.
 */
using UnityEngine;


[Factory("Placeables", "MatterRecombiner")]
public class MatterRecombiner : PlaceableScript
{
	/// <summary>
	/// These items hold the slot contents between openings of the UI; OnActivate hands them to the
	/// slots each time.
	/// </summary>
	Item inputItem1 = Item.ItemEmpty;
	Item inputItem2 = Item.ItemEmpty;
	Item outputItem = Item.ItemEmpty;

	public override bool CanActivate()
	{
		return placeable.IsPowered();
	}

	public override void OnActivate(PlayerEntity activator)
	{
		if (activator != EGame.i.getLocalPlayer())
			return;
		
		if (!CanActivate())
			return;
		
		ItemSlot.SetSlotsItem(GameSlot.Recombiner_Input_1, inputItem1);
		ItemSlot.SetSlotsItem(GameSlot.Recombiner_Input_2, inputItem2);
		ItemSlot.SetSlotsItem(GameSlot.Recombiner_Output, outputItem);

		ItemSlot.SetSlotsValidateTransfer(GameSlot.Recombiner_Input_1, ValidateTransfer);
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Recombiner_Input_2, ValidateTransfer);
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Recombiner_Output,ValidateTransfer);

		UIManager.SendPlaceableMessage(placeable, "Power", placeable.IsPowered() && !placeable.IsDisabled);
	}

	/// <summary>
	/// Refuses every move into the output slot, so the output can only be taken out. Inputs must be
	/// non-empty items whose tangible data is RefinedData.
	/// </summary>
	static bool ValidateTransfer(ItemSlot source, ItemSlot dest)
	{
		if (dest.GameSlot == GameSlot.Recombiner_Output)
			return false;

		if (source.Item.isEmpty())
			return false;

		if (source.Item.getTangibleData() == null)
			return false;

		if (!(source.Item.getTangibleData() is RefinedData))
			return false;

		return true;
	}

	public override void OnGUIMessage(string message)
	{
		switch (message)
		{
			case "DoMix":
				{
					// Mixes only when both inputs are filled, the output is empty and both inputs
					// share the same tangible data object. For example, 30 and 45 charges produce
					// one item with 75.
					if (!inputItem1.isEmpty() && !inputItem2.isEmpty() && outputItem.isEmpty() && inputItem1.getTangibleData() == inputItem2.getTangibleData())
					{
						int charges = inputItem1.Charges + inputItem2.Charges;

						// The new item's name is a generated name, the data's name and "
						// Recombined". Its red channel is random in 0..254 because Next's upper
						// bound is exclusive, and the other channels are 255.
						outputItem.Set(new Item { name = MarkovNameGenerator.Name + " " + inputItem1.getTangibleData().name + " Recombined", TangibleGUID = inputItem1.getTangibleData().guid, Charges = charges, color = new Color32((byte)EGame.i.getLocalPlayer().random.Next(0, 255), 255, 255, 255) }, false);

						inputItem1.Empty(true);
						inputItem2.Empty(true);
					}
				}
				break;
		}
	}

	public override void OnPlayerExit(PlayerEntity player)
	{
		if (player != EGame.i.getLocalPlayer())
			return;

		UIManager.SendPlaceableMessage(placeable, "Close");
	}

	public override void OnPlaced(PlayerEntity placer)
	{
		// The warning is shown only to the local placer, and only when the data's powerNodeGUID is
		// not the empty string.
		if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer())
			BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " won't work until you connect a power node!");
	}
}
