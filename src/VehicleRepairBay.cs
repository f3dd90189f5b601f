/*
 * Heals nearby vehicles on a timer from a placeable, with the work done only on the server or in a
 * local game. Each time the timer expires, the bay checks its power and terraforming conditions
 * and switches the placeable between "Activated" and "Deactivated". When active, it heals the
 * first damaged vehicle in range whose data GUID is in the repair list. Animation changes are
 * broadcast, and clients, which skip OnUpdate, apply them in OnReceiveMessage.
 */
using UnityEngine;
using Lidgren.Network;


[Factory("Placeables", "VehicleRepairBay")]
	public class VehicleRepairBay : PlaceableScript
	{
		VehicleRepairBayData repairBayData;
		bool active = false;
		Vehicle checkVehicle = null;

		/// <summary>
		/// The 30 is only an initial period; OnInit replaces it with the data's repairTime.
		/// </summary>
		Timer repairTimer = new Timer(30.0);

		/// <summary>
		/// The buffer is passed by ref to getEntitiesInRange, and the loop treats the first null
		/// entry as the end of the results.
		/// </summary>
		Entity[] nearEntities = new Entity[10]; //No magic numbers, I know, but I don't expect these values to change for the entire project.


		public VehicleRepairBay()
		{

		}

		public override void OnInit()
		{
			this.repairBayData = (VehicleRepairBayData)base.placeable.data;
			repairTimer.set(repairBayData.repairTime);
			UpdateAnimation("Deactivated");
		}

		public override void OnPlaced(PlayerEntity placer)
		{
			// The warning appears only for the local player who placed the bay, and only when its
			// data names a power node.
			if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer())
			{
				BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " will not function without Power!");
			}
		}

		public override void OnWorldReady()
		{

		}

		public override void OnPreSave()
		{
			
		}

		public override void OnPostLoad()
		{
			
		}

		public override void OnDamageDisabled()
		{
			
		}

		public override bool CanActivate()
		{
			return placeable.IsPowered();
		}

		public override void OnActivate(PlayerEntity activator)
		{

		}
		public override void OnUpdate()
		{
			if (gc.net.IsClient)
				return;
			if (repairTimer.expired())
			{
				// Resetting first makes the next check a full period away, whether or not the bay
				// turns out to be active.
				repairTimer.reset();
				if (!IsActive())
				{
					UpdateAnimation("Deactivated");
					return;
				}

				UpdateAnimation("Activated");


				placeable.world.getEntitiesInRange(placeable.Middle, 10f, null, ref nearEntities);

				for (int i = 0; i < nearEntities.Length; i++)
				{
					if (nearEntities[i] == null)
						break;

					if (nearEntities[i].entityTypeID == (int)EntityType.Vehicle)
					{
						checkVehicle = (Vehicle)nearEntities[i];
						// Full-health vehicles and those not in the repair list are skipped. The
						// break after a heal limits each period to one vehicle. For example, with
						// repairAmount 5 and repairTime 30, a vehicle at 90 of 100 health needs
						// two periods.
						if (checkVehicle.health >= checkVehicle.maxHealth)
							continue;

						if (!IsInGuidList(checkVehicle.data.guid))
							continue;

						checkVehicle.sendReceiveHeal(repairBayData.repairAmount, checkVehicle);
						break;
					}
				}

			}

		}

		public override void OnReceiveMessage(NetIncomingMessage msg)
		{
			switch ((ServerPacket)msg.ReadByte())
			{
				case ServerPacket.ANIMATION:
					UpdateAnimation(msg.ReadString());
					break;
			}
		}

		private bool IsActive()
		{
			// Power matters here only when requireCommandCenter is set.
			if (repairBayData.requireCommandCenter && !placeable.IsPowered())
				return false;

			if (repairBayData.requireTerraformed)
			{
				// The terraform requirement is checked only in the overworld. The planetoid is
				// found at the rounded coordinates of the bay's middle, and a missing planetoid
				// counts as not terraformed.
				if(EGame.i.getOverworld() == placeable.world)
				{
					int xx = Mathf.RoundToInt(placeable.Middle.x);
					int yy = Mathf.RoundToInt(placeable.Middle.y);
					
					Planetoid p = EGame.i.getOverworld().magnetosphere.getPlanetoid(xx, yy);
					if(p == null || !p.Flag.IsFlagSet(PlanetoidFlag.Terraformed))
						return false;
				}
			}
			return true;
		}

		public void GetTooltip(ref string title, ref string body)
		{
			title = "Repair Station";
			body += "\n\nRepairs:" + repairBayData.repairAmount + " health every " + repairBayData.repairTime + " seconds" + "\n";
			if (active)
				body += "[Activated] \n";
			else
				body += "[Deactivated] \n";
		}

		private bool IsInGuidList(string guid)
		{
			// A null list means nothing is repairable. Matching is exact, case-sensitive string
			// equality.
			if (repairBayData.repairList == null)
				return false;
			for (int i = 0; i < repairBayData.repairList.Length; i++)
			{
				if (guid == repairBayData.repairList[i])
					return true;
			}
			return false;
		}

		private void UpdateAnimation(string newAnim)
		{
			// Switches only when the named animation exists and isn't already current, so repeated
			// calls leave a running animation alone.
			if (placeable.animations.ContainsKey(newAnim) && placeable.currentAnimation != placeable.animations[newAnim])
				placeable.currentAnimation = placeable.animations[newAnim];

			// The server forwards every requested name, even one this placeable lacks, and clients
			// apply it through OnReceiveMessage.
			if (gc.net.IsServer)
			{
				NetOutgoingMessage message = gc.net.CreateMessage((int)NetChannel.Entities);
				message.Write((byte)ServerPacket.ANIMATION);
				message.Write(newAnim);
				placeable.SendMessage(message, true);
			}
		}

	}
