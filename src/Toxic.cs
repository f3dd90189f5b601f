/// <summary>
/// A tool component that, when equipped, adds rank * 1.35 truncated to an int to the tool's toxic
/// slot in its damage table.
/// </summary>
[SingletonSet("ToolComponents", "Toxic")]
public class Toxic : ToolComponent
{
    public override string[] BlackList { get { return new string[] { }; } }
    public override string GetName(int rank)
    {
        return "Toxic";
    }
    public override string GetDescription(int rank)
    {
        return "Add " + (int)(rank * 1.35f) + " damage On Hit";
    }

    public override void OnEquipped(ToolComponentData data)
    {
        ComponentPower = 1 * data.rank;
        ComponentSound = "dortario_toxic";
        // Example: rank 3 gives 4.05, cast to 4, and the description shows the same value. The
        // ComponentPower and ComponentSound set above are left for the base class to use.
        data.tool.DamageByType[(int)DamageType.Toxic] += (int)(data.rank * 1.35f); 
    }
    public override void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target)
    {
        
    }
    public override void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result)
    {
        base.OnCollideTerrain(data, projectile, result);
    }
}
