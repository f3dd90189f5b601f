// Stand-in for Coherent UI's Coherent.UI.CoherentHandle (a handle to the texture a view draws into).
namespace Coherent.UI
{
	public class CoherentHandle
	{
	}
}
