/*
 * Window handler for the tangible manager. Setup needs TangibleEditor.i to be set already, because
 * it builds a tab set on that component's GUIView, loads build settings, adds a search tab and
 * copies the Tangibles factory's type keys into tangibleTypes. Each GUI pass draws the tab strip
 * in one box and the active tab's view below it.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class TangiblesWindow : GUIWindowHandler
{
	// This is the UI for the whole tangible editor
    
	private GUITabSet testSet;
	public List<string> tangibleTypes;
	private Vector2 scrollTangible = Vector2.zero;

	protected override void OnSetup() 
	{
		testSet = new GUITabSet(TangibleEditor.i.guiView);
		BuildSettings.Load();
		GUITab desktop = testSet.AddTab<TangbilesSearch>("Search", "tangible_manager", false, false);

		Factory<string,TangibleData> tangibleTypeViews = new Factory<string, TangibleData>("Tangibles");
        tangibleTypes = new List<string>(tangibleTypeViews.activators.Keys);
	}
	
	protected override void OnGUI() 
	{
		GUILayout.BeginVertical();

		GUILayout.BeginHorizontal(GUI.skin.box);
		testSet.OnTabGUI();

		GUILayout.EndHorizontal();

		GUILayout.BeginVertical(GUI.skin.box);
		testSet.OnViewGUI();
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();

		GUILayout.EndVertical();
	}
}
