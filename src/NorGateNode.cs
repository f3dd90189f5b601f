/*
 * Implements a gated NOR node. Input 1 enables the gate; when enabled, the output and node power
 * are on only when neither input 2 nor input 3 is powered. Changes on other pins are ignored.
 */
using UnityEngine;
using LitJson;

[Factory("PIOSBehaviour", "NorGate")]
public class NorGateNode : PIOSBehaviour {
	private PIOSNode node;

	public NorGateNode() {
	}

	public override void OnCreated(PIOSNode node) {
		this.node = node;
	}

	public override void OnLoaded(PIOSNode node) {
		this.node = node;
	}

	public override void OnInputPowerChanged(PIOSNode node, string linkNickName, bool powered) {
		if (linkNickName != GatePin.Input_1 &&
		    linkNickName != GatePin.Input_2 &&
		    linkNickName != GatePin.Input_3)
			return;

		// With input 1 off, the output is off regardless of inputs 2 and 3.
		if (!node.IsInputPowered (GatePin.Input_1)) {
			//turn off forced
			node.SetPoweredOutput (GatePin.Output_1, false);
			node.SetPowered (false);
		} else {
			//if either of 2&3 is active - set off
			if(node.IsInputPowered(GatePin.Input_2) || node.IsInputPowered(GatePin.Input_3)) {
				node.SetPoweredOutput (GatePin.Output_1, false);
				node.SetPowered (false);
			} else {
				node.SetPoweredOutput (GatePin.Output_1, true);
				node.SetPowered (true);
			}
		}
	}
}
