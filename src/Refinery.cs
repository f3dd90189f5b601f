using UnityEngine;

/// <summary>
/// A basic refinery interface, can be moved out of the GameScripts folder if other games will be reusing this type of placeable
/// </summary>
[Factory("Placeables", "Refinery")]
public class Refinery : PlaceableScript {
	
	#region Class Variables
	/// <summary>
	/// Item  used in our inventory to refine
	/// </summary>
	Item input = Item.ItemEmpty;
	/// <summary>
	/// Item used in our inventory to be returned to.  Will be set to empty on each use
	/// </summary>
	Item output = Item.ItemEmpty;
	#endregion
	
	/// <summary>
	/// Setup's the item slots required for this item		
	/// </summary>
	/// <param name="activator">
	/// A <see cref="PlayerEntity"/>
	/// </param>
	public override void OnActivate (PlayerEntity activator)
	{
		if(activator!=EGame.i.getLocalPlayer()) return;
        // Slots are bound only while the local player occupies this placeable. The input and
        // output items stay with the refinery between uses.
        if (activator.occupyingPlaceables.Contains(this.placeable))
        {			
			ItemSlot.SetSlotsItem(GameSlot.Refinery_Input,input);
			ItemSlot.SetSlotsItem(GameSlot.Refinery_Output,output);
			ItemSlot.SetSlotsValidateTransfer(GameSlot.Refinery_Input, ValidateDrop);
			// Every transfer checked against the output slot is refused. Only REFINE fills it,
			// through output.Set.
			ItemSlot.SetSlotsValidateTransfer(GameSlot.Refinery_Output, delegate (ItemSlot source, ItemSlot target)
            {
                return false;
            });
			UIManager.SendPlaceableMessage(this.placeable, new object[]{"activate"});
		}
	}
	/// <summary>
	/// Validates each item drop to refinery, items that don't have refine GUID defined are rejected
	/// </summary>
	/// <param name="source">
	/// A <see cref="ItemSlot"/>
	/// </param>
	/// <param name="target">
	/// A <see cref="ItemSlot"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	static bool ValidateDrop(ItemSlot source, ItemSlot target){
		// Items with no tangible data or no refined GUID are refused here. REFINE checks the same
		// conditions again before using input.
		if(source.Item.isEmpty() || source.Item.getTangibleData() == null) return false;
		if(source.Item.getTangibleData().refined == string.Empty) return false;
		return true;
	}
	/// <summary>
	/// Editing item slots and resetting messaging system
	/// </summary>
	/// <param name="player">
	/// A <see cref="PlayerEntity"/>
	/// </param>
    public override void OnPlayerExit(PlayerEntity player) {
        if (player != EGame.i.getLocalPlayer()) return;
        UIManager.SendPlaceableMessage(this.placeable, new object[]{ "deactivate" });
    }
	/// <summary>
	/// Basic message system.  Keep in mind messages are sent for each tick in the update loop of the GUI, the GUItoggle is set to false also by default, so running tasks during an update must either call SetToggle, or override the update loop
	/// </summary>
	/// <param name="message">
	/// A <see cref="System.String"/>
	/// </param>
	public override void OnGUIMessage (string message)
	{
		//only listen for data updates	
		switch(message){
			
			case "REFINE":
				//do refine, but only if output is empty
				if(output.isEmpty() && input.isEmpty() == false && input.getTangibleData() != null && input.getTangibleData().refined != string.Empty){
					TangibleData refData = input.getTangibleData();
					string guid = refData.refined;
					int charges = input.Charges;
					// The new item carries the refined GUID and the input's charges. Only the red
					// channel is random; the other channels are at full.
					output.Set(new Item(){
						name = MarkovNameGenerator.Name + " Refined " + input.Name,
						TangibleGUID = guid,
						Charges  = charges,
						color = new Color32((byte)EGame.i.getLocalPlayer().random.Next(0, 0xff), 0xff, 0xff, 0xff)
					}, false);	
					// The input is emptied only after output holds the result, so the item is
					// never in neither slot.
					input.Empty(true);
					gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("55B540C4-70C9-8E57-E60F-3BD6E491B678"),this.placeable.GetPosition());
				}				
				break;
			default:
				//bad messages do nothing		
				break;	
		}
	}
	
	public override void OnPlaced (PlayerEntity placer)
	{		
		// Only the local placer is warned, and only when the data names a power node.
		if(this.placeable.data.powerNodeGUID!=string.Empty && placer == EGame.i.getLocalPlayer())
			BannerTextUIAPI.AddWarningBannerText(this.placeable.data.name + " Needs Power");
	}
}
