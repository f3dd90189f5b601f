/*
 * On activation, the server applies the status effect named by the action's "effect" field to the
 * owner, then defers to the base activation.
 */
using UnityEngine;

[Factory("Actions", "PowerUpAction")]
public class PowerUpAction : Action {

    private string effectGUID = string.Empty;

	public override bool OnActivate() {

        actionData.customData.getString("effect", out effectGUID, string.Empty);


        if (!gc.net.IsClient) {

            if (effectGUID != "") {

                owner.statusEffects.ApplyEffect(effectGUID, owner, null);

            }


        }


		return base.OnActivate();
	}

}
