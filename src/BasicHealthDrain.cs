/*
 * Status effect that, whenever its timer (built with 1) expires and an owner is present, deals
 * damage of the data's damage type to the owner, with the owner as source, and resets the timer.
 */
using UnityEngine;


[FactoryAttribute("StatusEffects", "BasicHealthDrain")]
public class BasicHealthDrain : StatusEffect
{
    int CurrentStack;
    int PowerPriority;
    Timer time = new Timer(1);

    public BasicHealthDrain()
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

            // The amount is twice the priority taken at setup, so priority 3 deals 6.
            owner.receiveDamage(data.damageType, 2 * PowerPriority, owner);
            time.reset();
        }
    }

	
}
