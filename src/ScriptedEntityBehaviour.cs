/*
 * Base class for entity scripts: every hook is an empty virtual method, so a subclass overrides
 * only the events it needs. ScriptedEntity assigns scriptedEntity and calls init when loading
 * settings. It then forwards lifecycle, damage, collision and network calls here after its own
 * handling. Network write and read hooks must be overridden in pairs with matching field order.
 */
using Lidgren.Network;
using UnityEngine;

public class ScriptedEntityBehaviour
{

    /// <summary>
    /// Set by ScriptedEntity.LoadSettings before init is called.
    /// </summary>
    public ScriptedEntity scriptedEntity;

    public virtual void init()
    {

    }

    public virtual void update()
    {

    }

    public virtual void fixedUpdate()
    {

    }

    public virtual void draw()
    {

    }

    public virtual void onKill()
    {

    }

    public virtual void murdered(Entity murderer)
    {

    }

    public virtual void receiveDamage(DamageType damageType, int amount, Entity from)
    {

    }

    public virtual void receiveHeal(int amount, Entity from)
    {

    }

    public virtual void drainEnergy(int amount, Entity from)
    {

    }

    public virtual void chargeEnergy(int amount, Entity from)
    {

    }

    public virtual void collideTerrain(TraceResult trace)
    {

    }

    public virtual void check(Entity other)
    {

    }

    public virtual void collideWith(Entity other, bool xAxis)
    {

    }

    public virtual void drawGizmos()
    {

    }

    public virtual void OnDidExitOwnerRift(Rift rift)
    {

    }

    public virtual void OnRaidCommand(Raid raid, RaidState evt)
    {

    }

    public virtual void OnReceiveMessage(NetIncomingMessage msg)
    {

    }

    public virtual void OnReceiveUpdate(NetIncomingMessage msg)
    {

    }

    public virtual void OnCreateUpdate(NetOutgoingMessage msg)
    {

    }

    public virtual void OnReceiveAdd(NetIncomingMessage msg)
    {

    }

    public virtual void OnCreateAdd(NetOutgoingMessage msg)
    {


    }

    public virtual void OnActivated(PlayerEntity activator)
    {



    }

    public virtual void OnSteeringEvent(SteeringEvent evt)
    {

    }

    /// <summary>
    /// Returning null gives the entity no hover text.
    /// </summary>
    public virtual string GetHoverText()
    {
        return null;
    }
}
