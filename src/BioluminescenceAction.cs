/*
 * Toggled action that shows a looping glow animation on its owner and charges 10 energy every half
 * second while it is active. OnActivate adds the effect and restarts the cost timer, so the first
 * charge comes half a second later. OnUpdate deactivates the action once energy is below 10, and
 * OnDeactivate marks the effect done.
 */
using UnityEngine;

using System;
using System.Linq;

[Factory("Actions", "BioluminescenceAction")]
public class BioluminescenceAction : Action
{
    AnimationEffect effect = null;
    /// <summary>
    /// Half-second interval between energy charges.
    /// </summary>
    Timer costTick = new Timer(0.5f);

    public BioluminescenceAction()
    {

    }

    public override bool OnActivate()
    {
        effect = new AnimationEffect(0.75f, 1, f.S.A.jn(-1639515532), 128, 128, 0.11f, new int[]{0,1,2,3,4,5}, true);
        // The effect is kept in a field so that OnDeactivate can end it.
        owner.effects.addEffect(EffectDepth.First, effect);

        // reset our timer
        this.costTick.reset();
        return true;
    }

    public override void OnDeactivate()
    {
        if (effect != null)
            effect.done = true;
    }

    public override void OnUpdate()
    {
        if (!this.activated)
            return;

        if (costTick.expired())
        {
            // The check comes before draining: with 9 energy the action switches itself off
            // instead of charging.
            if (this.owner.energy < 10)
            {
                this.Deactivate();
                return;
            }
            this.owner.drainEnergy(10, owner);

            this.costTick.reset();
        }

    }

}
