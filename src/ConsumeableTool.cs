/*
 * Drives an equipped consumable or schematic item: equipping sets up the hand sprite and reads the
 * item's consume settings, and each update fires the item while the local player holds the left
 * trigger. localConsumableTimer paces activations, so a held trigger repeats only after each wait
 * expires.
 */
using UnityEngine;

[FactoryAttribute("Tools", "consumable")]
public class ConsumeableTool : Tool
{
    private ConsumableType consumeableType = ConsumableType.NONE;
    private bool consuming = false;

    protected Timer consumeTimer = new Timer(0.0f);
    private Timer localConsumableTimer = new Timer(0.5f);
    private AnimationEffect timerSFX = null;

    private ConsumableData consumeableData = null;
    private SchematicData schemData = null;
    private float consumeTime;

    public ConsumeableTool()
    {
    }

    public override void OnEquip()
    {
        // These renderer defaults apply to any held type; the two type checks below then override
        // them for consumables and schematics.
        TangibleData holdItem = this.data;
        this.toolRenderer.setDetail(f.S.A.jn(-1639526374) + holdItem.icon);
        this.toolRenderer.offset = new Vector2(-0.4f, -0.8f);
        this.toolRenderer.pivot = Vector2.zero;
        this.toolRenderer.detailPivot = Vector2.zero;

        if (holdItem.type == f.S.A.jn(-1639526385))
        {
            consumeableData = (ConsumableData)this.data;
            this.toolRenderer.offset = new Vector2(-0.4f, -0.8f);
            this.toolRenderer.pivot = Vector2.zero;
            this.toolRenderer.detailPivot = Vector2.zero;
            consumeTime = consumeableData.consumeTime;
            consumeableType = consumeableData.MyConsumableType;
        }

        if (holdItem.type == f.S.A.jn(-1639526276))
        {
            schemData = (SchematicData)this.data;
            this.toolRenderer.offset = new Vector2(-0.3f, -0.8f);
            this.toolRenderer.pivot = Vector2.zero;
            this.toolRenderer.detailPivot = Vector2.zero;
            // Schematics get a fixed one-second time and the SCHEM type instead of values from
            // item data.
            consumeTime = 1.0f;
            consumeableType = ConsumableType.SCHEM;
        }

        // Arming the timer on equip means no activation can happen until half a second has passed.
        this.localConsumableTimer.set(0.5f);
    }

    public override void OnUnequip()
    {
        this.toolRenderer.clear();
    }

    public override void OnUpdate()
    {
        if (!this.localConsumableTimer.expired())
            return;

        if (EGame.i.getLocalPlayer() != null && EGame.i.getLocalPlayer().LeftTriggerDown)
        {
            // The wait is re-armed before activating, so the next repeat comes consumeTime seconds
            // later; items with no ConsumableData, such as schematics, fall back to 0.5 seconds.
            if (consumeableData != null)
            {
                this.localConsumableTimer.set(consumeableData.consumeTime);
                // Research consumables go through TangibleData.OnActivateItem and return early,
                // skipping the ItemSlot activation every other item uses.
                if (consumeableData.MyConsumableType == ConsumableType.RESEARCH)
                {
                    TangibleData.OnActivateItem(this.item, this.owner as PlayerEntity);
                    return;
                }
            }
            else
            {
                localConsumableTimer.set(0.5f);
            }

            ItemSlot.DoItemActivation(this.item, this.owner as PlayerEntity);
        }
    }
}
