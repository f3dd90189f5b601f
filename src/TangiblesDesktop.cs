/*
 * Tab view that draws a centred column of buttons at least 400 by 300. The Edit button adds a
 * search tab to the owning tab set and makes that tab active.
 */
using UnityEngine;

public class TangiblesDesktop : GUITabHandler
{
	private int typeSelection = 0;

	protected override void OnView() {
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		GUILayout.BeginVertical(GUILayout.MinWidth(400), GUILayout.MinHeight (300));
			
		if(GUILayout.Button("Server URL")){
		}

		if(GUILayout.Button("Tangibles - Edit")){	
			GUITab newTab = tab.Set.AddTab<TangbilesSearch>("Search", "tangible_editor", true, true);
			tab.Set.SetActive(newTab);
		}			

		if(GUILayout.Button("Templates")){		
		}
		
		GUILayout.EndVertical();

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}

}
