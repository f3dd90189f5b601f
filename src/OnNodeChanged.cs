/// <summary>
/// Callback receiving a node and its new powered state.
/// </summary>
public delegate void OnNodeChanged(PIOSNode node, bool powered);
