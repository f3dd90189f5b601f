/*
 * Connects the vehicle UI to the local player's vehicle. Bind hooks two UI events: one swaps seats
 * and one opens the mounted vehicle's sack. The other methods show the vehicle panel, hide it or
 * push stat updates, each queued onto the main thread through ThreadEvents.Main and skipped when
 * UIManager.v is null.
 */
using UnityEngine;
using Coherent.UI;
using Coherent.UI.Binding;

	public class VehicleUIAPI
	{
		public VehicleUIAPI()
		{
		}

		public static void Bind()
		{
			
			UIManager.RegisterEvent("openFuel", OpenFuel);
			UIManager.RegisterEvent("pilotPassengerSwap", SwapSeat);

		}

		public static void SwapSeat()
		{
			if(EGame.i.getLocalPlayer() == null)
				return;
			
			Vehicle localVehicle = EGame.i.getLocalPlayer().mounted;
			Vehicle localPassengerVehicle = EGame.i.getLocalPlayer().passengerIn;
			
			// Piloting takes precedence: a player who is both mounted and a passenger swaps from
			// the pilot seat.
			if(localVehicle != null)
			{
				localVehicle.SwapPilotPassenger(EGame.i.getLocalPlayer());
			}
			else if(localPassengerVehicle != null)
			{
				localPassengerVehicle.SwapPassengerPilot(EGame.i.getLocalPlayer());
			}
		}

		public static void OpenFuel()
		{
			if (EGame.i.getLocalPlayer() == null)
				return;

			if (EGame.i.getLocalPlayer().mounted == null)
				return;

			Vehicle localVehicle = EGame.i.getLocalPlayer().mounted;

			// A server or local game opens the sack directly, while a client requests it through
			// the player's playerLink.
			if (!gc.net.IsClient)
			{
				ChestUIAPI.OpenChest(localVehicle.vehicleSack);
			} else
			{
				EGame.i.getLocalPlayer().playerLink.OpenVehicleChest(localVehicle);
			}
		}

		public static void Mounted(Vehicle vehicle, bool isPilot, bool hasPassagerSlot, VehicleStats stats)
		{
			if (UIManager.v == null) return;
			ElementLayout layout = new ElementLayout();

			layout.AddTitle(vehicle.data.name);
			layout.AddParagraph((vehicle.data as VehicleData).info, null);

			// The title and description layout is attached to stats before the event, so the panel
			// receives text and numbers together.
			stats.info = layout.GetInfoObject();

			
			ThreadEvents.Main(delegate
			                  {
								UIManager.v.TriggerEvent<bool, bool, VehicleStats>("showVehicleOptions", isPilot, hasPassagerSlot, stats);
								
							});
		}

		public static void Dismounted(Vehicle mounted)
		{
			if (UIManager.v == null) return;
			
			ThreadEvents.Main(delegate
			                  {
				// Closing the sack here keeps its chest view from staying open after the player
				// leaves the vehicle.
				ChestUIAPI.CloseChest(mounted.vehicleSack);
				UIManager.v.TriggerEvent("hideVehicleOptions");
			});
		}
		
		public static void UpdateStats(VehicleStats stats)
		{
			if (UIManager.v == null) return;
			
			ThreadEvents.Main(delegate
			                  {
				UIManager.v.TriggerEvent<VehicleStats>("updateVehicleStats", stats);
			});
		}
	}
