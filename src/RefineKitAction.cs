/// <summary>
/// This action probably needs some adjusting, it should probably be moved back to a toggle-based action, since the player is considered "inactive" after clicking out of the inventory, however an option is provided in the item data already to set the inventory flags required for the kit to work
/// </summary>
[Factory("Actions", "RefineKitAction")]
public class RefineKitAction : Action
{
	/// <summary>
	/// This probably is basic enough, nothing special here
	/// </summary>
	/// <returns></returns>
	public override bool OnActivate ()
	{
		// Returns true without calling base.OnActivate, so the base activation steps never run.
		return true;		
	}
}
