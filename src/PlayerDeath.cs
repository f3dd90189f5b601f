/*
 * Tracks a player through three phases, alive, incapacitated and dead, and moves them back to
 * alive by resurrection or cryopod respawn. Kill or OnKilled puts the player into the
 * incapacitated state. From there, Update drains resurrectProgress until IncappedToDeath runs,
 * while ApplyResurrectProgress from a helper can push it up to Resurrect. IncappedToDeath leads
 * through PickRespawn and PickSpawnType dialogs to Respawn. Clients forward each decision through
 * player.Network, while the host does the pod work itself. The same instance also drives this
 * player's side of reviving someone else, through DoingResurrect and Update.
 */
using UnityEngine;

public class PlayerDeath 
{
	/// <summary>
	/// Subtracted from resurrectProgress each time bleedTick expires while incapacitated, so a
	/// fresh incap at 0 reaches the -100 death threshold after 20 expiries.
	/// </summary>
	public const int BLEED_PER_TICK = 5;
	/// <summary>
	/// Amount sent to the target on each resurrectTick while this player is reviving someone.
	/// </summary>
	public const int RESURRECT_PER_TICK = 15;

	private PlayerEntity player;

	private bool dead = false;
	/// <summary>
	/// Set by Kill and cleared by PickRespawn, Resurrect and ResetPlayer; Update only bleeds and
	/// draws the bar while it is true.
	/// </summary>
	public bool incapped = false;

	/// <summary>
	/// Runs from -100 (bled out) to 100 (resurrected); Kill restarts it at 0.
	/// </summary>
	public int resurrectProgress = 0;

	private Timer bleedTick = new Timer(1);

	/// <summary>
	/// Set only by DoingResurrect; non-null while this player is reviving another player, and
	/// cleared by Update when the revive is interrupted.
	/// </summary>
	private PlayerEntity resurrectTarget;
	private Timer resurrectTick = new Timer(1);
	/// <summary>
	/// Captured when reviving starts; any change in player.pos cancels the revive in Update.
	/// </summary>
	private Vector2 resurrectPosition = Vector2.zero;
	private AnimationEffect resurrectBar;

	public PlayerDeath(PlayerEntity player)
	{
		this.player = player;
	}

	public bool Incapped
	{
		get
		{
			return incapped;
		}
	}

	/// <summary>
	/// True both while incapacitated and after PickRespawn until ResetPlayer clears dead.
	/// </summary>
	public bool Downed
	{
		get
		{
			return dead || incapped;
		}
	}

	/// <summary>
	/// Any value of -101 or below is a sentinel that removes the bar; other values create the bar
	/// on first use and pick a frame from the progress.
	/// </summary>
	public void UpdateResurrectBar(int val)
	{
		// remove bar
		if(val <= -101)
		{						
			if(resurrectBar != null)
			{
				resurrectBar.done = true;
				resurrectBar = null;
			}
			return;
		}
		if(resurrectBar == null)
		{	
			// The bar is paused so its frame is driven only by setFrame below, not by playback.
			resurrectBar  = new AnimationEffect(0, 0, "digitalBar", 64,16, 0.11f,Animation.ToFrom(0,11), true);
			resurrectBar.Pause = true;
			resurrectBar.transformFlip = false;
			player.effects.addEffect(EffectDepth.Last, resurrectBar);			
		}			
		
		// Maps progress to 0..1 inverted: -100 gives 1 and frame 11, 0 gives 0.5 and frame 5, 100
		// gives 0 and frame 0.
		float frame = Mathf.Abs((val + 100) / 200f - 1);
		resurrectBar.setFrame(Mathf.FloorToInt(11 * frame));
					
		// Only the local client echoes the value, so remote copies fed through
		// SetResurrectProgress show the same bar without sending it back.
		if(gc.net.IsClient && EGame.i.getLocalPlayer() == player)
		{
			player.Network.SendResurrectSet(val);
		}		
	}

