/// <summary>
/// A tool component that raises the owner's GravityFactorModifier by (int)(rank * 1.35) while
/// equipped. For example, rank 3 gives 4.05, which becomes 4. OnEquipped and OnUnequipped compute
/// the same value so the subtraction exactly cancels the addition.
/// </summary>
[SingletonSet("ToolComponents", "DensityMagnifier")]
public class DensityMagnifier : ToolComponent
{
    public override string[] BlackList
    {
        get
        {
            // An empty array places no component on the blacklist.
            return new string[] { 
            };
        }
    }

    public override string GetName(int rank)
    {
        return "Density Magnifier";
    }

    public override string GetDescription(int rank)
    {
        // Shows the same truncated value that OnEquipped applies.
        return "Increases gravity by at most " + (int)(rank * 1.35f);
    }

    public override void OnUnequipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;
        var attribs = new PlayerAttributes();
        attribs[PlayerAttribute.GravityFactorModifier] = (int)(data.rank * 1.35f);

        owner.Stats.attributes.Subtract(attribs);
        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;
        var attribs = new PlayerAttributes();

        attribs[PlayerAttribute.GravityFactorModifier] = (int)(data.rank * 1.35f);
        owner.Stats.attributes.Add(attribs);
    }
}
