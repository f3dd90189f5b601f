/*
 * Draws a multi-series line chart. AddValue keeps a sliding window of the latest integers per
 * series and rescales to the overall maximum. onDraw renders the frame and polylines with GL in
 * normalized orthographic coordinates, and onGUI draws the legend and axis labels with IMGUI. The
 * constructor computes the frame corners from the screen size once, so a resolution change needs a
 * new instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LineGraph {
	private Material lineMat;
	private LinkedList<int>[] values;
	private int maxValueCount;
	private int currentHeighestValue;
	private String[] names;
	private Color32[] colors;
	private Rect rect;
	private int realY;
	private Vector2 topLeft = Vector2.zero;
	private Vector2 topRight = Vector2.zero;
	private Vector2 btmLeft = Vector2.zero;
	private Vector2 btmRight = Vector2.zero;

	/// <summary>
	/// names.Length sets the number of series; colors needs at least that many entries because both
	/// draw methods index it by series.
	/// </summary>
	public LineGraph(int x, int y, int width, int height, String[] names, Color32[] colors, int maxValueCount) {
		this.realY = y;
		// y is given from the screen top for GUI use and kept in realY, then flipped to a
		// bottom-origin value for GL; e.g. with Screen.height 1080 and y 100, rect.y becomes 980
		// and the frame spans 780 to 980 for a height of 200.
		y = Screen.height - y;
		rect = new Rect(x, y, width, height);
		// Corners are divided by the screen size because GL.LoadOrtho maps 0..1 to the viewport.
		topLeft = new Vector2((float) x / Screen.width, (float) y / Screen.height);
		topRight = new Vector2((float) (x + width) / Screen.width, (float) y / Screen.height);
		btmLeft = new Vector2((float) x / Screen.width, (float) (y - height) / Screen.height);
		btmRight = new Vector2((float) (x + width) / Screen.width, (float) (y - height) / Screen.height);

		values = new LinkedList<int>[names.Length];
		for (int i = 0; i < values.Length; i++) {
			values[i] = new LinkedList<int>();
		}
		this.maxValueCount = maxValueCount;
		this.names = names;
		this.colors = colors;
	}

	/// <summary>
	/// Once a series exceeds maxValueCount its oldest value is dropped, and the maximum is then
	/// rescanned over every series, so evicting a peak lowers the scale.
	/// </summary>
	public void AddValue(int index, int value) {
		values[index].AddLast(value);
		if(values[index].Count > maxValueCount) {
			values[index].RemoveFirst();
		}
		calculateHeightValue();
	}

	public void onGUI() {
		int barSpacing = 0;
		// The legend box is 18 pixels per name plus 2 of padding; each name is drawn four times in
		// black at one-pixel offsets and once in its color on top, which gives an outline.
		GUI.Box(new Rect(rect.x, realY+4, 100, names.Length * 18 + 2),"");
		for (int i = 0; i < names.Length; i++) {
			GUI.color = Color.black;
			float offset = 1;
			int fontSize = GUI.skin.label.fontSize;
			// The font size is raised only for the black copies and is restored before the colored
			// label is drawn.
			GUI.skin.label.fontSize = 40;
			GUI.Label(new Rect(rect.x + 5 + offset, realY + barSpacing, rect.width, 18), names[i]);
			GUI.Label(new Rect(rect.x + 5 , realY + barSpacing+offset, rect.width, 18), names[i]);
			GUI.Label(new Rect(rect.x + 5 - offset, realY + barSpacing, rect.width, 18), names[i]);
			GUI.Label(new Rect(rect.x + 5, realY + barSpacing-offset, rect.width, 18), names[i]);
			GUI.skin.label.fontSize = fontSize;

			GUI.color = colors[i];
			GUI.Label(new Rect(rect.x + 5, realY + barSpacing, rect.width, 18), names[i]);
			barSpacing += 18;
		}
		GUI.color = Color.white;
		GUI.skin.label.alignment = TextAnchor.UpperRight;
		// The top-right label shows the current scale maximum; the bottom label is fixed at 0.
		GUI.Label(new Rect(rect.x, realY+4, rect.width-10, 20), currentHeighestValue+"");
		GUI.Label(new Rect(rect.x, realY+rect.height - 25, rect.width-10, 20), "0");
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
	}

	/// <summary>
	/// Must run where GL immediate drawing is allowed; the push/pop pair keeps LoadOrtho from
	/// affecting later drawing.
	/// </summary>
	public void onDraw() {
		CreateMaterial();
		GL.PushMatrix();
		lineMat.SetPass(0);
		GL.LoadOrtho();

		for (int i = 0; i < values.Length; i++) {
			DrawGraph(i);
		}

		DrawFrame();

		GL.PopMatrix();
	}

	void CreateMaterial() {
		if(lineMat == null) {
			// Built once from inline shader source that alpha-blends vertex colors, with depth
			// writes and culling off.
			lineMat = new Material("Shader \"Lines/Colored Blended\" {" +	
				"SubShader { Pass { " +
				"   Blend SrcAlpha OneMinusSrcAlpha " +
				"   ZWrite Off Cull Off Fog { Mode Off }" +
				"   BindChannels {" +
				"     Bind \"vertex\", vertex Bind \"color\", color }" +
				"} } }");
			// HideAndDontSave keeps the material and its shader out of the hierarchy, out of scene
			// saving and out of unused-asset unloading.
			lineMat.hideFlags = HideFlags.HideAndDontSave;
			lineMat.shader.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	private void DrawFrame() {
		// Draw lines
		GL.Begin(GL.LINES);
		
		GL.Color(Color.white);

		GL.Vertex(topLeft);
		GL.Vertex(topRight);
		
		// Right Line
		GL.Vertex(topRight);
		GL.Vertex(btmRight);

		GL.Vertex(btmRight);
		GL.Vertex(btmLeft);

		// Left line
		GL.Vertex(btmLeft);
		GL.Vertex(topLeft);
		// End drawing Lines
		GL.End();
	}

	private void DrawGraph(int index) {
		// Draw lines
		GL.Begin(GL.LINES);
		
		GL.Color(colors[index]);
		
		// Each GL.LINES pair runs from the previous point to the next, so the first segment starts
		// at the frame's bottom-left corner.
		Vector2 lastPoint = btmLeft;
		LinkedListNode<int> current = values[index].First;
		int xindex = 0;
		while(current != null) {
			GL.Vertex(lastPoint);
			
			// Points are spaced across the width in maxValueCount - 1 steps, so a full window
			// reaches the right edge; e.g. with 5 slots, the third value (xindex 2) sits at half
			// width.
			float x = ((rect.x + (float) xindex / (maxValueCount - 1) * rect.width)) / Screen.width;
			// A value equal to the maximum lands on the top edge (rect.y), and 0 lands on rect.y -
			// height, the bottom edge.
			float y = (rect.y - (1 - (float) current.Value / currentHeighestValue) * rect.height) / Screen.height;
			lastPoint = new Vector3(x, y);
			GL.Vertex(lastPoint);

			current = current.Next;
			xindex++;
		}
		// End drawing Lines
		GL.End();
	}
	
	/// <summary>
	/// Starts at 0, so the scale is never negative, even when every value is.
	/// </summary>
	private void calculateHeightValue() {
		currentHeighestValue = 0;
		for (int i = 0; i < values.Length; i++) {
			LinkedListNode<int> n = values[i].First;

			while (n != null) {
				if (n.Value > currentHeighestValue) {
					currentHeighestValue = n.Value;
				}
				n = n.Next;
			}
		}
	}
}
