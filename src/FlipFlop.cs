/*
 * Toggle logic node. input-one powers the node, and turning input-one off clears the "on" output.
 * Each rising edge on input-two while input-one is powered flips "on".
 */
using UnityEngine;
using Jurassic;

[Factory("PIOSBehaviour", "FlipFlop")]
public class FlipFlop : PIOSBehaviour
{
	
	private PIOSNode node;
	private bool localBit = false;
	
	public override void OnCreated (PIOSNode node)
	{
		this.node = node;
	}
	
	public override void OnLoaded (PIOSNode node)
	{
		this.node = node;
		
		localBit = node.Powered;
	}
	
	public override void OnInputPowerChanged (PIOSNode node, string linkNickName, bool powered)
	{
		if(linkNickName == "input-one")
		{
			node.SetPowered(powered);
			
			if(powered == false)
			{
				node.SetPoweredOutput("on", false);
			}
		}
		
		if(linkNickName == "input-two")
		{
			// Only powered=true acts, so falling edges are ignored; with "on" off, two pulses on
			// input-two turn it on and then off again.
			if(powered == true)
			{
				if(node.IsInputPowered("input-one") == true)
				{
					bool poweredOut = node.IsOutputPowered("on");
					
					node.SetPoweredOutput("on", !poweredOut);
				}
			}
		}
	}
}
