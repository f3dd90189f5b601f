/*
 * A timed action that repeatedly pushes nearby enemy creatures away from its owner. OnActivate
 * reads the range, push time, push force and duration from custom data, with defaults. OnUpdate
 * ends the action when the duration runs out. Only on a non-client does it, every half second,
 * apply knockback along the direction from the owner to each enemy creature.
 */
using System;
using UnityEngine;

[Factory("Actions", "RepulsorAction")]
public class RepulsorAction : Action
{
    int repulsorRange;

    Entity[] nearEntities = new Entity[16];
    float repulsorTime = 0.5f;
    float repulsorForce = 500f;
    Timer repulseDuration = new Timer(0);
    Timer pulse = new Timer(0.5);

    public override bool OnActivate()
    {
        // Defaults: range 20, push time 0.25, force 500 and duration 5.
        actionData.customData.getInt("range", out repulsorRange, 20);
        actionData.customData.getFloat("repulseTime", out repulsorTime, 0.25f);
        actionData.customData.getFloat("repulseForce", out repulsorForce, 500);

        float duration;
        actionData.customData.getFloat("duration", out duration, 5);

        repulseDuration.set(duration);
        return base.OnActivate();
    }

    public override void OnUpdate()
    {
        // The expiry only clears the flag; the rest of this update still runs.
        if (repulseDuration.expired())
            activated = false;

        if (!gc.net.IsClient)
        {
            if (!pulse.expired())
                return;

            pulse.reset();

            // Up to 16 entities within range are examined; a null entry ends the list.
            owner.EOSWorld.getEntitiesInRange(owner.pos, repulsorRange, null, ref nearEntities);
            for (int i = 0; i < nearEntities.Length; i++)
            {
                if (nearEntities[i] == null)
                    break;
                if (nearEntities[i].entityTypeID == EntityType.Creature && nearEntities[i].factionID == Faction.Enemy)
                    ((Creature)nearEntities[i]).Knockback(repulsorTime, repulsorForce * (nearEntities[i].pos - owner.pos).normalized);
            }
        }
    }
}
