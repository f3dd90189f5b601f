/// <summary>
/// A PIOS logic node that acts as a three-input AND. Whenever In1, In2 or Enabled changes, Out1,
/// Out2, Out3 and the node's own power are set true if all three inputs are powered, else false.
/// </summary>
[Factory("PIOSBehaviour", "SmallRelay")]
public class SmallRelay : PIOSBehaviour
{
    private PIOSNode node;
    bool localBit;
    public override void OnCreated(PIOSNode node)
    {
        this.node = node;

    }

    public override void OnLoaded(PIOSNode node)     
    {
        this.node = node;
        localBit = node.Powered;
    }

    public override void OnInputPowerChanged(PIOSNode node, string linkNickName, bool powered)
    {
        if (linkNickName != "In1" && linkNickName != "In2" && linkNickName != "Enabled")
            return;

        bool val = false;
        if (node.IsInputPowered("In1") && node.IsInputPowered("In2") && node.IsInputPowered("Enabled")) val = true;

        node.SetPoweredOutput("Out1", val);
        node.SetPoweredOutput("Out2", val);
        node.SetPoweredOutput("Out3", val);
        node.SetPowered(val);
    }
}
