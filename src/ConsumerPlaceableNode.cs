/// <summary>
/// Acts as a power consumer node that is powered only while all of its inputs are powered, and
/// mirrors that state onto an output when the node has one.
/// </summary>
[FactoryAttribute("PIOSBehaviour", "Consumer")]
public class ConsumerPlaceableNode : PIOSBehaviour
{
    public override void OnCreated(PIOSNode node)
    {
    }

    public override void OnLoaded(PIOSNode node)
    {
    }

    public override void OnInputPowerChanged(PIOSNode node, string linkNickName, bool powered)
    {
        bool power = true;

        if (powered)
        {
            // The changed link is skipped by nickname and its state is taken from powered; with no
            // other inputs the node powers on.
            for (int i = 0; i < node._inputs.Length; i++ )
            {
                if (node._inputs[i].nickName != linkNickName && !node._inputs[i].Powered)
                {
                    power = false;
                    break;
                }
            }
        }
        else
        {
            power = false;
        }

        node.SetPowered(power);
        if (node.HasOutput(f.S.A.jn(-1639526304)))
        {
            node.SetPoweredOutput(f.S.A.jn(-1639526304), power);
        }
    }
}