	public void OnKilled()
	{
		// Guards against repeated kill events while already down.
		if(dead ||incapped) return;

		player.shield = 0;
		if(player == EGame.i.getLocalPlayer())
			StatsUIAPI.SendShieldChange(0, player.maxShield);
		Kill();		

		if (gc.net.IsClient)
			player.Network.SendKilled();

		// Pressing the button ends the incapacitated phase early; otherwise Update reaches
		// IncappedToDeath once progress bleeds down to -100.
		PopupDialogUI.Open(new PopupDialog()
        {
            title = "YOU HAVE DIED",
            body = "You died and can no longer function.\nA Cryopod will respawn you if you died with one equipped.",
            buttons = new string[] { "Ok."},
            position = new UIPosition() { my = Anchor.CENTER, at = Anchor.CENTER, of = Pivot.SCREEN },
            onDialogEvent = (int buttonIndex) =>
            {
                IncappedToDeath();
            }
        });
	}

	/// <summary>
	/// Ends the incapacitated phase: removes the bar, unlocks lore, and then asks for a respawn
	/// choice, from the host on a client or directly on the host.
	/// </summary>
	public void IncappedToDeath()
	{			
		if(EGame.i.getLocalPlayer() == player)
		{
			SteamAPI.CSteamAchievements_ProgressStat("PLAY_OUT");
		}

		UpdateResurrectBar(-101);		
		player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("PLAYERDID"));		
		// Quest events are recorded only where gc.net.IsClient is false.
		if(!gc.net.IsClient){
			EGame.i.RecordEvent("QUEST; You died");
			player.Stats.quests.SendGameEvent(QuestGameEvent.Died, null);
		}
		
		player.SFX.ToggleEffect(PlayerEffect.DownEffect, false);

