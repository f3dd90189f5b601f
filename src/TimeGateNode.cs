/// <summary>
/// Gated toggle: while Input1 is powered, each powered signal arriving on Input2 flips Output and
/// the node's own powered state, and Output is forced off whenever Input1 is found unpowered.
/// </summary>
[Factory("PIOSBehaviour", "TimeGate")]
public class TimeGateNode : PIOSBehaviour {
    PIOSNode node;

    public TimeGateNode() {
    }

    public override void OnCreated(PIOSNode node) {
        this.node = node;
    }
    public override void OnLoaded(PIOSNode node) {
        this.node = node;
    }

    public override void OnUpdate(PIOSNode node, string linkNickName, bool powered)
    {
        if ((linkNickName != "Input1") && (linkNickName != "Input2"))
            return;

        var alreadyPowered = node.IsOutputPowered("Output");

        if (!node.IsInputPowered("Input1"))
        {
            node.SetPoweredOutput("Output", false);
            return;
        }

        // An Input1 event or an unpowered Input2 event leaves Output unchanged here.
        if (powered && linkNickName == "Input2")
        {
            node.SetPoweredOutput("Output", !alreadyPowered);
            node.SetPowered(!alreadyPowered);

            PIOSAPI.QueuePlaceableNodeUpdate();
        }
    }
}
