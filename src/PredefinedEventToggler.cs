/*
 * Shows the placeable's off animation when initialised and switches to on when a predefined event
 * activates it.
 */
using UnityEngine;

[FactoryAttribute("Placeables", "PredefinedEventToggler")]
public class PredefinedEventToggler : PlaceableScript {

	public PredefinedEventToggler () : base () {
		// do nothing
	}

	public override void OnInit () {
		placeable.currentAnimation = placeable.animations ["off"];
	}

	public override void OnPredefinedEventActivate (PredefinedEvent evt) {
		placeable.currentAnimation = placeable.animations ["on"];
	}
}
