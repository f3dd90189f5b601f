/*
 * Recalls the owner to the master pod. Activation sets the warp delay and remembers where the
 * owner stood. Each update cancels on movement. When the delay expires it charges energy and
 * starts a teleport-out effect, then after sfxTimer it warps the owner to the pod in the
 * overworld.
 */
using UnityEngine;

/// <summary>
/// Warps the owner back to the master pod after a short delay, as long as the owner stands still and has enough energy
/// </summary>
[Factory("Actions", "RecallAction")]
public class RecallAction : Action
{
	Vector2 startPos;
	bool warpInProgress;
	Vector2 podPosition;
	Timer timeToWarp = new Timer(0);
	Timer sfxTimer = new Timer(0.33);

	public override bool OnActivate ()
	{
		float warpTime = 0f;
		// warpTime defaults to 5, and energyCost below defaults to 100.
		actionData.customData.getFloat("warpTime", out warpTime, 5f);
		timeToWarp.set(warpTime);
		startPos = owner.pos;
		BannerTextUIAPI.AddInfoBannerText("Recalling to pod...");
		return base.OnActivate();
	}

	public override void OnUpdate ()
	{
		// Only non-clients run the recall logic.
		if(gc.net.IsClient) return;

		//moving cancels the recall
		if(Vector2.Distance(startPos, owner.pos) > 1f){
			activated = false;
			timer.forceDone();
			BannerTextUIAPI.AddInfoBannerText("Recall cancelled");
			return;
		}

		if(!warpInProgress && timeToWarp.expired()){
			podPosition = EGame.i.GetMasterPod().placeable.GetPosition();
			int energyCost = 0;
			actionData.customData.getInt("energyCost", out energyCost, 100);
			if(owner.energy < energyCost){
				BannerTextUIAPI.AddInfoBannerText("Not enough energy to recall");
				timer.forceDone();
				return;
			}
			owner.drainEnergy(energyCost, owner);
			if(gc.net.IsServer)
				owner.Network.ToggleEffect(PlayerEffect.VectorTeleportOut, true);
			else
				owner.SFX.ToggleEffect(PlayerEffect.WaypointTeleportOut, true);
			warpInProgress = true;
			// sfxTimer gives the teleport-out effect 0.33 to play before the warp.
			sfxTimer.reset();
		}

		if(warpInProgress && sfxTimer.expired()){
			warpInProgress = false;
			activated = false;
			podPosition = EGame.i.GetMasterPod().placeable.GetPosition();
			timer.reset();
			EGame.i.WarpEntity(podPosition, owner, EGame.i.getOverworld(), false, true);
			if(gc.net.IsServer)
				owner.Network.ToggleEffect(PlayerEffect.WaypointTeleportIn, true);
			else
				owner.SFX.ToggleEffect(PlayerEffect.WaypointTeleportIn, true);
		}
	}
}
