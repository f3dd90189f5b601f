/*
 * GUI tab that shows its public text as one label.
 */
using UnityEngine;

public class TestTab : GUITabHandler {

    public string text;

    protected override void OnView()
    {
        GUILayout.Label(text);
    }
}
