/*
 * Heals the owner by 1 every second, credited to the owner itself.
 */
using UnityEngine;

[Factory("StatusEffects", "HOT")]
public class HealOverTimeEffect : StatusEffect
{

    private Timer time = new Timer(1f);

    protected override void OnUpdate()
    {
        if (time.expired()) {
            owner.receiveHeal(1, owner);
            
			time.reset();
        }
    }


}
