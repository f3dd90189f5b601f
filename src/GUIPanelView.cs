/*
 * GUIPanel stores an open flag and a handler, GUIPanelHandler offers empty overridable hooks, and
 * GUIPanelView holds a list of panels.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIPanel
{
	public bool open = false;
	
	private GUIPanelHandler handler;
	public GUIPanel(GUIPanelHandler handler)
	{
		this.handler = handler;
	}
}

/// <summary>
/// Every hook is empty, so a subclass overrides only the ones it needs.
/// </summary>
public class GUIPanelHandler
{
	public virtual void OnOpen()
	{
	}
	
	public virtual void OnClose()
	{
	}

	public virtual void OnGUI()
	{
	}

	public virtual void OnUpdate()
	{
	}
}

public class GUIPanelView
{
	private List<GUIPanel>panels = new List<GUIPanel>();
}
