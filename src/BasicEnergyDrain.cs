/*
 * Status effect that, whenever its timer (built with 1) expires and an owner is present, drains
 * energy from the owner, with the owner as source, and resets the timer.
 */
using UnityEngine;

[FactoryAttribute("StatusEffects", "BasicEnergyDrain")]
public class BasicEnergyDrain : StatusEffect
{
    int CurrentStack;
    int PowerPriority;
    Timer time = new Timer(1);

    public BasicEnergyDrain()
    {
    }

    protected override void OnSetup(Entity applier)
    {
        PowerPriority = data.priority;
        base.OnSetup(applier);
    }

    protected override void OnUpdate()
    {
        CurrentStack = GetStacks();

        if (time.expired())
        {
            if (owner == null)
                return;

            // The amount is twice the priority taken at setup, so priority 3 drains 6.
            owner.drainEnergy(2 * PowerPriority, owner);
            time.reset();
        }
    }

}
