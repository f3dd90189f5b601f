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
		if ( linkNickName != LKK.Input_1 &&
		    linkNickName != LKK.Input_2)
			return;

		if (!node.IsInputPowered (LKK.Input_1)) {
			//turn off forced
			node.SetPoweredOutput (LKK.Output_1, false);
			node.SetPowered (false);
		} else {
			bool active = !node.IsInputPowered (LKK.Input_2);
			node.SetPoweredOutput (LKK.Output_1, active);
			node.SetPowered (active);
		}
	}
}
