/*
 * GUIWindow is a thin wrapper that forwards open, close, draw and update calls to its
 * GUIWindowHandler, which holds the window state and draws through Unity's immediate-mode
 * GUI.Window. The GUIWindow constructor runs the handler's Setup, so a handler is ready as soon as
 * GUIView.AddWindow returns. Subclasses override the protected On hooks to add content and
 * behaviour.
 */
using UnityEngine;

public class GUIWindow
{
	public bool _removeFlag = false;
	public GUIView homeView;

	private string name;
	private GUIWindowHandler handler;

	public GUIWindow(GUIWindowHandler window, GUIView homeView, string name, string title, Rect rect, bool moveable, bool scaleable)
	{
		this.homeView = homeView;
		this.handler = window;
		this.name = name;
		
		handler.Setup(this, homeView, name, title, rect, moveable, scaleable);
	}

	public string Name
	{
		get{return name;}
	}

	/// <summary>
	/// A direct cast, so asking for a handler type the window was not built with throws
	/// InvalidCastException.
	/// </summary>
	public T GetHandler<T>() where T : GUIWindowHandler
	{
		return (T) handler;
	}

	public void Open()
	{
		handler.Open();
	}
	
	public void Close()
	{
		handler.Close();
	}
	
	public void GUI()
	{
		handler._GUI();
	}

	public void Update()
	{
		handler.Update();
	}
}

public class GUIWindowHandler
{
	protected Rect rectangle;
	
	private bool scaleable = false;
	private bool moveable = false;
	private int windowID;
	private bool setup = false;
	private string titleText = string.Empty;
	private string name = string.Empty;
	private Vector2 dragOffset = Vector2.zero;
	
	public GUIWindow window;

	private GUIView view;

	public string Name{ get {return name;}}
	public int WindowID{ get {return windowID;}}

	/// <summary>
	/// Shared by all handlers so each set-up window gets a distinct GUI.Window ID: the first is 0,
	/// the next 1, and so on.
	/// </summary>
	private static int lastValidID = 0;
	
	public void Setup(GUIWindow window, GUIView view, string name, string title, Rect rect, bool moveable, bool scaleable)
	{
		// Setup is one-shot, so a second call cannot change the window or use up another ID.
		if(setup)
			return;
		
		this.window = window;
		this.view = view;
		this.name = name;
		this.titleText = title;
		this.rectangle = rect;
		this.moveable = moveable;
		this.scaleable = scaleable;
		
		windowID = lastValidID++;
		
		setup = true;
		
		OnSetup();
	}
	
	protected virtual void OnSetup()
	{
	}
	
	public void Open()
	{
		OnOpen();
	}
	
	protected virtual void OnOpen()
	{
	}
	
	public void Close()
	{
		OnClose();
	}
	
	protected virtual void OnClose()
	{
	}
	
	public void _GUI()
	{
		// Register the window.
		rectangle = GUI.Window(windowID, rectangle, (int id) => {
			if(view != null)
			{
				if(view._topWindow == -1)
				{
					view._topWindow = id;
				}
			}
			
			OnGUI();			
			// Called after the content so content controls get first claim on clicks; only the top
			// 30 pixels of the window act as a drag handle.
			GUI.DragWindow(new Rect(0, 0, rectangle.width, 30));
		}, titleText);
	}

	protected virtual void OnGUI()
	{
	}

	public void Update()
	{
		OnUpdate();
	}

	protected virtual void OnUpdate()
	{
	}
}
