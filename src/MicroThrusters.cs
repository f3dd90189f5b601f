/*
 * Tool component that raises the player's Dodge attribute while it is equipped. The bonus is rank
 * times 1.35 truncated: rank 3 gives 4.05, which becomes 4. The same amount is added on equip and
 * subtracted on unequip.
 */
using UnityEngine;

[SingletonSetAttribute("ToolComponents", "MicroThrusters")]
public class MicroThrusters : ToolComponent
{
    public override string[] BlackList
    {
        get { return new string[] { }; }
    }

    public override string GetName(int rank)
    {
        return "Micro Thrusters";
    }

    public override string GetDescription(int rank)
    {
        // Shows the same truncated number that equip adds.
        return "Provides " + (int)(rank * 1.35f);
    }

    public override void OnUnequipped(ToolComponentData data)
    {
        // The amount is recomputed from the current rank, so it matches what OnEquipped added only
        // if the rank has not changed in between.
        PlayerEntity player = (PlayerEntity)data.owner;
        PlayerAttributes attributes = new PlayerAttributes();
        attributes[PlayerAttribute.Dodge] = (int)(data.rank * 1.35f);
        player.Stats.attributes.Subtract(attributes);
        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity player = (PlayerEntity)data.owner;
        PlayerAttributes attributes = new PlayerAttributes();
        attributes[PlayerAttribute.Dodge] = (int)(data.rank * 1.35f);
        player.Stats.attributes.Add(attributes);
    }
}
