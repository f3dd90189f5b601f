/*
 * Placeable script for a station that opens the avatar (outfit) UI. Activation and hover text
 * depend on power, and its animation switches between "Use" and "Unpowered". Removal is allowed
 * only for recoverable data. The placer is warned when the station needs power.
 */
using UnityEngine;
using Coherent.UI.Binding;

[Factory("Placeables","OutfitStation")]
public class OutfitStation : PlaceableScript {
	
	public override bool CanActivate()
	{
		return true;
	}
	
	public override void OnActivate(PlayerEntity activator)
	{
		// Without power, activation only shows a warning banner and skips the base activation.
		if (!placeable.IsPowered())
		{
			BannerTextUIAPI.AddCenterBannerText(placeable.data.name + " not powered", "warning");
			return;
		}
		
		base.OnActivate(activator);
		// Every client runs the base activation, but only the activating player's own client opens
		// the UI.
		if(EGame.i.getLocalPlayer() == activator) {
			UIManager.v.TriggerEvent("UIM_AvatarUpdate", "Open");
		}
	}
	
	public override string GetHoverText()
	{
		if (!placeable.IsPowered())
		{
			return placeable.data.name + " (offline)";
		}
		
		return placeable.data.name;
	}
	
	public override bool CanRemove(PlayerEntity remover)
	{
		if(placeable.data.recoverable) {
			return true;
		}
		return false;
	}

	public override void OnVisibleUpdate()
	{
		// Runs on every visible update, so the animation follows power changes right away.
		placeable.currentAnimation = placeable.animations[placeable.IsPowered() ? "Use" : "Unpowered"];
	}
	
	public override void OnPlaced(PlayerEntity placer){
		// Warn the placer 
		if (placeable.data.powerNodeGUID != "" && placer == EGame.i.getLocalPlayer())
		{
			// Shown only when the data names a power node and the placer is the local player.
			BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " requires power.");
		}
	}
}
