/// <summary>
/// Power-node behaviour that, while TRUE is powered, turns OUT and the node on when ONE and TWO
/// have the same state, and off otherwise.
/// </summary>
[Factory("PIOSBehaviour", "XnorGate")]
public class XnorGateNode : PIOSBehaviour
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

    public override void OnInputPowerChanged(PIOSNode node, string linkNickName, bool powered)
    {
        // Changes on any other link are ignored.
        if (linkNickName != "TWO" && linkNickName != "ONE" && linkNickName != "TRUE")
            return;

        // Without TRUE powered, the node is forced off whatever ONE and TWO are.
        if (!node.IsInputPowered("TRUE"))
        {
            node.SetPoweredOutput("OUT", false);
            node.SetPowered(false);
            return;
        }

        // Both powered or both unpowered turn OUT on; e.g. ONE off and TWO off gives false ==
        // false.
        if (node.IsInputPowered("ONE") == node.IsInputPowered("TWO"))
        {
            node.SetPoweredOutput("OUT", true);
            node.SetPowered(true);
        }
        else
        {
            node.SetPoweredOutput("OUT", false);
            node.SetPowered(false);
        }
    }
}
