/*
 * Heals the user and every player in range, at an energy cost. The drain, heal and range amounts
 * come from the action's custom data, with defaults of 50, 100 and 15. A client only checks that
 * there is enough energy; otherwise the drain and heals are applied here.
 */
using System;

[Factory("Actions", "MedKitAction")]
public class MedKitAction : Action
{
    public override bool OnActivate()
	{
		int drainAmount = 0;
        int healAmount = 0;
		int range = 0;

		this.actionData.customData.getInt("energyDrainAmount", out drainAmount, 50);
        this.actionData.customData.getInt("healAmount", out healAmount, 100);
        this.actionData.customData.getInt("range", out range, 15);

		// Fails without spending anything when the owner cannot pay the full drain.
		if (owner.energy < drainAmount)
			return false;

		// Clients report success after the energy check and apply no effect themselves.
		if (gc.net.IsClient)
			return true;

        owner.drainEnergy(drainAmount, owner);
		owner.receiveHeal(healAmount, owner);

        // The range query fills at most 16 entries, and the first null ends the scan.
        Entity[] entities = new Entity[16];
        owner.EOSWorld.getEntitiesInRange(owner.pos, range, null, ref entities);
		for (int i = 0; i < entities.Length; i++)
		{
            if (entities[i] == null) { break; }
            if (entities[i].entityTypeID == EntityType.Player)
            {
                // A server sends the heal to each player; otherwise the heal is applied directly.
                if (gc.net.IsServer)
                {
                    (entities[i] as PlayerEntity).sendReceiveHeal(healAmount, owner);
                }
                else
                {
                    (entities[i] as PlayerEntity).receiveHeal(healAmount, owner);
                }
            }
        }
        return base.OnActivate();
	}
}
