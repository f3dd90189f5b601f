/*
 * Forwards kit slot changes to the UI on the client, running the work on the main thread.
 */
using Coherent.UI.Binding;

public class KitUIAPI
{
	public static void Bind()
	{
	}

	public static void onKitUpdated(ActionEvent evt, int slot, float actionCooldown, Item item)
	{
		// Servers have no UI, so nothing is sent.
		if(gc.net.IsServer) return;

		ThreadEvents.Main(() => {
			switch( evt )
			{
				case ActionEvent.ActionChange:

				// An empty slot sends kitUpdateAtSlot with only the slot number; this return ends
				// just the lambda.
				if( item == null || item.isEmpty() )
				{
					UIManager.v.TriggerEvent("kitUpdateAtSlot", slot);
					return;
				}

				string keybind = "E";

				// Slots 0 to 4 show their mapped key, and higher slots keep "E".
				if( slot < 5 )
				{
					keybind = EGame.i.keyMapper.GetMainKey( KeyActions.ActionKeys[ slot ] ).ToString();
				}

				KitUIInfo data = new KitUIInfo{
					guid = item.TangibleGUID,
					icon = item.getTangibleData().icon,
					cooldown = actionCooldown,
					keybind = keybind,
				};
				
				UIManager.v.TriggerEvent("kitUpdatedAtSlot", slot, data);

				break;

				case ActionEvent.ActionActivated:
				UIManager.v.TriggerEvent("kitCooldown", slot);
				break;

				case ActionEvent.ActionToggleOn:
				UIManager.v.TriggerEvent("kitToggleOn", slot);
				break;

				case ActionEvent.ActionToggleOff:
				UIManager.v.TriggerEvent("kitToggleOff", slot);
				break;

			}
		});
	}
}
