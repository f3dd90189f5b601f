/*
 * Per-component context passed to each ToolComponent hook.
 */
using UnityEngine;

public class ToolComponentData {

    public int rank;
    public ComponentBasedTool tool;
    public Humanoid owner;

    public ToolComponentData() { }
}
