/*
 * GUIView is a Unity component that owns the open GUIWindows, draws them in insertion order on
 * every OnGUI pass and removes closed ones in Update. Callers add windows through AddWindow and
 * close them through RemoveWindow, which only flags the window. The onViewGUI event runs before
 * any window is drawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIView : MonoBehaviour
{
	public delegate void onCallback();
	public GUISkin skin;
	public event onCallback onViewGUI;

	private LinkedList<GUIWindow>activeWindows = new LinkedList<GUIWindow>();
	/// <summary>
	/// Reset each OnGUI pass and then set to the ID of the first window whose contents run in that
	/// pass.
	/// </summary>
	public int _topWindow = -1;
	
	public int TopWindow { get { return _topWindow; } }

	public GUIWindow AddWindow<T>(string name, string title, Rect rect, bool moveable, bool scaleable) where T : GUIWindowHandler
	{
		GUIWindowHandler window = (GUIWindowHandler) System.Activator.CreateInstance(typeof(T));
		GUIWindow win = new GUIWindow(window, this, name, title, rect, moveable, scaleable);

		activeWindows.AddLast(win);

		return win;
	}

	/// <summary>
	/// Returns the first window with a matching name, or null; names are not checked for uniqueness
	/// when windows are added.
	/// </summary>
	public GUIWindow GetWindow(string uniqueName)
	{
		for(LinkedListNode<GUIWindow> current = activeWindows.First; current != null; current = current.Next)
		{
			if(current.Value.Name == uniqueName)
				return current.Value;
		}

		return null;
	}

	public void RemoveWindow(GUIWindow window)
	{
		window._removeFlag = true;
	}

	void OnGUI()
	{
		if(onViewGUI != null)
		{
			onViewGUI();
		}

		_topWindow = -1;

		if(skin != null && GUI.skin != skin)
		{
			GUI.skin = skin;
		}

		for(LinkedListNode<GUIWindow> current = activeWindows.First; current != null; current = current.Next)
		{
			current.Value.GUI();
		}
	}

	void Update()
	{
		LinkedListNode<GUIWindow> current = activeWindows.First;

		while(current != null)
		{
			// Each window gets its update even in the frame it is removed, and the next node is
			// read before Remove detaches the current one.
			current.Value.Update();

			if(current.Value._removeFlag)
			{
				LinkedListNode<GUIWindow> next = current.Next;
				activeWindows.Remove(current);
				current = next;
			}
			else
			{
				current = current.Next;
			}
		}
	}
}
