/*
 * Base class for equippable tools: Equip stores the owner, the item, the data and the owner's tool
 * renderer before calling OnEquip, so overrides can use them. The other virtual hooks are empty
 * defaults for subclasses to fill in.
 */
using UnityEngine;

public class Tool {
    protected Humanoid owner;
    protected ToolRenderer toolRenderer;
    public ToolData data;
    protected Item item;

    public Tool() {
    }

    public void Equip(Humanoid owner, Item item, ToolData data) {
        this.owner = owner;
        this.data = data;
        this.item = item;
        this.toolRenderer = owner.getToolRenderer();
        OnEquip();
    }
    /// <summary>
    /// Only calls OnUnequip; the stored owner, item and data stay assigned.
    /// </summary>
    public void Unequip() {
        OnUnequip();
    }


    public virtual void OnEquip() {
    }

    public virtual void OnUnequip() {
    }

    public virtual void OnUpdate() {
    }

    public virtual void OnDraw() {
    }

    public virtual void OnMouseDown() {
    }

    public virtual void OnMouseUp() {
    }

    public virtual void OnReload() {
    }

    /// <summary>
    /// Requires the owner to be a PlayerEntity; for any other Humanoid the cast yields null.
    /// </summary>
    public void SendMessage(Lidgren.Network.NetOutgoingMessage msg) {
        (this.owner as PlayerEntity).Network.SendToolMessage(msg);
    }

    public virtual void OnReceiveMessage(Lidgren.Network.NetIncomingMessage msg) {
    }

    public virtual void OnExit() {
    }

    public string[] GetMetaStats() {
        return this.data.requiredMetaStats;
    }

    public virtual void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target) {

    }
}
