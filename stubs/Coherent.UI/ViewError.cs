// Stand-in for Coherent UI's Coherent.UI.ViewError (an error the view reports).
namespace Coherent.UI
{
	public class ViewError
	{
		public string Error;
	}
}
