/*
 * Scripts a hovering vehicle with an optional aimable mining turret. init copies physics and
 * energy settings from the vehicle data and builds the turret effect when the data names a turret
 * animation. Each update aims and fires the turret toward the mounted player's target and drives
 * the firing animation and looping laser sound. It also casts rays below the hull to choose
 * between hovering and falling, sets energy drain, pulses a status effect onto nearby players and
 * tunes the engine sound to speed. OnActivated starts or stops the engine loop, whose starting
 * pitch and volume are the base for later scaling.
 */
using UnityEngine;

[FactoryAttribute("Vehicle", "Fineousmount")]
public class Fineousmount : ScriptedEntityBehaviour {

	string						effectGUID;	
	Timer						effectTimer;
	SoundInstance				runSound;
	float						runSoundPitch;
	float						runSoundVolume;
	float						hoverDistance 					= 3.5f;
	
	Vehicle						vehicle;
	VehicleData					vData;
	
	Vector2 					turretPos						= Vector2.zero;
	Vector2 					turretPosFlipped				= Vector2.zero;
	AnimationEffect				miningTurret;
	float 						pivotX;
	ToolPickData				laserPickData;
	Laser						laser;
	float						beamLength						= 12;
	Point						tile							= new Point(0,0);
	Point						lastTilePoint					= new Point(0,0);
	float						digSpeed						= 5;
	
	SoundInstance				laserSound;
	SoundData					_soundData;
	bool						hit;
	float						distance;
	Timer						fireTimer						= new Timer(0.1f);
	bool						wasLeftDown						= false;
	double						damageRemainder;
	double						radiusRemainder;
	TileData[]					terrainHash;
	TileData					tiledata;
	double						lastDigTime;
	ParticleEmitterData			tilehitParticleData;
	int							baseDamage;
	
	public Fineousmount() {
	}

	//called on the frame that the entity is instantiated
	public override void init ()
	{
		vehicle									= scriptedEntity as Vehicle;
		vehicle.isMechanical					= true;
		vehicle.isPlayerInFront					= true;
		vehicle.mountedPlayerBounce				= 1000.0f / 66.0f; 
		vehicle.fallingDamageModifier			= 0.0f;
		
		
		vData									= (VehicleData)vehicle.data;		
		vehicle.friction						= vData.vehicleFriction;
        vehicle.maxVel							= vData.vehicleMaxVel;
		vehicle.maxHealth						= vData.maxHealth;
		vehicle.maxEnergy						= vData.maxEnergy;
        vehicle.health							= vData.maxHealth;
		vehicle.energy							= vData.maxEnergy;		
		vehicle.gravityFactor					= vData.gravityFactor;
		
		
		
		vehicle.data.customData.getString ("RepairEffect", out effectGUID, string.Empty);
		// Interval between repair-effect pulses in update.
		effectTimer								= new Timer(5);
		
		string turretGUID						= vData.GetCustomString(FineousNames.TurretAnim);
		// Without a turret animation GUID no turret exists, and update skips FireWeapon entirely.
		if(turretGUID != string.Empty){
			miningTurret						= new AnimationEffect (1, 2.5f, turretGUID, 64 ,32	,0	,new int[] {0},true);
			pivotX								= vData.GetCustomFloat(FineousNames.PivotX);
			miningTurret.pivot					= new Vector2 (pivotX,0);
			scriptedEntity.effects.addEffect	(EffectDepth.Last, miningTurret);
			turretPos							= vData.GetCustomVector2(FineousNames.TurretPos);
			turretPosFlipped					= vData.GetCustomVector2(FineousNames.TurretPosFlipped);
			
			beamLength							= vData.GetCustomFloat(FineousNames.BeamLength);
			// A BeamLength of 0 falls back to 12.
			if (beamLength == 0) beamLength = 12;
			
			string pickGUID						= vData.GetCustomString(FineousNames.PickData);
			if(pickGUID == string.Empty) pickGUID	= FineousNames.DefaultPick;	
			laserPickData						= EGame.i.getDatabase().getTangible<ToolPickData>(pickGUID);
		
			
			vehicle.nearEntityRange				= 5;
		}

	
	}
	
