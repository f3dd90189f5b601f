/*
 * Drives a NAND gate enabled by a CTRL input. With CTRL unpowered, OUT and the node are switched
 * off. With CTRL powered, OUT is on unless both AND_IN and AND_IN2 are powered. The node is stored
 * on creation and on load, but the handler works on the node passed to it.
 */
using UnityEngine;

[Factory("PIOSBehaviour", "NandGate")]
public class NandGateNode : PIOSBehaviour
{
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
        //Only react to the gate's own inputs.
        if (linkNickName != "AND_IN" && linkNickName != "CTRL" && linkNickName != "AND_IN2")
            return;

        // CTRL off overrides the logic inputs entirely.
        if(!node.IsInputPowered("CTRL")){

            node.SetPoweredOutput("OUT", false);
            node.SetPowered(false);

            return;
        }

        // The inputs follow a NAND table. With AND_IN on and AND_IN2 off, OUT is on. With both on,
        // OUT is off.
        if(!node.IsInputPowered("AND_IN") || !node.IsInputPowered("AND_IN2")){
            node.SetPoweredOutput("OUT", true);
            node.SetPowered(true);
        }else{

            //Need to set node/link as unpowered.
            node.SetPoweredOutput("OUT", false);
            node.SetPowered(false);

        }
    }
}
