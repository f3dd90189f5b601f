/*
 * Drains the owner's energy and deals health damage to it once per second, in the amounts from
 * EnergyDrainAmount and HealthDrainAmount.
 */
using UnityEngine;

[Factory("StatusEffects", "HealthAndEnergyDrain")]
public class HealthAndEnergyDrain : StatusEffect
{

    private int energyDrain;
    private int healthDrain;

    private Timer time = new Timer(1f);

    protected override void OnSetup(Entity applier)
    {
		energyDrain = data.GetCustomInt("EnergyDrainAmount");
        healthDrain = data.GetCustomInt("HealthDrainAmount");
		base.OnSetup(applier);
    }

    protected override void OnUpdate()
    {
        if (time.expired()) {
			time.reset ();
            if (owner == null) {return;}
			// Zero or negative amounts are skipped.
			if(energyDrain>0)
				owner.drainEnergy(energyDrain, owner);
            if(healthDrain>0)
                owner.receiveDamage(this.data.damageType, healthDrain, owner, DamageInfo.None, true);
        }
    }



}
