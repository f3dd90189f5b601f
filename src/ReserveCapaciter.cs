/*
 * A tool component that adds energy regeneration while it is equipped: rank times 1.35, truncated.
 * Unequipping subtracts the same amount. For example, rank 3 gives 4.05, which becomes 4.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "ReserveCapaciter")]
public class ReserveCapaciter : ToolComponent
{
    public override string[] BlackList
    {
        get { return new string[] { }; }
    }

    public override string GetName(int rank)
    {
        return "Reserve Capaciter Mark";
    }

    public override string GetDescription(int rank)
    {
        return "+" + (int)((float)rank * 1.35f);
    }

    public override void OnUnequipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;

        PlayerAttributes pa = new PlayerAttributes();
        // This must use the same formula as OnEquipped, so that the subtraction undoes exactly
        // what was added.
        pa[PlayerAttribute.EnergyRegeneration] = (int)((float)data.rank * 1.35f);
        owner.Stats.attributes.Subtract(pa);

        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;

        PlayerAttributes pa = new PlayerAttributes();
        pa[PlayerAttribute.EnergyRegeneration] = (int)((float)data.rank * 1.35f);
        owner.Stats.attributes.Add(pa);
    }
}
