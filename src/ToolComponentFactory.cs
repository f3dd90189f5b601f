/*
 * String-keyed set of ToolComponent instances, created under the name ToolComponents.
 */
using UnityEngine;

public class ToolComponentFactory : SingletonSet<string, ToolComponent> {
    public ToolComponentFactory() : base("ToolComponents") { }
}
