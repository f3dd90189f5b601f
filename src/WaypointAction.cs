/*
 * Two-step recall action whose waypoint logic runs only when this is not a client. The first
 * activation marks the owner's position, drops an optional deployable and starts a lifetime timer.
 * The next activation before that timer runs out warps the owner back to the mark and ends the
 * deployable's lifetime. After the warp, or once the lifetime has passed, the next activation sets
 * a new mark. Activation is refused in EdgeAlternateWorld.
 */
using UnityEngine;

[Factory("Actions", "WaypointAction")]
public class WaypointAction : Action {

	private Timer waypointTimer = new Timer(0);
	private string deployableGUID = string.Empty;
	/// <summary>
	/// Vector2.zero stands for "no mark", so the first activation always takes the placing branch.
	/// </summary>
	private Vector2 waypointPos = Vector2.zero;
	private Deployable waypointDeployable;
	
	public WaypointAction() {
	}
	
	public override bool OnActivate () {
		if (owner.currentWorld is EdgeAlternateWorld)
        {
          BannerTextUIAPI.AddInfoBannerText("Waypoint fizzles.");
            this.activated = false;
            // Returning false here skips base.OnActivate.
            return false;
        }
		actionData.customData.getString("DeployableGUID", out deployableGUID, string.Empty);

        if (!gc.net.IsClient)
		{
			if (waypointTimer.expired() || waypointPos == Vector2.zero)
			{
				//set waypoint deployable
				if (deployableGUID != string.Empty)
				{
					Vector2 fireDir = Vector2.zero;

					if (owner.Container.getActiveTool () != null) {
							// The deployable is launched toward the tool's muzzle when a tool is
							// active, and toward the world mouse position otherwise.
							fireDir = (owner.GetMuzzlePosition () - owner.pos).normalized;
					} else {
							fireDir = (gc.system.WorldMousePosition - owner.pos).normalized;
					}

					DeployableData deployableData = EGame.i.getDatabase().getTangible<DeployableData>(deployableGUID);
				
					if (deployableData != null) {
							waypointDeployable = EGame.i.getDeployableFactory ().Create (deployableData, owner.currentWorld, owner.pos.x, owner.pos.y);
							if (waypointDeployable != null) {
									waypointDeployable.deployVector = fireDir;
							}
					}
				}

				waypointPos = owner.pos;
				//force waypoint after 10 minutes
				float lifetimeSeconds = 600f;
				// Lifetime defaults to 600 when customData has no value for it.
				actionData.customData.getFloat("Lifetime", out lifetimeSeconds, 600);
				waypointTimer.set(lifetimeSeconds);
				owner.ApplyEffect("WaypointFade", owner);
			}
			else if (!waypointTimer.expired() && waypointPos != Vector2.zero)
			{
				// A server sends the effect over the network; a host that is neither client nor
				// server plays it locally.
				if (gc.net.IsServer) {
					owner.Network.ToggleEffect (PlayerEffect.WaypointTeleportOut, true);
				} else {
					owner.SFX.ToggleEffect(PlayerEffect.WaypointTeleportOut, true);
				}

        // Expiring the timer first makes the next activation place a new mark.
        waypointTimer.forceDone();
				EGame.i.WarpEntity(waypointPos, owner, owner.currentWorld, false, true);

                // Ends the deployable's lifetime, so the marker goes away along with the used
                // waypoint.
                if (waypointDeployable != null && waypointDeployable.script != null)
                {
                    ((DeployableDummy)waypointDeployable.script).myLifeTime.forceDone();
                }
				
				if (gc.net.IsServer) {
					owner.Network.ToggleEffect (PlayerEffect.WaypointTeleportIn, true);
				} else {
						owner.SFX.ToggleEffect (PlayerEffect.WaypointTeleportIn, true);
				}
			}
		}
		
		// Clients reach this line directly, having done no waypoint work.
		return base.OnActivate ();
	}

}
