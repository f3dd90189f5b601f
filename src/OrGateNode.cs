/// <summary>
/// A logic-gate behaviour. Its output, and the node's own powered state, are on whenever InputA or
/// InputB is powered.
/// </summary>
[Factory("PIOSBehaviour", "OrGate")]
public class OrGateNode : PIOSBehaviour {

	private const string INPUT_A = "InputA";
	private const string INPUT_B = "InputB";
	private const string OUTPUT = "Output";

	private PIOSNode node;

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
		// Changes on links other than the two inputs are ignored.
		if(linkNickName != INPUT_A && linkNickName != INPUT_B) {
			return;
		}

		// Both inputs are read again from the node rather than trusting the powered argument, so
		// the result is correct whichever input changed.
		bool outputPowered = node.IsInputPowered(INPUT_A) || node.IsInputPowered(INPUT_B);
		node.SetPoweredOutput(OUTPUT, outputPowered);
		node.SetPowered(outputPowered);
	}
}
