/*
 * Puzzle node that powers its output, and itself, only while both input_a and input_b are powered.
 * It re-checks the state whenever either of those inputs changes.
 */
using UnityEngine;

namespace Factories
{
	[Factory("PIOSBehaviour", "AndGate")]
	public class AndGateNode : PIOSBehaviour
	{
		// PIOSNode
		private PIOSNode node;

		// Create the andGate node
		public AndGateNode () {}

		public override void OnCreated (PIOSNode node)
		{
			// The node is kept on both creation and load, so a reloaded node is tracked the same
			// way as a new one.
			this.node = node;
		}

		public override void OnLoaded (PIOSNode node)
		{
			this.node = node;
		}

		public override void OnInputPowerChanged (PIOSNode node, string linkNickName, bool powered)
		{
			// Only bother if its an input we care about
			if(linkNickName != Strings.Puzzle.input_a &&
				linkNickName != Strings.Puzzle.input_b)
				return;

			if(node.IsInputPowered (Strings.Puzzle.input_a) && 
				node.IsInputPowered (Strings.Puzzle.input_b)) {
                node.SetPoweredOutput(Strings.Puzzle.output, true);
                node.SetPowered(true);
			} else {
				node.SetPoweredOutput(Strings.Puzzle.output, false);
				node.SetPowered(false);
			}
		}
	}
}