	//called every frame an entity is updated in the world
	public override void update ()
	{
		//weapons
		if(miningTurret != null)
			FireWeapon();
		
		//Laser on Fire
				
		if (vehicle.fire){
			vehicle.SetAnimation(FineousNames.VehicleFiring);
			// The sound is started once and afterwards only moved, so holding fire does not stack
			// loop instances.
			if (laserSound == null){
				laserSound						= gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(FineousNames.LaserLoop), vehicle.pos);
				laserSound.loop					= true;
			}else{
				laserSound.Position				= vehicle.pos;
			}
			
		}else{
		
		
		
		
			if (vehicle.mountedPlayer == null){
				vehicle.SetAnimation(FineousNames.VehicleUnmounted);

			}else{
				vehicle.SetAnimation(FineousNames.VehicleMounted);            			
								
			}
			
			// Releasing fire stops and drops the laser loop, so the next press starts a new one.
			if (laserSound != null) {laserSound.Stop();laserSound = null;}
		}
		
		
        //Energy Management
        Point hitPoint;
        float dist = 0;
        float minDist = 100;
        // Casts one ray per column across the width, starting at pos.y plus the hull height and
        // reaching hoverDistance (3.5) along +y. minDist keeps the nearest hit, or stays 100 when
        // no ray hits.
        for (int i=0;i<vehicle.size.x;i++){
            if (vehicle.EOSWorld.collisionMap.raycastCollision((float)vehicle.pos.x+i, (float)vehicle.pos.y+vehicle.size.y, 0,hoverDistance,out dist,out hitPoint,CollisionType.None)){
            if (minDist > dist) minDist = dist;
            }
        }
        // With no energy and minDist above 1, including the no-hit value of 100, the vehicle
        // drops: gravity is on, vertical friction is gone and vertical speed is capped at 100.
        if(vehicle.energy == 0 && minDist > 1){
            vehicle.gravityFactor = 1;
            vehicle.friction.y = 0;
            vehicle.maxVel.y = 100;
        }
        else
        {
        	vehicle.gravityFactor = 0;
            vehicle.friction = vehicle.vehicleFriction;
            vehicle.maxVel = vehicle.vehicleMaxVel;

            vehicle.accel.x = 0;
            vehicle.accel.y = 0;

            if(vehicle.mountedPlayer != null){
            if (vehicle.moveLeft) vehicle.accel.x -= vehicle.vehicleAccel.x;
            if (vehicle.moveRight) vehicle.accel.x += vehicle.vehicleAccel.x;
            // Up input lowers y, so negative y is upward here.
            if (vehicle.moveUp) vehicle.accel.y -= vehicle.vehicleAccel.y;
            if (vehicle.moveDown) vehicle.accel.y += vehicle.vehicleAccel.y;
	        }

	        // With no horizontal input, a speed above 1 in either direction is braked at twice the
	        // normal acceleration; for example, vel.x 3 gives accel.x of minus twice
	        // vehicleAccel.x.
	        if (vehicle.accel.x == 0){
                if (vehicle.vel.x > 1) vehicle.accel.x -= vehicle.vehicleAccel.x*2;
                else if (vehicle.vel.x < -1) vehicle.accel.x += vehicle.vehicleAccel.x*2;
        	}
       }
        // Drain is rebuilt from zero every frame.
        vehicle.currentEnergyDrain = 0;
        if (vehicle.vel.x != 0) vehicle.currentEnergyDrain += vehicle.runningFuelCost;
        // Extra cost when climbing faster than 90 percent of the vertical speed cap.
        if (vehicle.vel.y < vehicle.vehicleMaxVel.y*-0.9f) vehicle.currentEnergyDrain += vehicle.runningFuelCost;
        // minDist keeps its starting value of 100 when no ray hits, which passes this test and
        // adds the jet pack cost.
        if (minDist > 10) vehicle.currentEnergyDrain += vehicle.jetPackFuelCost;

        vehicle.standing = false;
        
