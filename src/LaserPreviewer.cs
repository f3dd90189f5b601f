/*
 * Loads a laser definition from clipboard JSON, lets the mouse reshape the laser's path, and draws
 * it after the camera this component sits on renders. OnGUI parses the JSON and replaces the
 * single previewed laser, Update edits its point list each frame, and OnPostRender has the shared
 * manager draw it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LaserPreviewer : MonoBehaviour
{
	private string jsonString = string.Empty;

	private LaserManager manager;

	private bool error;

	private bool success;

	private DateTime timeSuccess;

	private LitJson.JsonException jsonException;

	private LaserData data;

	private Laser laser;

	private Vector2[] positionArray;

	private void Start()
	{
		this.manager = new LaserManager();
	}

	private void OnGUI()
	{
		if (error)
		{
			GUI.color = Color.red;
			GUILayout.Label("Do not copy/paste incompatible json into this app! Your clipboard will get cleared.", new GUILayoutOption[0]);
			GUI.color = Color.white;
		}
		else if (success)
		{
			GUI.color = Color.green;
			// The fields are joined without padding, so 9:05:03 shows as 9:5:3.
			GUILayout.Label(string.Concat(new object[]
		   {
				"Copied at ",
				timeSuccess.Hour,
				":",
				timeSuccess.Minute,
				":",
				timeSuccess.Second,
				". Hold space to toggle the laser visibility based on the state."
		   }), new GUILayoutOption[0]);
			GUI.color = Color.white;
		}
		if (GUILayout.Button("Copy from clipboard", new GUILayoutOption[0]))
		{
			this.jsonString = ClipboardHelper.clipBoard;
			this.success = false;
			this.error = false;
			try
			{
				LitJson.JsonData json = LitJson.JsonMapper.ToObject(this.jsonString);
				// Only JSON whose tangible key equals Laser is accepted; anything else, or any
				// exception while parsing or building, sets the error flag instead.
				if (json.Contains("tangible") && (string)json["tangible"] == "Laser")
				{
					data = new LaserData(json);

					if (laser != null)
					{
						// The previous laser is removed so that only one preview is drawn at a
						// time.
						Laser.Remove(laser);
					}

					laser = Laser.CreateLaser(data, manager);

					// Every load starts from the same two-point path, from (-1, -1) to (10, -4).
					positionArray = new Vector2[]
					{
						new Vector2(-1, -1), new Vector2(10, -4)
					};
					laser.SetLineArray(positionArray);
					success = true;
					timeSuccess = DateTime.Now;
				}
				else
				{
					error = true;
				}
			}
			catch
			{
				error = true;
			}
		}
	}

	private void Update()
	{
		if (laser != null)
		{
			Vector2 worldPos = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);

			// A left click appends the cursor as a new vertex, so the path grows by one point per
			// click.
			if(Input.GetMouseButtonDown(0))
			{
				List<Vector2> list = new List<Vector2>(positionArray);
				list.Add(new Vector2(worldPos.x, worldPos.y));
				positionArray = list.ToArray();
				laser.SetLineArray(positionArray);
			}

			// While the right button is held, the path collapses to two points ending at the
			// cursor, and any clicked vertices are dropped.
			if (Input.GetMouseButton(1))
			{
				positionArray = new Vector2[]
				{
						new Vector2(-1, -1), new Vector2(worldPos.x, worldPos.y)
				};
				laser.SetLineArray(positionArray);
			}


			laser.SetEndHit(Input.GetKey(KeyCode.Space));
		}
	}

	private void OnPostRender()
	{
		// Creates the manager if OnPostRender runs before Start has set it.
		if(manager == null)
		{
			manager = new LaserManager();
		}
		manager.Draw();
	}
}
