// Stand-in for the Fabric audio middleware's event names (Fabric.EventManager): the game passes them as sound names
// to its own PlaySound/PlayLoop/StopLoop, which look them up among its sound data.
namespace Fabric
{
	public static class EventManager
	{
		public const string LAYER_BUSY = "LAYER_BUSY";
		public const string ROBOT_ROCKET_DROP = "ROBOT_ROCKET_DROP";
		public const string ROBOT_ROCKET_MISISLE_FLY = "ROBOT_ROCKET_MISISLE_FLY";
	}
}
