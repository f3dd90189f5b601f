/*
 * Manages a player's visual and audio effects. Setup must run first: it creates the looping
 * indicators, hidden, and attaches them to the player's SpriteEffectManager. ToggleEffect switches
 * those indicators on or off by PlayerEffect value and, when visibility changes for the local
 * client player, forwards the toggle through player.Network so other clients can replay it.
 * Teleport effects are placed separately as one-shot animations in the world's spriteEffects at
 * the player's current position, so they stay behind when the player moves. The other Do and Add
 * methods fire one-shot animations or sounds on demand.
 */
using UnityEngine;

public class PlayerEffects
{
	AnimationEffect energyWarning;
	AnimationEffect fallWarning;
	AnimationEffect downedEffect;
	AnimationEffect damageWarning;
	AnimationEffect respawnEffect;
	AnimationEffect underWaterEffect;
	AnimationEffect typingEffect;
	AnimationEffect adminEffect;
	AnimationEffect teleportOut;
	AnimationEffect teleportIn;
	AnimationEffect incapRecovery;
	AnimationEffect receivedHealing;
	AnimationEffect inertialField;
	/// <summary>
	/// The player's own effect layer, used for every effect except teleports, which go to
	/// player.EOSWorld.spriteEffects.
	/// </summary>
	SpriteEffectManager effectsManager;
	
	PlayerEntity player;
	
	public PlayerEffects()
	{
	}
	
	/// <summary>
	/// Every indicator created here loops and starts hidden; ToggleEffect only flips visibility, so
	/// these objects are reused for the player's lifetime and fields stay null until this runs.
	/// </summary>
	public void Setup(PlayerEntity player, SpriteEffectManager effects)
	{
		this.player = player;
		effectsManager =  effects;
		energyWarning = new AnimationEffect (0f,-1f, "Energy", 96,32, 0.11f, new int[]{0,1,2,3,4,5}, true);
		energyWarning.visible = false;
		effectsManager.addEffect(EffectDepth.Last,energyWarning);
		
		downedEffect = new AnimationEffect (0f,1, "DownedEffect", 128,128, 0.11f, new int[]{0,1,2,3,4,5}, true);
		downedEffect.visible = false;
		effectsManager.addEffect(EffectDepth.Last,downedEffect);	
		
		fallWarning = new AnimationEffect (0.5f,2f, "FallWarning", 128,128, 0.11f, new int[]{0,1,2,3,4,5}, true);
		fallWarning.visible = false;
		effectsManager.addEffect(EffectDepth.Last,fallWarning);	
				
		typingEffect = new AnimationEffect (1.2f,0.5f, "Typing", 64,64, 0.11f, new int[]{0,1,2,3,4,5,6,7}, true);
		typingEffect.visible = false;
		effectsManager.addEffect(EffectDepth.Last,typingEffect);		

		adminEffect = new AnimationEffect (0f,0.8f, "AdminEffect", 128,128, 0.11f, new int[]{0,1,2,3,4,5,6,7}, true);
		adminEffect.visible = false;
		effectsManager.addEffect(EffectDepth.Last,adminEffect);		


		damageWarning = new AnimationEffect (0f,0.8f, "Explosion", 128,128, 0.11f, new int[]{0,1,2,3,4,5}, true);
		damageWarning.visible = false;
		
		effectsManager.addEffect(EffectDepth.Last,damageWarning);

		incapRecovery = new AnimationEffect (0f,0.8f, "Incap", 64,64, 0.11f, new int[]{0,1,2,3,4,5}, true);
		incapRecovery.visible = false;
		
		effectsManager.addEffect(EffectDepth.Last,incapRecovery);
		
		receivedHealing = new AnimationEffect (0f,0.8f, "recovering", 128,128, 0.11f, new int[]{0,1,2,3,4,5}, true);
		receivedHealing.visible = false;
		
		effectsManager.addEffect(EffectDepth.Last,receivedHealing);
		
		inertialField = new AnimationEffect (0f,1.75f, "InertialField", 128,128, 0.11f, new int[]{0,1,2,3,4,5}, true);
		inertialField.visible = false;

		effectsManager.addEffect(EffectDepth.Last,inertialField);
	}
		
