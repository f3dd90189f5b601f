/*
 * Lets the player absorb damage with energy while active, at the cost of halving-point-five lower
 * energy regeneration, and reverses the regeneration change on deactivation.
 */
using UnityEngine;

/// <summary>
/// THIS DRAINS SLOWLY ENERGY AND ABSORBS DAMAGE IN THE PLAYER
/// </summary>
[Factory("Actions", "EnergyShieldAction")]
public class EnergyShieldAction : Action
{
    PlayerAttributes playerAttributes;
    AnimationEffect shieldFX;

    public EnergyShieldAction()
        : base()
    {
        playerAttributes = new PlayerAttributes();
    }

    public override bool OnActivate()
    {
        shieldFX = new AnimationEffect(0.75f, 1, "Effects.Effects.EMPSpriteSheet", 128, 128, 0.08f, new int[] { 0, 1, 2, 3, 4, 5 },true);
        owner.effects.addEffect(EffectDepth.Last, shieldFX);
        owner.Stats.attributes.AddModifier(PlayerAttribute.EnergyRegeneration, -0.5f);
        return true;
    }

    public override void OnDeactivate()
    {
        if(shieldFX != null)
            shieldFX.done = true;

        owner.Stats.attributes.AddModifier(PlayerAttribute.EnergyRegeneration, 0.5f);
    }

    public override void OnUpdate()
    {
        if (!activated)
            return;
    }

    public override int OnOwnerDamaged(int damage)
    {
        if (!activated)
            return damage;

        // With no energy, the shield deactivates and passes full damage. Otherwise energy absorbs
        // damage one for one: 30 damage against 20 energy drains 20, deactivates and returns 10,
        // while 10 damage against 20 energy drains 10 and returns 0.
        if (owner.energy == 0)
        {
            Deactivate();
            return damage;
        }

        if (damage > owner.energy)
        {
            int drain = owner.energy;
            owner.drainEnergy(drain, owner);
            damage -= drain;

            Deactivate();
        }
        else
        {
            owner.drainEnergy(damage, owner);
            damage = 0;
        }
        
        return damage;
    }
}
