/*
 * Tab handler whose view method draws nothing at all.
 */
using UnityEngine;

public class TangiblesTemplates : GUITabHandler
{
    protected override void OnView()
    {
    }
}