		if(gc.net.IsClient)
		{
			player.Network.SendPickRespawn();
		}		
		else
		{
			// On the host, the rod counts of the bound and master pods and the player's rounded
			// distances to them are gathered for PickRespawn.
			Cryopod master = EGame.i.GetMasterPod();
			Cryopod boundPod = EGame.i.GetPod(player.boundPod);
			bool masterBound = boundPod == master;
			
			PickRespawn(masterBound, boundPod.Rods, master.Rods, 
					Mathf.RoundToInt(Vector2.Distance(boundPod.placeable.Middle, player.pos)),
				Mathf.RoundToInt(Vector2.Distance(master.placeable.Middle, player.pos)));
		}
	}
	
	public void SetResurrectProgress(int value)
	{
		resurrectProgress = value;
		UpdateResurrectBar(value);
	}
	
	/// <summary>
	/// Adds the bleed amount on top, so a revive tick of RESURRECT_PER_TICK nets +20; from 0, five
	/// such ticks reach 100 and resurrect.
	/// </summary>
	public void ApplyResurrectProgress(int amount)
	{
		resurrectProgress += amount + BLEED_PER_TICK;
		if(resurrectProgress >= 100)
		{			
			Resurrect();
		}
		// Resetting the bleed timer on every revive tick delays the next bleed subtraction in
		// Update.
		bleedTick.reset();
	}
	
	public void Kill()
	{		
		player.Stats.DeactivatePack();				
		// Setting incapped starts the bleed and bar logic in Update; control stays locked until
		// Resurrect or ResetPlayer.
		incapped = true;
		player.SFX.ToggleEffect(PlayerEffect.DownEffect, true);
		player.Control.Lock();
		bleedTick.reset();
		resurrectProgress = 0;
		player.setAnimation(PlayerAnimations.Dead);
		if(player.IsMale)
			gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("MALE_DEATH"), player.pos);
		else
			gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("FEMALE_DEATH"), player.pos);
	}
	
	public void PickRespawn(bool masterBound, int boundRods, int masterRods, int boundDistance, int masterDistance)
	{		
		// Moves from incapacitated to dead, so Update stops bleeding while Downed stays true.
		incapped = false;
		dead = true;
		
		Debug.Log(boundRods + "   " + masterRods + "  " + boundDistance + "  " + masterDistance);
		player.Control.Lock();		
		// Remote copies on a client only change state; the local player or host shows the dialogs.
		if(gc.net.IsClient && EGame.i.getLocalPlayer() != player)
			return;
						
		// When the bound pod is the master pod there is nothing to choose, so the master rods are
		// used with boundPod false.
		if(masterBound)
		{
			PickSpawnType(masterRods, false);			
		}else
		{
		
			string masterRodText = "Master Rods:" + masterRods + "\n";
			string boundRodText = "Bound Rods:" + boundRods + "\n";
			PopupDialogUI.Open(new PopupDialog()
	        {
	            title = "Pick Cryopod",
	            body = "Master or bound cryopod?",
	            buttons = new string[] { masterRodText, boundRodText},
	            width = 480,
	            height = 240,
	            position = new UIPosition() { my = Anchor.CENTER, at = Anchor.CENTER, of = Pivot.SCREEN },
	            onDialogEvent = (int podIndex) =>
	            {
					int rods;
					// Button 0 is the master pod and button 1 the bound pod, matching the button
					// order above.
					if(podIndex == 0)
						rods = masterRods;
					else
						rods = boundRods;
						
	                PickSpawnType(rods, !(podIndex == 0));
	            }
	        });
		}			
	}
	
	/// <summary>
	/// Offers the spawn-method dialog only when the chosen pod has rods; with zero rods it goes
	/// straight to a respawn with warpToPod true.
	/// </summary>
	private void PickSpawnType(int rods, bool boundPod)
	{			
		
		if(gc.net.IsClient && EGame.i.getLocalPlayer() != player)
			return;
			
		if(rods != 0)
		{
			//bound means respawn in bound pod - if no rods, don't give option
			PopupDialogUI.Open(new PopupDialog()
	        {
	            title = "Pick Spawn Option",
	            body = "Choose a method to spawn with:\n- Warp: warp to the selected pod using a Cryopod Rod.\n- Travel: Travel on foot to the selected pod without consuming a rod.",
	            buttons = new string[] {"Warp", "Travel"},
	            width = 400,
	            height = 240,
	            position = new UIPosition() { my = Anchor.CENTER, at = Anchor.CENTER, of = Pivot.SCREEN },
	            onDialogEvent = (int buttonIndex) =>
	            {
					// Button 0 passes warpToPod false and button 1 passes true; a client sends the
					// choice, and the host respawns directly.
					if(gc.net.IsClient)
					{
						player.Network.SendRespawn(boundPod, !(buttonIndex == 0));
					}else						
						Respawn(boundPod, !(buttonIndex == 0));
	            }
	        });
		}
		else
		{
			if(gc.net.IsClient)
			{
				player.Network.SendRespawn(boundPod, true);
			}else						
				Respawn(boundPod, true);
        }
	}	
	
	/// <summary>
	/// Runs on the host with the full pod logic, and on remote client copies only as a state reset.
	/// </summary>
	public void Respawn(bool boundPod, bool warpToPod)
	{						
		if(boundPod && !warpToPod)
		{
			player.SFX.ToggleEffect(PlayerEffect.RodRespawn, true);
		}
					
		if(gc.net.IsClient && EGame.i.getLocalPlayer() != player)
		{
			ResetPlayer();
			return;
		}
		
		Vector2 spawnPos = player.pos;
		World world = player.currentWorld;
		if(!gc.net.IsClient)
		{
			Cryopod pod = null;
			if(boundPod)
				pod = EGame.i.GetPod(player.boundPod);
			else
				pod = EGame.i.GetMasterPod();
			
			// A pod with no rods forces warpToPod true, whatever was chosen.
			if(pod.Rods == 0)
				warpToPod = true;
			
			CryopodData data = pod.placeable.data as CryopodData;
			Debug.Log("Pod Respawning! - " + player.name + " bound: " + boundPod  + " warp: " + warpToPod);
			// A false return from pod.Respawn applies the pod's emptyEffect, and a true return
			// applies its rodEffect; each applies only when its name is not empty.
			if(!pod.Respawn(player, warpToPod))
			{
				if(data.emptyEffect != string.Empty)
					player.statusEffects.ApplyEffect(data.emptyEffect, player, null);
			}else if(data.rodEffect != string.Empty)
				player.statusEffects.ApplyEffect(data.rodEffect, player, null);
					
			// Restores a fraction of each maximum, truncated by the int cast; for example,
			// maxHealth 200 with restoreHealthPercent 0.25 heals 50.
			player.receiveHeal((int)(player.maxHealth * data.restoreHealthPercent), player);
			player.ShieldHeal((int)(player.maxShield * data.restoreShieldPercent));
			player.chargeEnergy((int)(player.maxEnergy * data.restoreEnergyPercent), player);

			AvatarSave save;
			if(gc.net.IsServer)
				save = player.playerLink.avatarSave;
			else save = EGame.i.GetAvatarSave();
			
			// Removes whatever negative effect is found at indices 0 through 3.
			for(int i = 0; i < 4; i ++)
			{
				StatusEffect s = player.statusEffects.GetNegitiveEffect(i);
				if(s != null)
					player.statusEffects.RemoveEffect(s, true);
			}
		}
		
			
		ResetPlayer();		
		
		if(UIManager.v != null)
		{
			// Closing UI is queued through ThreadEvents.Main so it runs on the main thread.
			ThreadEvents.Main(()=>{
				PopupDialogUI.Close();
				UIManager.v.TriggerEvent("CLOSE_CQUEST");
			}, null);		
		}
	}
	
	/// <summary>
	/// Does three separate jobs each call: drawing this player's own bar, bleeding on bleedTick,
	/// and sending revive ticks to a target on resurrectTick.
	/// </summary>
	public void Update()
	{
		if(incapped)
			UpdateResurrectBar(resurrectProgress);
		
		if(incapped && bleedTick.expired())
		{
			resurrectProgress -= BLEED_PER_TICK;
			if(resurrectProgress <= -100)
				IncappedToDeath();
			bleedTick.reset();
		}
		
		if(resurrectTarget != null && resurrectTick.expired())
		{
			// The revive stops if the target is no longer incapacitated or this player has moved
			// at all, since the positions are compared exactly.
			if(!resurrectTarget.Death.Incapped || resurrectPosition != player.pos)
			{
				player.SFX.ToggleEffect(PlayerEffect.IncapRecovery, false);
				resurrectTarget = null;
			}else
			{
				resurrectTarget.Network.SendResurrectProgress(RESURRECT_PER_TICK);
			}
			
			resurrectTick.reset();
		}
	}
	
	/// <summary>
	/// Returns to alive at half health and half energy; the network message, control unlock and
	/// popup close happen only for the local player.
	/// </summary>
	public void Resurrect()
	{
		UpdateResurrectBar(-101);
		incapped = false;
		resurrectProgress = 0;
		player.health = player.maxHealth / 2;
		player.energy = player.maxEnergy / 2;
		player.receiveHeal(0, player);
		player.chargeEnergy(0, player);
		if(player == EGame.i.getLocalPlayer())
		{
			if(gc.net.IsClient)
				player.Network.SendResurrect();
			player.SFX.ToggleEffect(PlayerEffect.DownEffect, false);
			player.Control.Unlock();
			PopupDialogUI.Close();
		}
	}
	
	/// <summary>
	/// Clears both state flags, unlocks control, refills health and energy to maximum and removes
	/// the bar; it is the shared end of every respawn path.
	/// </summary>
	private void ResetPlayer()
	{
		player.vel = Vector2.zero;
		incapped = false;
		dead = false;
		player.Control.Unlock();		
		player.receiveHeal(player.maxHealth, player);
		player.chargeEnergy(player.maxEnergy, player);
		UpdateResurrectBar(-101);
	}

	/// <summary>
	/// Starts reviving the target; Update then sends RESURRECT_PER_TICK to it each time
	/// resurrectTick expires, until it is interrupted.
	/// </summary>
	public void DoingResurrect(PlayerEntity resurrectTarget)
	{
		this.resurrectTarget = resurrectTarget;
		player.SFX.ToggleEffect(PlayerEffect.IncapRecovery, true);
		resurrectPosition = player.pos;
	}
}
