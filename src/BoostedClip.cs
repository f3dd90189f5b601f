/*
 * Tool component that raises the tool's clip size on equip by rank × 1.35, truncated; for example,
 * rank 3 adds 4. The description shows the same figure.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "BoostedClip")]
public class BoostedClip : ToolComponent
{
    public override string[] BlackList
    {
        get
        {
            //leave this empty to allow this to only boost against stats
            return new string[] { };
        }
    }

    public override string GetName(int rank)
    {
        return "Boosted Clip";
    }

    public override string GetDescription(int rank)
    {
        string description =
               "Contains maximum nitroglycerine for desperate moments:\n"
            + "Change ammo amount: " + (int)(rank * 1.35f);
        return description;
    }

    public override void OnUnequipped(ToolComponentData data)
    {
        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        // Truncated like the description, so rank 1 adds 1 and rank 2 adds 2 (2.7 becomes 2).
        data.tool.stats.clipSize += (int)(data.rank * 1.35);
        base.OnEquipped(data);
    }

}
