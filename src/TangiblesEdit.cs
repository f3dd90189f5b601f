/*
 * Tab view that renders the JSON tree in root as nested boxes of labelled rows. String edits are
 * recorded in changes, keyed by the original node, and root itself is never modified. Edited rows
 * are tinted and show the pending value, and each leaf row has a Revert button. Save and Discard
 * buttons appear only while at least one edit is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class TangiblesEdit : GUITabHandler
{
	public JsonData root;
	private Vector2 scroll = Vector2.zero;
	private Dictionary<JsonData, JsonData> changes = new Dictionary<JsonData, JsonData>();
	//JsonData is raw, JsonData is typed edits

	protected override void OnView(){		
		scroll = GUILayout.BeginScrollView(scroll);
		Display(root);
		GUILayout.EndScrollView();

		GUILayout.FlexibleSpace();
		if(changes.Count != 0){
			GUILayout.BeginHorizontal();

			if(GUILayout.Button("Discard Changes")){
				changes.Clear();
			}
		
			if(GUILayout.Button("Save Changes")){
				foreach(KeyValuePair<JsonData, JsonData> ch in changes){
                }
			}
			GUILayout.EndHorizontal();
		}
	}
    
	private void Display(JsonData data)
	{
		GUILayout.BeginVertical(GUI.skin.box);

		for(int i = 0; i < data.Count; i++)
		{
			KeyValuePair<string, JsonData> element = new KeyValuePair<string, JsonData>();
			// Object members are read by position with their own keys, and array elements are
			// labelled with their index; for example, the second element is labelled "1".
			if (data.IsObject)
			{
				element = (KeyValuePair<string, JsonData>)data.GetIndex(i);
			}
			else if (data.IsArray)
			{
				element = new KeyValuePair<string, JsonData>(i.ToString(), data[i]);
			}
			else
			{
				continue;
			}

			// Fields named _last_modified are not shown.
			if(element.Key == "_last_modified"){
				continue;
			}
			GUI.color = Color.white;
			GUILayout.BeginHorizontal();
			GUILayout.Label(element.Key, GUILayout.Width(100));
            bool change = changes.ContainsKey(element.Value);
			if(change)
				GUI.color = XKCDColors.LightRed;
            // o is the value to display: the pending edit when there is one, otherwise the
            // original node.
            JsonData o = element.Value;
            if (change)
                o = changes[element.Value];

            switch (element.Value.GetJsonType())
			{
			case JsonType.String: 
                string newString = GUILayout.TextArea((string)o);
                // Only a changed string creates or updates an entry. Numbers and booleans are
                // drawn as text fields whose returned text is not read, so they never enter
                // changes.
                if (newString != (string)o) {
                    if(change)
                        changes[element.Value] = new JsonData(newString);
                    else
                        changes.Add(element.Value, new JsonData(newString));
                }
				break;

			case JsonType.Int:
				GUILayout.TextField(""+(int)(element.Value));
				break;

			case JsonType.Double:
				GUILayout.TextField(""+(double)(element.Value));

				break;

			case JsonType.Long:
				GUILayout.TextField(""+(long)(element.Value));
				break;

			case JsonType.Boolean:
				GUILayout.TextField(""+(bool)(element.Value));
				break;

			case JsonType.Object:
			case JsonType.Array:
				Display(element.Value);
				break;
			case JsonType.None:
				break;
			}
			GUI.color = Color.white;
            // Only leaf rows get a Revert button; objects and arrays are reverted through their
            // own children.
            switch(element.Value.GetJsonType())
			{
			case JsonType.Object:
			case JsonType.Array:
                        break;
                    default:
				if(GUILayout.Button("Revert", GUILayout.Width(70))){				
					//get rid of edit
                    if(change)
                        changes.Remove(element.Value);
				}
                break;
            }
		
            GUILayout.EndHorizontal();
		}

		GUILayout.EndVertical();
	}
}
