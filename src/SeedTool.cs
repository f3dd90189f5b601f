/*
 * Equippable tool that sets its rendered detail sprite from the item's icon when equipped and
 * clears the renderer when unequipped.
 */
using Lidgren.Network;
using System;
using UnityEngine;

[Factory("Tools", "SeedTool")]
public class SeedTool : Tool
{

    private Timer fireRate = new Timer(0.5f);

    public override void OnEquip()
    {

        TangibleData toolData = this.data;

        // An empty icon falls back to a fixed side sprite; both paths resolve under Sprites/.
        if (toolData.icon != String.Empty)
        {

            this.toolRenderer.setDetail("Sprites/" + toolData.icon);

        }
        else
        {

            this.toolRenderer.setDetail("Sprites/sld_paintgun_side_tools");

        }

        // The offset and zero pivots place the detail sprite relative to the owner.
        this.toolRenderer.offset = new Vector2(-0.4f, -0.8f);
        this.toolRenderer.pivot = Vector2.zero;
        this.toolRenderer.detailPivot = Vector2.zero;

    }

    public override void OnUpdate()
    {
        if (owner.LeftTriggerDown && fireRate.expired())
        {

        }

    }

    public override void OnUnequip()
    {

        this.toolRenderer.clear();

    }

}
