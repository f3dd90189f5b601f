/*
 * A pick tool registered under "Tools" whose dig speed is whatever the base ToolPick returns.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[Factory("Tools", "ArchitectToolPick")]
public class ArchitectToolPick : ToolPick
{
    public override float GetDigSpeed(bool foregroundMode, TerrainType type)
    {
        return base.GetDigSpeed(foregroundMode, type);
    }
}
