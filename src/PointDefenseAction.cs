/*
 * While active, and only when not a client, scans up to five entities around its owner each time
 * its timer expires and strikes the first enemy-faction creature that is not docile and has a
 * clear line from the owner's centre. A strike starts the owner's point-defense laser (also sent
 * over the network on the server), deals kinetic damage credited to the owner and drains the
 * owner's energy. Damage, energy cost, range and effect name come from the action's custom data at
 * activation, defaulting to 10, 25, 10 and "LASER.DEFENSE".
 */
using UnityEngine;
/// <summary>
/// Shoots Spitters :P
/// </summary>
[Factory("Actions", "PointDefenseAction")]

public class PointDefenseAction : Action
{
    int pointDamage;
    int energyCost;
    float pointRange = 10;
    string laserFX = string.Empty;
    Laser pdsLaser;

    /// <summary>
    /// Starts at 0 so the first update can scan; each scan rearms it with 2, hit or miss.
    /// </summary>
    Timer pointDefenseTimer = new Timer(0);

    //Timer for how long the system will stay visable.
    Timer showBeamTimer = new Timer(0.5);
    public override bool OnActivate()
    {
        actionData.customData.getInt("JOINED_DAMAGE", out pointDamage, 10);
        actionData.customData.getInt("JOINED_ENERGY", out energyCost, 25);
        actionData.customData.getFloat("JOINED_RANGE", out pointRange, 10);
        if (!actionData.customData.getString("JOINED_FX", out laserFX))
        {
            laserFX = "LASER.DEFENSE";
        }
        // Registers the laser effect on the owner before any update tries to fire it.
        owner.SetPointDefenseLaser(laserFX);
        return base.OnActivate();
    }


    public override void OnDeactivate()
    {
        base.OnDeactivate();
    }
    public override void OnUpdate()
    {
        if (gc.net.IsClient)
        {
            return;
        }
        if (pointDefenseTimer.expired())
        {
            // A fixed buffer of five; entities beyond five in range are never considered.
            Entity[] entities = new Entity[5];
            owner.currentWorld.getEntitiesInRange(owner.pos, pointRange, null, ref entities);
            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i] == null)
                {
                    // The buffer fills from the start, so the first null ends the list.
                    break;
                }
                //Is a creature please continue,
                if (entities[i].entityTypeID == (uint)EntityType.Creature && entities[i].factionID == (byte)Faction.Enemy)
               {

                    //Do we have line of site?
                    if (!GetLineOfSight(owner.pos + 0.5f * owner.size, entities[i].pos + 0.5f * entities[i].size))
                    {
                        continue;
                    }
                    //Is the Spitter Nervous?
                    var spitter = (Creature)entities[i];
                    // Docile creatures are passed over even with line of sight.
                    if (((CreatureData)spitter.data).docile)
                    {
                        continue;
                    }
                    // The same target position and 0.25 value go to the local laser and the
                    // network copy.
                    owner.StartPointDefenseLaser(entities[i].pos, 0.25f);
                    if (gc.net.IsServer)
                    {
                        owner.Network.StartPointDefenseLaser(entities[i].pos, 0.25f);
                    }
                  
                    spitter.receiveDamage(DamageType.Kinetic, pointDamage, this.owner, DamageInfo.None, true);
                    // Energy is drained per strike, after the damage.
                    owner.drainEnergy(energyCost, owner);
                    showBeamTimer.reset();
                    // Stops after the first valid target, so each scan strikes at most one
                    // creature.
                    break;

                }
            }

            pointDefenseTimer.set(2);
        }
    }
    /// <summary>
    /// True only when raycastCollision reports no hit for the start point and the direction end −
    /// start; the callers pass the centres of both bodies (pos plus half size).
    /// </summary>
    public bool GetLineOfSight(Vector2 start, Vector2 end)
    {

        var direction = end - start;
        var distance = 0.0f;
        Point hitPoint;
        if (owner.EOSWorld.collisionMap.raycastCollision(start.x, start.y, direction.x, direction.y, out distance, out hitPoint))
        {
            return false;
        }
        return true;
    }
}
