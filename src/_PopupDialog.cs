public struct _PopupDialog
{
	public string title;

	public string body;

	public string[] buttons;

	public int width;

	public int height;

	public bool modal;

	public bool draggable;

	public bool resizeable;

	public UIPosition position;

	public OnDialogEvent onDialogEvent;

	public _PopupDialog(PopupDialog source)
	{
		title = source.title;
		body = source.body;
		buttons = source.buttons;
		width = source.width;
		height = source.height;
		modal = source.modal;
		draggable = source.draggable;
		resizeable = source.resizeable;
		position = source.position;
		// The handler is never copied from the source; it always starts null and must be assigned
		// afterwards.
		onDialogEvent = null;
	}
}
