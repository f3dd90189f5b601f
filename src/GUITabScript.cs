/*
 * Tabbed GUI: a GUITabSet holds an ordered list of GUITab objects, and each tab forwards its
 * drawing to a GUITabHandler created for it. Each frame OnTabGUI draws the tab strip, where clicks
 * set the active tab and set the pop-out and close flags. OnViewGUI must run after it, because
 * OnViewGUI draws the active tab and then removes the flagged tabs. A popped-out tab becomes a
 * GUIView window whose GUITabWindowHandler keeps drawing the same tab and can return it to its
 * home set.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUITab
{
	private GUITabHandler handler;
	private GUITabSet set;

	public bool Active = false;

	/// <summary>
	/// Set by the X button in OnTabGUI and acted on by GUITabSet.OnViewGUI.
	/// </summary>
	public bool _removedFlag = false;
	public bool _doPopout = false;

	private string title = string.Empty;
	private string name = string.Empty;

	private bool closeable = false;
	private bool canPopout = false;

	public GUITab(GUITabHandler handler, GUITabSet set, string name, string title, bool closeable, bool canPopout)
	{
		this.name = name;
		this.title = title;
		this.handler = handler;
		this.closeable = closeable;
		this.canPopout = canPopout;
		this.set = set;
	}

	public bool Closeable
	{
		get { return closeable;}
	}

	public bool CanPopout
	{
		get { return canPopout;}
	}

	public string Title
	{
		get {return title;}
	}

	public string Name
	{
		get {return name;}
	}

	public GUITabSet Set
	{
		get {
			return set;
		}
	}

	public void SetTitle(string title)
	{
		this.title = title;
	}

	/// <summary>
	/// A direct cast, so asking for a handler type the tab was not built with throws
	/// InvalidCastException.
	/// </summary>
	public T GetHandler<T>() where T : GUITabHandler
	{
		return (T) handler;
	}

	public void GUI()
	{
		handler._GUI();
	}
}

public class GUITabHandler
{
	protected GUITab tab;
	private string title = string.Empty;
	
	/// <summary>
	/// Stores the title and owning tab before OnSetup runs, so setup code can already use the tab
	/// field.
	/// </summary>
	public void Setup(string title, GUITab tab)
	{
		this.title = title;
		this.tab = tab;
		
		OnSetup();
	}
	
	public void OnSetup()
	{
	}
	
	public void _GUI()
	{
		OnView();
	}
	
	protected virtual void OnView()
	{
	}
}

public class GUITabSet
{
	GUIView view;
	LinkedList<GUITab> tabs = new LinkedList<GUITab>();

	public GUITabSet(GUIView view)
	{
		this.view = view;
	}

	public GUIView View
	{
		get{return view;}
	}

	/// <summary>
	/// Reused when a popped-out tab comes back from its window; the tab is active only if the set
	/// is empty at that moment.
	/// </summary>
	public GUITab AddTab(GUITab tab)
	{
		if(tabs.Count == 0)
			tab.Active = true;

		tabs.AddLast(tab);

		return tab;
	}

	public void SetActive(GUITab tab)
	{
		// Tabs from other sets and the tab that is already active are ignored, so the set keeps
		// exactly one active tab.
		if(!tabs.Contains(tab))
			return;

		if(tab.Active)
			return;
		
		for(LinkedListNode<GUITab> current = tabs.First; current != null; current = current.Next)
		{
			current.Value.Active = false;
		}
		
		tab.Active = true;
	}

	/// <summary>
	/// The handler is created through its parameterless constructor and set up before the tab joins
	/// the list, so the first tab added is active.
	/// </summary>
	public GUITab AddTab<T>(string name, string title, bool closeable, bool canPopout) where T : GUITabHandler
	{		
		GUITabHandler window = (GUITabHandler) System.Activator.CreateInstance(typeof(T));
		GUITab tab = new GUITab(window, this, name, title, closeable, canPopout);
		window.Setup(title, tab);

		if(tabs.Count == 0)
			tab.Active = true;

		tabs.AddLast(tab);
		
		return tab;
	}
	
	/// <summary>
	/// Tab buttons are tinted yellow while their tab is active. A click only records the new tab
	/// here, and the others are deactivated after the loop so that no tab already drawn this frame
	/// changes state.
	/// </summary>
	public void OnTabGUI()
	{
		GUITab toActive = null;

		for(LinkedListNode<GUITab> current = tabs.First; current != null; current = current.Next)
		{
			if(current.Value.Active)
				GUI.color = Color.yellow;

			if(GUILayout.Button(current.Value.Title, GUILayout.MinWidth(200), GUILayout.MaxWidth(200)))
			{
				if(current.Value.Active == false)
				{
					toActive = current.Value;
					current.Value.Active = !current.Value.Active;
				}
			}

			if(current.Value.CanPopout)
			{
				if(GUILayout.Button("P", GUILayout.Width(30)))
				{
					current.Value._doPopout = true;
				}
			}
			
			if(current.Value.Closeable)
			{
				if(GUILayout.Button("X", GUILayout.Width(30)))
				{
					//Set this tab to be removed later
					current.Value._removedFlag = true;
				}
			}

			if(current.Value.Active)
				GUI.color = Color.white;
		}

		if(toActive != null)
		{
			for(LinkedListNode<GUITab> current = tabs.First; current != null; current = current.Next)
			{
				if(toActive != current.Value)
					current.Value.Active = false;
			}
		}
	}

	public void OnViewGUI()
	{
		LinkedListNode<GUITab> current = tabs.First;

		while(current != null)
		{
			//Call gui for current screen
			if(current.Value.Active)
				current.Value.GUI();

			if(current.Value._removedFlag || current.Value._doPopout)
			{
				// Next is read before Remove, because a removed LinkedListNode no longer links to
				// its neighbours.
				LinkedListNode<GUITab> next = current.Next;
				tabs.Remove(current);

				// When the active tab leaves, the first remaining tab takes over so the view does
				// not go blank.
				if(current.Value.Active)
				{
					current.Value.Active = false;
					if(tabs.First != null)
						tabs.First.Value.Active = true;
				}

				if(current.Value._doPopout)
				{
					current.Value._doPopout = false;

					// The window uses the tab title as both its unique name and its caption, and
					// is sized to the screen less 200 pixels on each axis.
					GUIWindow window = view.AddWindow<GUITabWindowHandler>(current.Value.Title, current.Value.Title, new Rect(2,2, Screen.width-200, Screen.height-200), true, true);
					window.GetHandler<GUITabWindowHandler>().tab = current.Value;
					window.GetHandler<GUITabWindowHandler>().homeSet = this;
				}

				current = next;
			}
			else
			{
				current = current.Next;
			}
		}
	}
}

public class GUITabWindowHandler : GUIWindowHandler
{
	public GUITab tab;
	public GUITabSet homeSet;
	
	protected override void OnGUI()
	{
		tab.GetHandler<GUITabHandler>()._GUI();
		
		float width = rectangle.width;
		// Buttons sit at the top right edge: with a close button the P button moves left to make
		// room, e.g. width 500 puts P at x 456 and X at x 476.
		int lessWidth = (tab.Closeable)? 44: 24;

		if(GUI.Button(new Rect(width - lessWidth, 1, 22, 17), "P"))
		{
			// Removal is deferred until GUIView.Update, so the window stays valid for the rest of
			// this call while the tab goes back to its home set.
			window.homeView.RemoveWindow(window);
			homeSet.AddTab(tab);
		}

		if(tab.Closeable)
		{
			if(GUI.Button(new Rect(rectangle.width - 24, 1, 22, 17), "X"))
			{
				window.homeView.RemoveWindow(window);
			}
		}
	}
}