	/// <summary>
	/// Returns null when the player is in no world, and returns the running effect if a previous
	/// teleport-in has not finished, so repeated calls do not stack animations.
	/// </summary>
	public AnimationEffect AddTeleportIn()
	{
		if(player.EOSWorld == null) return null;		
		if(teleportIn != null && !teleportIn.isDone())
			return teleportIn;
		
		// Positioned in world coordinates at the player's position plus an offset, and not
		// looping, so it plays once in place.
		teleportIn = new AnimationEffect(player.pos.x + 0.5f,player.pos.y + 0.8f, "tpYellowIn", 128,128, 0.08f, 
			new int[]{0,1,2,3,4,5,6,7,8,9,10,11,12,13,14, 15, 16,17,18,19,20}
		,false);	
		player.EOSWorld.spriteEffects.addEffect(EffectDepth.Last,teleportIn);	
		// Only the local client player announces the effect; remote copies replay it through
		// ToggleEffect, which does not announce it again.
		if(player == EGame.i.getLocalPlayer() && gc.net.IsClient)
		{
			player.Network.ToggleEffect(PlayerEffect.TeleportIn, true);			
		}
		return teleportIn;
	}
	
	public AnimationEffect AddTeleportOut()
	{
		// Same reuse and world guard as AddTeleportIn, but for the teleport-out animation.
		if(player.EOSWorld == null) return null;		
		if(teleportOut != null && !teleportOut.isDone())
			return teleportOut;
		
		teleportOut = new AnimationEffect(player.pos.x + 0.5f,player.pos.y + 0.8f, "tpYellowOut", 128, 128, 0.08f, 
			new int[]{0,1,2,3,4,5,6,7,8,9,10,11,12,13}
		,false);
		player.EOSWorld.spriteEffects.addEffect(EffectDepth.Last,teleportOut);		
		
		if(player == EGame.i.getLocalPlayer() && gc.net.IsClient)
		{
			player.Network.ToggleEffect(PlayerEffect.TeleportOut, true);			
		}
			
		return teleportOut;
	}		

	public AnimationEffect AddTimer(float x, float y, float timeLength)
	{
		// Spreads the 11 frames evenly over timeLength; for example, 2.2 gives 0.2 per frame, and
		// the caller gets the effect to track or cancel.
		AnimationEffect timer = new AnimationEffect(x + 0.4f,y,"METER_20",20,20, timeLength / 11, new int[] {0,1,2,3,4,5,6,7,8,9,10}, false);
		timer.transformSpace = false;
		effectsManager.addEffect(EffectDepth.Last,timer);
		return timer;
	}
	
	public AnimationEffect AddArrow(float x, float y)
	{
		// Unlike the timer, this one loops until the caller ends it.
		AnimationEffect timer = new AnimationEffect(x + 0.5f, y,"Arrow",32,32, 0.1f, new int[] {0,1,2,3}, true);
		timer.transformSpace = false;
		effectsManager.addEffect(EffectDepth.Last,timer);
		return timer;
	}	

	public void DoLandSmoke()
	{
		// The y position offsets from player.pos by half the player's height minus 0.4.
		AnimationEffect land = new AnimationEffect (player.pos.x + 0.5f, player.pos.y + player.size.y / 2 - 0.4f, "LandSmoke",
			128,128,0.1f,new int[]{0,1,2,3},false);
		land.transformSpace = false;
		
		effectsManager.addEffect(EffectDepth.Last,land);
	}
		