		//Updating Timers			
		if (effectTimer.expired() && effectGUID != string.Empty){
			effectTimer.reset();
			// Up to 16 entities within 15 units are gathered; only players get the effect.
			Entity[] entities							= new Entity[16];
			int count									= vehicle.currentWorld.getEntitiesInRange(vehicle.pos,15,null,ref entities);			
			for (int i=0;i<count;i++){
				if (entities[i].entityTypeID == EntityType.Player){
					((PlayerEntity)entities[i]).statusEffects.ApplyEffect(effectGUID, vehicle, null);
				}
			}			
		}
		
		
		//Updating Sound
		if (vehicle.accel == Vector2.zero){
			if (runSound != null){
				// The idle engine plays at three quarters of base pitch and half volume.
				runSound.Pitch	= runSoundPitch * 0.75f;
				runSound.Volume	= runSoundVolume * 0.5f;	
			}			
		}else{
			if (runSound != null){
				runSound.Position					= vehicle.pos;
				// ratio is the larger axis speed fraction. For example, base pitch 1 with vel.x 5
				// of a max of 10 and vel.y 0 gives a ratio of 0.5 and a pitch of 1.5.
				float ratio							= Mathf.Max(Mathf.Abs(vehicle.vel.x) / vehicle.maxVel.x, Mathf.Abs(vehicle.vel.y) / vehicle.maxVel.y);
				runSound.Pitch						= runSoundPitch + (runSoundPitch * ratio);
				runSound.Volume						= runSoundVolume;
			}
		}
	}
	
	//called when the player activates the vehicle
	public override void OnActivated (PlayerEntity activator)
	{		
		// A mounted player at this point means this activation is the dismount.
		if (vehicle.mountedPlayer != null){ //exiting vehicle
			if (runSound != null) {runSound.Stop();runSound = null;}			
			if (vData.endSound != string.Empty)
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.endSound), vehicle.pos);
			
		}else{
			
			if (runSound == null && vData.loopSound != string.Empty){
				runSound						= gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound), vehicle.pos);
				runSound.loop					= true;
				// Base pitch and volume are captured once, so update scales from them rather than
				// from already scaled values.
				runSoundPitch					= runSound.Pitch;
				runSoundVolume					= runSound.Volume;
			}
			
			if (vData.startSound != string.Empty)
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)vehicle.data).startSound), vehicle.pos);
		}
	}
	
	
	//called when the entity is deleted or destroyed
	public override void onKill ()
	{
		if (runSound != null) {runSound.Stop();runSound = null;}	
		if (laserSound != null) {laserSound.Stop();laserSound = null;}	
		// Removes the beam created in FireWeapon so it does not outlive the vehicle.
		if(laser != null) Laser.Remove(laser);
	} 
	
		void FireWeapon(){
		// Cached from the vehicle data on first use.
		if(baseDamage == 0)
			baseDamage 											= ((VehicleData)vehicle.data).damage;
		if(vehicle.currentAnim.flipX){
			miningTurret.pos									= turretPosFlipped;
		}
		else
			miningTurret.pos									= turretPos;
		
		// Hides any beam while unmounted so it does not stay drawn.
		if(vehicle.mountedPlayer == null){
			if(laser != null) laser.SetVisible(false);
			return;				//Only shoots when player is mounted
		}	
		if(vehicle.mountedPlayer.EOSWorld == null)return;
		
		if (!vehicle.mountedPlayer.EOSWorld.allowTileRemove) return;
		
		// The aim runs from the turret's world position to the mounted player's target position;
		// Atan2 turns it into the turret angle in degrees.
		Vector2 dir 											= (vehicle.mountedPlayer.GetTargetPosition()-(scriptedEntity.pos+miningTurret.pos)).normalized;
		miningTurret.angle										= Mathf.Atan2(dir.y,dir.x)*Mathf.Rad2Deg;
		// Reset to full length on each call so the previous call's shortened beam does not carry
		// over into the raycast below.
		beamLength												= 12;	

		Vector2 start											= vehicle.pos + miningTurret.pos + dir * 0.1f;
		Vector2 path											= dir * beamLength;
		
		
		if(vehicle.mountedPlayer.EOSWorld.collisionMap.raycastTest(start.x,start.y,path.x,path.y,true,new CollisionTest(vehicle.mountedPlayer.EOSWorld.IsLaserWeaponBlocked),out distance,out tile)){
			// A blocking hit shortens the beam to the hit distance, which also limits the entity
			// raycast below.
			beamLength = distance;
			path = dir * beamLength;
		}
		
		// Damage is dealt only on the local player's machine, at most once per 0.1 timer units
		// while fire is held.
		if (vehicle.fire && fireTimer.expired() && vehicle.mountedPlayer == EGame.i.getLocalPlayer()){
			fireTimer.reset();
			Entity[] entities 									= new Entity[10];
			vehicle.mountedPlayer.EOSWorld.raycastEntities(start.x,start.y,path.x,path.y,vehicle,ref entities);
			for (int i=0; i<entities.Length; i++){
				// Results end at the first null slot.
				if (entities[i] == null) break;
				if (entities[i].entityTypeID != EntityType.Creature) continue;
				if (entities[i].factionID == Faction.Player)continue;
				
				// Next excludes its upper bound, so damage spans base/2 to base/2+base-1; for
				// example, a base of 20 gives 10 to 29.
				int damage										= baseDamage/2 + vehicle.random.Next(0,baseDamage); 
				((Creature)entities[i]).receiveDamage(DamageType.Thermal,damage,vehicle.mountedPlayer,DamageInfo.None,true);
			}
		}
		
		// From here on, path holds the beam's end point rather than its offset.
		path												= start + dir * beamLength;
		if (vehicle.mountedPlayer != null){
			if (laser == null){
				laser									= vehicle.mountedPlayer.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(FineousNames.LaserPink));
			}						
			if (laser != null){
				laser.SetPosition(start.x,start.y,path.x,path.y);
				laser.SetEndHit(hit);
				// The beam is shown only while firing and in foreground mode.
				laser.SetVisible(vehicle.fire && vehicle.foregroundMode);
			}
		}
	}
	
	//called from the editor during construction
	public override void drawGizmos ()
	{	
		if (vehicle.mountedPlayer == null) return;
		Vector2 dir 											= (vehicle.mountedPlayer.GetTargetPosition()-(scriptedEntity.pos+miningTurret.pos)).normalized;
		Vector2 turretPosTemp									= (scriptedEntity.pos+miningTurret.pos);
		
		Gizmos.color											= Color.red;
		// Red marks the pivot distance along the aim; green marks the default 12-unit beam end.
		Gizmos.DrawWireSphere(turretPosTemp+(dir*Mathf.Abs(pivotX*2)),1);
		Gizmos.color											= Color.green;
		Gizmos.DrawWireSphere(turretPosTemp+(dir*12),1);

	}
	
	public void SetTurret(Vector2 newPos){
		// Both facings get the same position, so flipping no longer moves the turret.
		turretPos											= newPos;
		turretPosFlipped									= newPos;
	}
	
	
}
