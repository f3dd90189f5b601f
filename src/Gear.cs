/// <summary>
/// A Sack subtype whose only code passes 14 to the Sack constructor.
/// </summary>
public class Gear : Sack
{
    public Gear() : base(14) { }
}
