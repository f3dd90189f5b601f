/*
 * An entity whose game-specific logic lives in a pluggable ScriptedEntityBehaviour. LoadSettings
 * takes the tangible data and script from ScriptedEntitySettings, links the script back to this
 * entity and calls its init. After that, most lifecycle, network, damage and collision overrides
 * run the base entity's handler first and then forward to the script if one is set. A null script
 * is allowed and leaves the entity with base behaviour only.
 */
using UnityEngine;
using Lidgren.Network;

public class ScriptedEntity : EoSEntity
{

    public TangibleData data;
    public ScriptedEntityBehaviour script;

    public ScriptedEntity(World world, float x, float y, EntitySettings settings) : base(world, x, y, settings)
    {



    }

    public override void LoadSettings(EntitySettings settings)
    {

        base.LoadSettings(settings);

        // The cast throws if settings is another EntitySettings type, so this entity must be
        // created with ScriptedEntitySettings.
        ScriptedEntitySettings scriptedSettings = (ScriptedEntitySettings)settings;

        this.data = scriptedSettings.data;

        this.script = scriptedSettings.script;

        if (this.script != null)
        {

            // The back-reference is set before init so the script can reach its entity during
            // init.
            this.script.scriptedEntity = this;

            this.script.init();

        }

    }

    public override void draw()
    {

        base.draw();

        if (script != null) script.draw();

    }

    public override string GetHoverText()
    {
        // With a script, the hover text comes only from the script; without one it is null, and
        // the base is not consulted.
        if (script != null) return script.GetHoverText();

        return null;
    }

    public override void update()
    {

        base.update();

        if (script != null) script.update();

    }

    public override void fixedUpdate()
    {

        base.fixedUpdate();

        if (script != null) script.fixedUpdate();

    }

    public override void kill()
    {
        // Once _killed is set, both base.kill and the script's onKill are skipped.
        if (_killed)
            return;

        base.kill();

        if (script != null) script.onKill();

    }

    public override void OnSteeringEvent(SteeringEvent evt)
    {
        // Steering events go only to the script; the base handler is not called.
        if (script != null) script.OnSteeringEvent(evt);
    }

    public override void murdered(Entity murderer)
    {

        base.murdered(murderer);

        if (script != null) script.murdered(murderer);

    }

    public override void OnReceiveMessage(NetIncomingMessage msg)
    {

        base.OnReceiveMessage(msg);

        if (script != null) script.OnReceiveMessage(msg);

    }

    /// <summary>
    /// The base reads its fields before the script reads its own; this order must match the write
    /// order in OnCreateUpdate, or the script reads misaligned data.
    /// </summary>
    public override void OnReceiveUpdate(NetIncomingMessage msg)
    {

        base.OnReceiveUpdate(msg);

        if (script != null) script.OnReceiveUpdate(msg);

    }

    public override void OnCreateUpdate(NetOutgoingMessage msg)
    {

        base.OnCreateUpdate(msg);

        if (script != null) script.OnCreateUpdate(msg);

    }

    /// <summary>
    /// Same pairing as updates: the base part comes first, then the script part, matching the order
    /// in OnCreateAdd.
    /// </summary>
    public override void OnReceiveAdd(NetIncomingMessage msg)
    {

        base.OnReceiveAdd(msg);

        if (script != null) script.OnReceiveAdd(msg);

    }

    public override void OnCreateAdd(NetOutgoingMessage msg)
    {

        base.OnCreateAdd(msg);

        if (script != null) script.OnCreateAdd(msg);

    }

    /// <summary>
    /// Stores the seed on the script's entity, normally this instance; without a script the seed is
    /// not stored.
    /// </summary>
    public virtual void SeedSet(int _Seed)
    {
        if (script != null)
        {
            script.scriptedEntity.seed = _Seed;
        }
    }

    public override void drawGizmos()
    {

        base.drawGizmos();

        if (script != null) script.drawGizmos();

    }

    public void OnDidExitOwnerRift(Rift rift)
    {

        if (script != null) script.OnDidExitOwnerRift(rift);

    }

    public void OnRaidCommand(Raid raid, RaidState evt)
    {

        if (script != null) script.OnRaidCommand(raid, evt);

    }

    public override void receiveDamage(DamageType damageType, int amount, Entity from, DamageInfo info = DamageInfo.None, bool send = false)
    {

        // The script hook receives only type, amount and source; info and send go only to the
        // base.
        base.receiveDamage(damageType, amount, from, info, send);

        if (script != null) script.receiveDamage(damageType, amount, from);

    }

    public override void _receiveDamage(DamageType damageType, int amount, Entity from)
    {

        base.receiveDamage(damageType, amount, from, DamageInfo.None, false);

        if (script != null) script.receiveDamage(damageType, amount, from);

    }

    public override void receiveHeal(int amount, Entity from)
    {

        base.receiveHeal(amount, from);

        if (script != null) script.receiveHeal(amount, from);

    }

    public override void drainEnergy(int amount, Entity from)
    {

        base.drainEnergy(amount, from);

        if (script != null) script.drainEnergy(amount, from);

    }

    public override void chargeEnergy(int amount, Entity from)
    {

        base.chargeEnergy(amount, from);

        if (script != null) script.chargeEnergy(amount, from);

    }

    public override void check(Entity other)
    {

        base.check(other);

        if (script != null) script.check(other);

    }

    public override void collideTerrain(TraceResult trace)
    {

        base.collideTerrain(trace);

        if (script != null) script.collideTerrain(trace);

    }

    public override void collideWith(Entity other, bool xAxis)
    {

        base.collideWith(other, xAxis);

        if (script != null) script.collideWith(other, xAxis);

    }

    public override void Activate(PlayerEntity activator)
    {

        base.Activate(activator);

        if (script != null)
        {

            script.OnActivated(activator);

        }

    }

}
