/*
 * Adds a tangibles menu to a shared GUIView. On Start the component stores itself in the static i,
 * which TangiblesWindow reads to reach guiView. It hooks its drawing method only after the
 * gateway's type-view requests have all answered. An icon button toggles a boxed popup whose
 * Manager entry opens a TangiblesWindow.
 */
using UnityEngine;
using System;

public class TangibleEditor : MonoBehaviour {
	//GUI 
	public static TangibleEditor i;
	public GUIView guiView;

	private bool popupMenu = false;

	public Texture2D buttonTexture;
	private Rect popupRect;

	public void Start(){
		i = this;
        TangibleGateway.updateTypeViews(delegate
        {
	        guiView.onViewGUI += guiView_onViewGUI;
		});
	}

	private void guiView_onViewGUI(){
		GUILayout.Space(30);
		if(GUILayout.Button(buttonTexture,GUI.skin.label)){
			popupMenu = !popupMenu;
		}
		if(popupMenu){
			GUILayout.BeginVertical(GUI.skin.box);
			GUILayout.BeginVertical(GUI.skin.box);
			GUILayout.BeginVertical(GUI.skin.box);

			if(GUILayout.Button("Tangibles - Edit")){
			}

			if(GUILayout.Button("Tangibles - Manager")){
				guiView.AddWindow<TangiblesWindow>("Tangibles","Tangibles",new Rect(2,2,Screen.width-200,Screen.height-200), true, true);
			}

			GUILayout.EndVertical();
			GUILayout.EndVertical();
			GUILayout.EndVertical();
			// The popup rect is captured in the Layout pass, so a later MouseDown outside that box
			// closes the popup.
			if(Event.current.type == EventType.Layout){
				popupRect = GUILayoutUtility.GetLastRect();
			}
            if (Event.current.type == EventType.MouseDown && !popupRect.Contains(Event.current.mousePosition))
			{
				popupMenu= false;
			}
		}
	}
}
