using UnityEngine;

//Important Web Info
public class WebItemInfo
{
  /// <summary>
  /// Public fields only; an item summary with guid, name, desc and charges.
  /// </summary>
  public string guid;
  public string name;
  public string desc;
  public int charges;
}
