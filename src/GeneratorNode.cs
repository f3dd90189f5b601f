/*
 * A PIOS node behaviour that powers its node and drives every numbered "Push" output. The same
 * setup runs for newly created and loaded nodes.
 */
using UnityEngine;

[Factory("PIOSBehaviour", "Generator")]
public class GeneratorNode : PIOSBehaviour
{
    public GeneratorNode() { }

    public override void OnCreated(PIOSNode node)
    {
        Setup(node);
    }

    public override void OnLoaded(PIOSNode node)
    {
        Setup(node);
    }

    void Setup(PIOSNode node)
    {
        node.SetPowered(true);

        // Checks names Push0 up to Push(n-1) for n outputs; for example, 3 outputs checks Push0,
        // Push1 and Push2, and only the ones that exist are powered.
        for (int i = 0; i < node._outputs.Length; i++)
        {
            if (node.HasOutput("Push" + i))
            {
                node.SetPoweredOutput("Push" + i, true);
            }
        }
    }
}
