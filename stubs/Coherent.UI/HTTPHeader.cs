// Stand-in for Coherent UI's Coherent.UI.HTTPHeader (a header of a page load's answer).
namespace Coherent.UI
{
	public class HTTPHeader
	{
	}
}
