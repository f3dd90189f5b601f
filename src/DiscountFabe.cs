/*
 * Shows a six-frame animation and plays a one-shot sound around the owner while the action is
 * active. OnActivate starts both, OnUpdate keeps the animation centred on the owner each tick, and
 * OnDeactivate and OnUnequip both hide the animation and drop the references.
 */
using System;
using UnityEngine;


[Factory("Actions", "DiscountFabe")]
public class DiscountFabe : Action
{
    int pointDamage;
    int energyCost;

    private Timer pointDefenseTimer = new Timer(0.0);

    private ParticleEmitterData pData;
    private EParticleEmitter layerOne;
    private AnimationEffect discounts;
    private SoundInstance glorySound;
    public override bool OnActivate()
    {
        SoundData sFBData = EGame.i.getDatabase().getTangible<SoundData>("DiscountFabeGlory");
        glorySound = gc.system.sound.Play(sFBData, owner.pos);
        glorySound.loop = false;
        // Plays frames 0 to 5 of 128x128 cells at 0.11 per frame, and the effect is added at the
        // Last depth.
        discounts = new AnimationEffect(owner.pos.x, owner.pos.y, "DiscountFabe", 128, 128, 0.11f, new int[] { 0, 1, 2, 3, 4, 5 }, true);
        owner.currentWorld.spriteEffects.addEffect(EffectDepth.Last, discounts);
        discounts.visible = true;

        return base.OnActivate();

    }

    public override void OnDeactivate()
    {
        if (discounts != null)
        {
            discounts.visible = false;
            discounts = null;

        }
        if (glorySound != null)
        {
            glorySound = null;
        }
        base.OnDeactivate();
    }

    public override void OnUpdate()
    {
        if (discounts != null)
        {
            // pos plus half of size gives the owner's centre; for example, pos (10,4) and size
            // (2,4) give (11,6).
            discounts.pos = owner.pos + (owner.size / 2);
        }
        if (gc.net.IsClient)
            return;
    }

    public override void OnUnequip()
    {
        if (discounts != null)
        {
            discounts.visible = false;
            discounts = null;

        }

        if (glorySound != null)
        {
            glorySound = null;
        }

        base.OnUnequip();
    }
}
