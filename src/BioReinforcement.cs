/*
 * Tool component that raises the owning player's MaxHealth while it is equipped. The amount is
 * rank times 1.35, truncated to an int, so rank 5 gives 6, and OnUnequipped subtracts exactly what
 * OnEquipped added for the same rank.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "BioReinforcement")]
public class BioReinforcement : ToolComponent
{
    public BioReinforcement()
    {
    }

    public override string[] BlackList
    {
        get
        {
            // Returns a new empty array on each call.
            string[] comps = { };
            return comps;
        }
    }

    public override string GetName(int rank)
    {
        return f.S.A.jn(-1639515553);
    }

    public override string GetDescription(int rank)
    {
        // The description shows the same truncated value that is added and removed.
        return f.S.A.jn(-1639515465) + (int)(rank * 1.35f);
    }

    public override void OnUnequipped(ToolComponentData data)
    {
        // The cast expects the owner to be a PlayerEntity.
        PlayerEntity player = (PlayerEntity)data.owner;

        PlayerAttributes attrs = new PlayerAttributes();
        attrs[PlayerAttribute.MaxHealth] = (int)(data.rank * 1.35f);
        player.Stats.attributes.Subtract(attrs);

        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity player = (PlayerEntity)data.owner;

        PlayerAttributes attrs = new PlayerAttributes();
        attrs[PlayerAttribute.MaxHealth] = (int)(data.rank * 1.35f);
        player.Stats.attributes.Add(attrs);
    }
}
