/*
 * Implements a gated NOT node. Input 1 enables it, and when enabled the output and node power are
 * the inverse of input 2.
 */
using UnityEngine;
using LitJson;

[Factory("PIOSBehaviour", "NotGate")]
public class NotGateNode : PIOSBehaviour {

	private PIOSNode node;

	public NotGateNode() {
	}

	public override void OnCreated(PIOSNode node) {
		this.node = node;
	}

	public override void OnLoaded(PIOSNode node) {
		this.node = node;
	}

	public override void OnInputPowerChanged(PIOSNode node, string linkNickName, bool powered) {
		if ( linkNickName != GatePin.Input_1 &&
		    linkNickName != GatePin.Input_2)
			return;

		if (!node.IsInputPowered (GatePin.Input_1)) {
			//turn off forced
			node.SetPoweredOutput (GatePin.Output_1, false);
			node.SetPowered (false);
		} else {
			// For example, input 1 on with input 2 off gives on; input 2 on gives off.
			bool active = !node.IsInputPowered (GatePin.Input_2);
			node.SetPoweredOutput (GatePin.Output_1, active);
			node.SetPowered (active);
		}
	}
}
