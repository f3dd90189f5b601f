/////////////////////////////////////////////////////
//Base Behaviour Class - make all behaviours inherit from this

[Factory("PIOSBehaviour","default")]
public class PIOSBehaviour
{
    /// <summary>
    /// Called when the node is loaded from a file
    /// </summary>
    /// <param name="node"></param>
    public virtual void OnLoaded(PIOSNode node)
    {

    }
    /// <summary>
    /// Called when a node is created
    /// </summary>
    /// <param name="node"></param>
    public virtual void OnCreated(PIOSNode node)
    {

    }
    /// <summary>
    /// Called when a node is removed
    /// </summary>
    /// <param name="node"></param>
    public virtual void OnRemoved(PIOSNode node)
    {

    }
    /// <summary>
    /// Called when a node's power becomes true or false
    /// </summary>
    /// <param name="node"></param>
    public virtual void OnNodePowerChanged(PIOSNode node)
    {

    }

    /// <summary>
    /// Called when an input link changes state
    /// </summary>
    /// <param name="linkNickName"></param>
    /// <param name="powered"></param>
    public virtual void OnInputPowerChanged(PIOSNode node, string linkNickName, bool powered)
    {

    }

    /// <summary>
    /// Called when an output link changes state
    /// </summary>
    /// <param name="linkNickName"></param>
    /// <param name="powered"></param>
    public virtual void OnOutputPowerChanged(PIOSNode node, string linkNickName, bool powered)
    {

    }

    /// <summary>
    /// Called every frame
    /// </summary>
    public virtual void OnUpdate(PIOSNode node, string linkNickName, bool powered)
    {

    }


}
