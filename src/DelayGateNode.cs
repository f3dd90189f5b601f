/// <summary>
/// Stores the PIOSNode passed to both OnCreated and OnLoaded.
/// </summary>
[FactoryAttribute("PIOSBehaviour", "DelayGate")]
public class DelayGateNode : PIOSBehaviour
{
    PIOSNode node;

    public override void OnCreated(PIOSNode node)
    {
        this.node = node;
    }

    public override void OnLoaded(PIOSNode node)
    {
        this.node = node;
    }
}
