/// <summary>
/// Callback receiving a node, a link, and the LinkStateChange between them.
/// </summary>
public delegate void OnLinkChange(PIOSNode node, PIOSLink link, LinkStateChange change);
