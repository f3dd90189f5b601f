/*
 * Draws a search tab for tangibles in two states toggled by searched. Before a search it shows a
 * text filter and a type field with a drop-down of type names, taken once from the Tangibles
 * window. The Search button asks TangibleGateway for all tangibles of the chosen type and keeps
 * those that match the filter. Afterwards it lists the matches as rows whose name button opens a
 * TangiblesEdit tab, with a button to return to the form.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class TangbilesSearch : GUITabHandler
{
	private bool searched = false;
	private string searchFilter = String.Empty;

	/// <summary>
	/// Raw result entries that passed the filter, including any VALUE wrapper.
	/// </summary>
	private List<JsonData> filteredTangibles = new List<JsonData>();
	private Vector2 scrollList = Vector2.zero;

	private string[] tangibleTypes;
	
	private string typeTextField = String.Empty;
	private List<string> filteredTypesNames = new List<string>();
	private Vector2 scrollType = Vector2.zero;

	private string errorText = String.Empty;

	protected override void OnView()
	{
		if(!searched)
		{
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
					GUILayout.BeginVertical(GUILayout.MinWidth(400),GUILayout.MinHeight(300));
						GUILayout.Label("Search Term:");
						//Tangibles
							searchFilter = GUILayout.TextField(searchFilter);
						//Type
							if(tangibleTypes==null)
							{
								TangiblesWindow w = tab.Set.View.GetWindow("Tangibles").GetHandler<TangiblesWindow>();
								tangibleTypes = w.tangibleTypes.ToArray();
								filteredTypesNames = new List<string>(tangibleTypes);
							}
							GUILayout.Label("Filter By Type:");
							GUI.SetNextControlName("TypeDropdown");
							string tempText = GUILayout.TextField(typeTextField);
							// The drop-down is drawn only while the type field has focus; choosing
							// a name moves focus away, which hides it on the next pass.
							if(GUI.GetNameOfFocusedControl()=="TypeDropdown")
							{
								GUILayout.BeginVertical(GUI.skin.box);
								scrollType = GUILayout.BeginScrollView(scrollType);
								if(GUILayout.Button("Clear"))
								{
									tempText = string.Empty;
								}
								for(int i=0;i<filteredTypesNames.Count;i++)
								{
									if(GUILayout.Button(filteredTypesNames[i]))
									{
										tempText = filteredTypesNames[i];
										GUI.FocusControl("Clear");
									}
								}
								GUILayout.EndScrollView();
								GUILayout.EndVertical();
							}
							// The name list is refiltered only when the typed text changes, by
							// case-insensitive prefix: typing "ab" keeps "Abc" and drops "Xab";
							// empty text keeps them all.
							if(tempText!=typeTextField)
							{
								typeTextField = tempText;
								filteredTypesNames.Clear();
								for(int i=0;i<tangibleTypes.Length;i++)
								{
									string name = tangibleTypes[i];
									if(typeTextField==string.Empty || name.ToLower().StartsWith(typeTextField.ToLower()))
									{
										filteredTypesNames.Add(name);
									}
								}
							}

						

						if(GUILayout.Button("Search!"))
						{
							errorText = string.Empty;

							GUIWindow w = tab.Set.View.GetWindow("Tangibles");
							TangiblesWindow win = w.GetHandler<TangiblesWindow>();
							List<string> types = new List<string>(tangibleTypes);

							// The search runs only for a type name that exactly matches one in the
							// list.
							if(types.Contains(typeTextField))
							{
								filteredTangibles.Clear();
								TangibleGateway.GetTangibleByType(typeTextField, new JsonResult(delegate(JsonData result)
								{
									result = result["THEME_RESULT"];
									int end = result.Count;
									for(int i =0; i< end; i++)
									{
										JsonData tangi = result[i];
										JsonData value = tangi;
										// Entries may wrap their fields in VALUE; fields are read
										// from inside it, but the unwrapped entry is what gets
										// stored.
										if(tangi.Contains("VALUE"))
										{
											tangi = tangi["VALUE"];
										}
										string name = (string)tangi["Name"];
										string image = String.Empty;
										if(tangi.Contains("icon"))
										{
											image = (string)tangi["icon"];
										}
										string description = String.Empty;
										if(tangi.Contains("HelpText"))
										{
											description = (string)tangi["HelpText"];
										}

										// The filter is a case-sensitive substring match on the
										// name, icon or help text; an empty filter keeps
										// everything.
										if(searchFilter==string.Empty || name.Contains(searchFilter) || image.Contains(searchFilter) || description.Contains(searchFilter))
										{
											filteredTangibles.Add(value);
										}
									}
									tab.SetTitle("Search: "+typeTextField+"Search: ");
									// The list view appears only once the gateway's callback has
									// run.
									searched = true;
								}));
							}
							else if(typeTextField==string.Empty)
							{
								errorText = "Must specify a type";
							}
						}
					GUILayout.EndVertical();
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		else
		{
			GUILayout.BeginVertical(GUI.skin.box);
			scrollList = GUILayout.BeginScrollView(scrollList);
			bool white = false;
			foreach(JsonData h in filteredTangibles)
			{
				GUILayout.BeginHorizontal(GUI.skin.box);

				// Rows alternate grey and white; the colour is reset after the loop so later
				// controls are not tinted.
				if(white)
					GUI.color = Color.grey;
				else
					GUI.color = Color.white;
				if(GUILayout.Button((string)h["Name"],GUI.skin.label,GUILayout.Width(200)))
				{

					GUITab t = tab.Set.AddTab<TangiblesEdit>((string)h["Name"],(string)h["Name"],true,true);
					t.GetHandler<TangiblesEdit>().root = h[2];
					tab.Set.SetActive(t);
				}

				string desc = "No Description";
				if(h.Contains("VALUE"))
				{
					JsonData val = h["VALUE"];
					if(val.Contains("icon"))
						desc = (string)val["icon"];
				}
				GUILayout.Label(desc);
				GUILayout.EndHorizontal();
				white = !white;
			}
			GUI.color = Color.white;
			GUILayout.EndScrollView();
			GUILayout.EndVertical();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Search Again"))
			{
				searched = false;
			}
		}
		GUILayout.FlexibleSpace();
		// The error label is drawn red in both views, then the colour is restored.
		GUI.color = Color.red;
		GUILayout.Label(errorText);
		GUI.color = Color.white;
		GUI.SetNextControlName("Clear");
	}
}
