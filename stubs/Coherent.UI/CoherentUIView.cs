// Stand-in for Coherent UI's CoherentUIView (the component that shows an HTML page over a camera): no page is drawn;
// when the component starts, its view is created and the page counts as loaded (ReadyForBindings, then FinishLoad),
// so scripts that listen (UIManager) must be on the GameObject before it.
using Coherent.UI;
using UnityEngine;

public class CoherentUIView : MonoBehaviour
{
	public bool ReceivesInput;
	public int Width => Screen.width;
	public int Height => Screen.height;
	public ViewListener Listener = new ViewListener();
	public View View { get; private set; }

	void Start()
	{
		Reload(false);
	}

	// a new page: handlers bound to the old one are gone, bindings are made again
	public void Reload(bool ignoreCache)
	{
		// ignoreCache is ignored here, unlike Coherent UI's reload.
		View = new View();
		Listener.Load("ui");
	}

	public float WidthToCamWidthRatio(float camWidth) => Width / camWidth;
	public float HeightToCamHeightRatio(float camHeight) => Height / camHeight;
}