	public void DoShieldCharge()
	{	
		Debug.Log("Playing Shield Charge effect!");
		AnimationEffect charge = new AnimationEffect (0.2f,1f, "ShieldCharge",
			128,128, .066f,new int[]{0,1,2,3,4,5,6,7,8},false);
			
		effectsManager.addEffect(EffectDepth.Last,charge);
        // The start sound plays only when shield is 0 and the full sound only when shield equals
        // maxShield; if maxShield is 0, both play.
        if (player.shield == 0)
        {
            Debug.Log("Playing First tick of shield charge sound");
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("RESTORE_SHIELD"),player.pos);
        }
		if(player.shield == player.maxShield)
		{
			Debug.Log("Playing End of shield charge sound");
			gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("SHIELD_UP"), player.pos);
		}
	}	
	
	public void DoShieldShatter()
	{
		Debug.Log("Shattering Shield!");
		AnimationEffect charge = new AnimationEffect (0.2f,1f, "ShieldBreak",
			128,128, .066f,new int[]{0,1,2,3,4,5,6,7,8},false);
			
		effectsManager.addEffect(EffectDepth.Last,charge);
	}
	
	public void DoPlaceableRemoveFX(float x, float y)
	{
		AnimationEffect anim = new AnimationEffect(x + 0.5f, y + 0.5f,"PlaceableRemoveFX", 
			100,100, 0.04f, new int[]{0,1,2,3,4,5}, false);
		
		anim.pivot = Vector2.zero;
		anim.transformSpace = false;
		effectsManager.addEffect(EffectDepth.Last, anim);
		
	}
	
	public void DoRespawnEffect(Vector2 pos)
	{
		// The pos argument only places the sound; the animation sits at the effect layer's origin
		// in the Foreground depth.
		respawnEffect = new AnimationEffect (0f,0f, "RESPAWN",128,160,0.1f,new int[]{
			0,1,2,3,4,5,6,7,8,9,10,
			11,12,13,14, 
			15,16,17,18,19},false);
		
		effectsManager.addEffect(EffectDepth.Foreground,respawnEffect);
		gc.system.sound.Play("EndAmbience", 0.1f, 1f, 1, 10, 20, 0, AudioRolloffMode.Linear, pos);
	}		
	
	public void DoWeaponEffect()
	{
		// Only a 2D sound for the local player; no animation is created.
		if(player == EGame.i.getLocalPlayer())
			gc.system.sound.Play2D("MetalCharge", 0.5f);
	}
	
	public void DoArmorEffect(GearSlot slot)
	{
		// The sprite name is built from the slot, so each GearSlot value selects its own
		// animation.
		AnimationEffect tempEffect = new AnimationEffect (0.15f,1f, "ArmorCharge" + slot,128,128, 0.066f, new int[]{0,1,2,3,4,5},false);
		effectsManager.addEffect(EffectDepth.Last,tempEffect);
		
		if(player == EGame.i.getLocalPlayer())
			gc.system.sound.Play2D("MetalCharge", 0.5f);
	}
	
	public void SetArmorIndicatorVisible(bool visible)
	{
		
	}
	
	/// <summary>
	/// netCall is set only when a looping indicator actually changes visibility, or by the Vector
	/// and Waypoint teleport cases, which keeps repeated toggles from flooding the network.
	/// </summary>
	public void ToggleEffect(PlayerEffect effect, bool visible)
	{
		bool netCall = false;
		switch(effect)
		{
			case PlayerEffect.TeleportOut:
				// Only remote players on a client replay the teleport-out; the player is hidden
				// once the animation passes frame 5.
				if(gc.net.IsClient && player != EGame.i.getLocalPlayer())
				{
					AnimationEffect effect_ = AddTeleportOut();					
					if(effect_ != null)
					{
						effect_.anim.onFrame += delegate(int frame) {
							if(frame > 5)player.visible = false;
						};
					}
				}				
				break;
			case PlayerEffect.TeleportIn:
				// The remote player is hidden first and shown again after frame 10, so they appear
				// partway through the effect.
				if(gc.net.IsClient && player != EGame.i.getLocalPlayer())
				{
					player.visible = false;
					AnimationEffect effect_ = AddTeleportIn();					
					if(effect_ != null)
					{
						effect_.anim.onFrame += delegate(int frame) {
							if(frame > 10) player.visible = true;
						};
					}
				}
				break;
			case PlayerEffect.IncapRecovery:			
				if(incapRecovery.visible != visible) netCall = true;
				incapRecovery.visible = visible;		
				break;	
			case PlayerEffect.DamageWarn:			
				if(damageWarning.visible != visible) netCall = true;
				damageWarning.visible = visible;
				break;	
			case PlayerEffect.DownEffect:			
				if(downedEffect.visible != visible) netCall = true;
				downedEffect.visible = visible;
				break;
			case PlayerEffect.EnergyWarn:			
				if(energyWarning.visible != visible) netCall = true;
				energyWarning.visible = visible;
				break;
			case PlayerEffect.FallWarn:			
				if(fallWarning.visible != visible) netCall = true;
				fallWarning.visible = visible;
				break;
			case PlayerEffect.Typing:			
				if(typingEffect.visible != visible) netCall = true;
				typingEffect.visible = visible;
				break;
			case PlayerEffect.Admin:			
				if(adminEffect.visible != visible) netCall = true;
				adminEffect.visible = visible;
				break;
			case PlayerEffect.ReceivedHealing:			
				if(receivedHealing.visible != visible) netCall = true;
				receivedHealing.visible = visible;
				break;
			case PlayerEffect.InertialField:			
				if(inertialField.visible != visible) netCall = true;
				inertialField.visible = visible;
				break;
			// Unlike AddTeleportIn, the Vector and Waypoint cases build a new animation every call
			// without the reuse check, and they are always forwarded for the local client player.
			case PlayerEffect.VectorTeleportIn:
				if(player.EOSWorld == null) return;		
				netCall = true;
				this.teleportIn = new AnimationEffect(player.pos.x + 0.5f,player.pos.y + 0.8f, "tpYellowIn", 128,128, 0.08f, 
					new int[]{0,1,2,3,4,5,6,7,8,9,10,11,12,13,14, 15, 16,17,18,19,20}
				,false);	
				player.EOSWorld.spriteEffects.addEffect(EffectDepth.Last,teleportIn);	
				break;
			case PlayerEffect.VectorTeleportOut:
				if(player.EOSWorld == null) return;		
				netCall = true;
				teleportOut = new AnimationEffect(player.pos.x + 0.5f,player.pos.y + 0.8f, "tpYellowOut", 128, 128, 0.08f, 
					new int[]{0,1,2,3,4,5,6,7,8,9,10,11,12,13}
				,false);
				player.EOSWorld.spriteEffects.addEffect(EffectDepth.Last,teleportOut);									
				break;
			case PlayerEffect.WaypointTeleportIn:
				if(player.EOSWorld == null) return;			
				netCall = true;
				teleportIn = new AnimationEffect(player.pos.x + 0.5f,player.pos.y + 0.8f, "tpYellowIn", 128,128, 0.08f, 
					new int[]{0,1,2,3,4,5,6,7,8,9,10,11,12,13,14, 15, 16,17,18,19,20}
				,false);	
				// The player becomes visible after frame 10; that only shows a player hidden
				// earlier, for example by WaypointTeleportOut.
				teleportIn.anim.onFrame += delegate(int frame) {
						if(frame > 10) player.visible = true;
					};
				player.EOSWorld.spriteEffects.addEffect(EffectDepth.Last,teleportIn);	
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("WaypointTeleport"), player.pos);
				break;
			case PlayerEffect.WaypointTeleportOut:
				if(player.EOSWorld == null) return;		
				// The player is hidden at once, not on a frame callback as in the TeleportOut
				// case.
				player.visible = false;
				netCall = true;
				teleportOut = new AnimationEffect(player.pos.x + 0.5f,player.pos.y + 0.8f, "tpYellowOut", 128, 128, 0.08f, 
					new int[]{0,1,2,3,4,5,6,7,8,9,10,11,12,13}
				,false);
				player.EOSWorld.spriteEffects.addEffect(EffectDepth.Last,teleportOut);						
				break;
			case PlayerEffect.RodRespawn:
				// A fresh one-shot animation each call, whatever the visible argument; netCall
				// stays false, so it is never forwarded.
				AnimationEffect respawnEffect = new AnimationEffect (0f,0.8f, "RodRespawn", 128,128, 0.08f, new int[]{0,1,2,3,4,5}, false);
				respawnEffect.visible = true;
				effectsManager.addEffect(EffectDepth.Last,respawnEffect);
				break;
		}
		
		// The visible value is forwarded as given; for the teleport cases it does not affect the
		// local result.
		if(netCall && gc.net.IsClient && EGame.i.getLocalPlayer() == player)
		{
			player.Network.ToggleEffect(effect, visible);
		}
	}
	
}
