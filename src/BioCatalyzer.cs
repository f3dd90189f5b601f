/*
 * Tool component that adds health regeneration to the owning player while it is equipped.
 * OnEquipped adds rank times 1.35, truncated to an int, and OnUnequipped subtracts the same
 * amount. Rank 3 gives 4 both ways, so equipping and unequipping cancel out as long as the rank
 * does not change in between.
 */
#region Using Statements

using Color = UnityEngine.Color;
using IO = System.IO;
using UnityEngine;
using Jurassic;
using Jurassic.Library;
using LitJson;

#endregion Using Statements

[SingletonSet("ToolComponents", "BioCatalyzer")]
public class BioCatalyzer : ToolComponent
{
    public BioCatalyzer()
    {
    }

    /// <summary>
    /// Returns a new empty array on each call.
    /// </summary>
    public override string[] BlackList
    {
        get
        {
            string[] comps = {};
            return comps;
        }
    }

    public override string GetName(int rank)
    {
        return f.S.A.jn(-1639515585);
    }

    public override string GetDescription(int rank)
    {
        // The description appends the same truncated bonus that OnEquipped applies.
        return f.S.A.jn(-1639515605) + (int)(rank * 1.35f);
    }

    public override void OnUnequipped(ToolComponentData data)
    {
        // The cast expects the owner to be a PlayerEntity.
        PlayerEntity player = (PlayerEntity)data.owner;

        PlayerAttributes attrs = new PlayerAttributes();
        attrs[PlayerAttribute.HealthRegeneration] = (int)(data.rank * 1.35f);
        player.Stats.attributes.Subtract(attrs);

        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity player = (PlayerEntity)data.owner;

        PlayerAttributes attrs = new PlayerAttributes();
        attrs[PlayerAttribute.HealthRegeneration] = (int)(data.rank * 1.35f);
        player.Stats.attributes.Add(attrs);
    }
}
