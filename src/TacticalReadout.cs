/*
 * Tool component that raises the owner's crit modifier by rank times 1.35, truncated: rank 3 gives
 * 4.05, so 4. Unequipping subtracts the same computed amount, which undoes the equip bonus as long
 * as the rank is unchanged.
 */
using UnityEngine;

[SingletonSet("ToolComponents","TacticalReadout")]
public class TacticalReadout : ToolComponent
{
	public override string[] BlackList
    {
        get
        {
            return new string[] {};
        }
    }

    public override string GetName(int rank)
    {
        return "Tactical Readout";
    }

    public override string GetDescription(int rank)
    {
        return "Increase CritChance by "+ ((int)(rank * 1.35f)).ToString();
    }
    public override void OnUnequipped(ToolComponentData data)
    {
    	PlayerEntity player = (PlayerEntity)data.owner;
    	PlayerAttributes attr = new PlayerAttributes();
    	attr[PlayerAttribute.CritModifier] = (int)(data.rank * 1.35f);
    	player.Stats.attributes.Subtract(attr);

    	base.OnUnequipped(data);
    }
    public override void OnEquipped(ToolComponentData data)
    {
    	PlayerEntity player = (PlayerEntity)data.owner;
    	PlayerAttributes attr = new PlayerAttributes();
    	attr[PlayerAttribute.CritModifier] = (int)(data.rank * 1.35f);
    	player.Stats.attributes.Add(attr);
    }
}
