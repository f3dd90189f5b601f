/*
 * Provides a serializable two-float copy of a Vector2 and a placeable switch. Activating the
 * placeable plays its sound and calls Toggle on the SwitchNode attached as its PIOS script, which
 * swaps power between two outputs while its "In" input is powered.
 */
using System;
using UnityEngine;
using LitJson;

[Serializable]
public struct sVector2
{
	public float x;
	public float y;
	public sVector2(Vector2 vec)
	{
		x = vec.x;
		y = vec.y;
	}
}
[Factory("Placeables","Switch")]
public class Switch : PlaceableScript {
	private SwitchNode switchNode = null;

	public override void OnPlaced(PlayerEntity placer)
	{
		switchNode = placeable.getScriptPIOS() as SwitchNode;
	}
	public override void OnWorldReady()
	{
		switchNode = placeable.getScriptPIOS() as SwitchNode;
	}
	public override bool CanActivate()
	{
		return true;
	}
	public override void OnActivate(PlayerEntity activator)
	{
		if(placeable.data.activateSound != String.Empty)
		{
			gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(placeable.data.activateSound),placeable.Middle);
		}
		if(switchNode==null)
		{
			switchNode = placeable.getScriptPIOS() as SwitchNode;
		}
		if(switchNode!=null)
		{
			switchNode.Toggle();
		}
	}
}
[Factory("PIOSBehaviour","Switch")]
public class SwitchNode : PIOSBehaviour
{
	private PIOSNode node;

	public override void OnCreated (PIOSNode node)
	{
		this.node = node;
	}
	public override void OnLoaded(PIOSNode node)
	{
		this.node = node;
	}

	/// <summary>
	/// Only the "In" link matters: gaining power turns on OutputOne only, and losing it turns both
	/// outputs off.
	/// </summary>
	public override void OnInputPowerChanged (PIOSNode node, string linkNickName, bool powered)
	{
		if(linkNickName!="In")
		{
			return;
		}
			
		node.SetPowered(powered);

		if(powered)
		{
			node.SetPoweredOutput("OutputOne",true);
			node.SetPoweredOutput("OutputTwo",false);
		}
		else
		{
			node.SetPoweredOutput("OutputOne",false);
			node.SetPoweredOutput("OutputTwo",false);
		}
	}

	public void Toggle()
	{
		// Toggle does nothing while unpowered; otherwise exactly one output ends up on: OutputOne
		// if OutputTwo was on, and OutputTwo otherwise.
		if(!this.node.IsInputPowered("In"))
		{
			return;
		}
		bool o2_powered = this.node.IsOutputPowered("OutputTwo");
		if(o2_powered)
		{
			node.SetPoweredOutput("OutputOne",true);
			node.SetPoweredOutput("OutputTwo",false);
		}
		else
		{
			node.SetPoweredOutput("OutputOne",false);
			node.SetPoweredOutput("OutputTwo",true);
		}
	}
}
