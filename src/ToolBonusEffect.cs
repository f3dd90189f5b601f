/*
 * Turns a tool into a hold-to-use effect. OnEquip reads the effect id, energy cost and drain
 * interval from the item's custom data, sets up the renderer, then calls the base. For the local
 * player only, OnUpdate applies the effect and drains energy each time the timer expires while the
 * left trigger is held. Releasing the trigger, reaching zero energy or unequipping removes the
 * effect.
 */
using UnityEngine;

[FactoryAttribute("Tools", "ToolBonusEffect")]
public class ToolBonusEffect : Tool {

    string effectId = string.Empty;
    int energyCost = 5;
    Timer energyConsumeTimer = new Timer(1);

    public ToolBonusEffect() : base() { }

    public override void OnEquip() {

        
        data.customData.getString("EFFECT", out effectId, string.Empty);
        data.customData.getInt("ENERGYCOST", out energyCost, 5);

        float drainRate;
        data.customData.getFloat("ENERGY_DRAIN_RATE", out drainRate, 1);
        energyConsumeTimer.set(drainRate);

        toolRenderer.offset = new Vector2(data.toolOffset.x, data.toolOffset.y);
        toolRenderer.muzzle = new Vector2(data.toolMuzzle.x, data.toolMuzzle.y);
        toolRenderer.pivot = new Vector2(data.toolPivot.x, data.toolPivot.y);
        toolRenderer.setToolPart(ToolPart.Frame, "Tangibles/Items/" + data.sprite);

        base.OnEquip();
    }

    public override void OnUnequip() {
        if (effectId != string.Empty) {
            owner.RemoveEffect(effectId);
        }
        base.OnUnequip();
    }

    public override void OnUpdate() {
        if (owner.EOSWorld == null) {
            return;
        }

        if (EGame.i.getLocalPlayer() != owner) {
            return;
        }

        if (owner.LeftTriggerDown) {
            // Energy is drained once per timer period, not once per frame. The timer resets before
            // the effect is applied, so the next charge waits a full period.
            if (energyConsumeTimer.expired()) {
                energyConsumeTimer.reset();
                if (effectId != string.Empty) {
                    owner.ApplyEffect(effectId, owner);
                    owner.drainEnergy(energyCost, owner);
                    if (owner.energy == 0) {
                        owner.RemoveEffect(effectId);
                    }
                }
            }
        } else {
            if (effectId != string.Empty) {
                owner.RemoveEffect(effectId);
            }
        }
    }

}
