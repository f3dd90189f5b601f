/// <summary>
/// Registers an action whose activation does nothing and always reports success.
/// </summary>
[FactoryAttribute("Actions", "MRKitAction")]
public class MRKitAction : Action
{
    public override bool OnActivate()
    {
        return true;
    }
}
