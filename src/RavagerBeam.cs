/*
 * Hitscan beam tool whose reach and damage grow while the trigger is held. Fire counts shots, and
 * every firesPerCharge shots adds a charge up to maxCharges. Each charge adds damagePerCharge to
 * every hit, while beamLengthTimer stretches the beam from projectileRange toward
 * maxProjectileRange. OnDraw shows one pre-made laser per charge level along the same raycast and
 * tunes the loop sound to the charge. Release or an empty isFiring clears the charges, and
 * OnUnequip frees the lasers and sound.
 */
using UnityEngine;

/// <summary>
/// Ravager beam weapon executes a beam that grows in length over time.  When the beam is fired, it's length starts to grow, as it hits harder targets closer even more damage is dealt, once it reaches max beam length enough for X amount of "charges", the beam fires more intensely
/// </summary>
[Factory("Tools", "RavagerBeam")]
public class RavagerBeam : ComponentBasedTool {
	
	#region Class varaibles
	
	Laser[] laserSteps;
	double lastShotTime;
	float projectileRange = 12f;
	Timer beamLengthTimer = new Timer(0);
	float charges = 0;
	int maxCharges = 0;
	float damagePerCharge = 0;
	int firesPerCharge=0;
	int currentFireCount = 0;
	float maxProjectileRange = 0;	
	string singleLoop=string.Empty;
	SoundInstance loopSound=null;	
	#endregion
	
	/// <summary>
	/// On equip, setup some intitial defaults
	/// </summary>
	public override void OnEquip(){
		base.OnEquip();
		projectileRange = data.projectileLife;
		if(data.KnockBack != 0) KnockBack = data.KnockBack;
		maxCharges = data.GetCustomInt("maxBeamCharges");
		// Zero custom values fall back to defaults: 10 charges, 2.5 damage per charge, 3 shots per
		// charge and 2 range growth per charge.
		if(maxCharges == 0) maxCharges = 10;
		damagePerCharge = data.GetCustomFloat("damagePerBeamCharge");
		if(damagePerCharge == 0.0f) damagePerCharge = 2.5f;
		firesPerCharge = data.GetCustomInt("firesPerBeamCharge");
		if(firesPerCharge == 0) firesPerCharge = 3;
		
		float maxRangeGrowth = data.GetCustomFloat("maxRangeGrowth");		
		if(maxRangeGrowth == 0.0f) maxRangeGrowth = 2;
			
		
		// With defaults and a range of 12 the maximum reach is 12 + 2 × 10 = 32. It is reached
		// over the time taken to earn every charge, e.g. 10 × 0.1 fire rate × 3 = 3.
		maxProjectileRange = projectileRange+(maxRangeGrowth*maxCharges);
		beamLengthTimer.set((maxCharges*stats.fireRate)*firesPerCharge);	
		ammoPerShot = 0;
		setLoadedAmmo(1);
			
		//create the intial laser
		laserSteps = new Laser[maxCharges];
		LaserData initialData = EGame.i.getDatabase().getTangible<LaserData>(data.laserFX);			
		laserSteps[0] = owner.EOSWorld.laserManager.AddLaser(initialData);
		
		//create the remaining lasers
		for(int i=1;i<maxCharges;i++){
			// Index i reads custom key beamLaserData(i+1), so index 1 reads beamLaserData2; a
			// missing entry reuses the base laser.
			LaserData nextData = EGame.i.getDatabase().getTangible<LaserData>(data.GetCustomString("beamLaserData"+(i+1)));
			if(nextData == null)
				laserSteps[i] = owner.EOSWorld.laserManager.AddLaser(initialData);
			else			
				laserSteps[i] = owner.EOSWorld.laserManager.AddLaser(nextData);		
		}
		singleLoop = data.GetCustomString("singleLoop");
	}
	
	public override void OnMouseUp ()
	{
		// Releasing the trigger pauses growth and drops all charges, so the next press starts with
		// a short, weak beam.
		beamLengthTimer.pause();
		charges=0;
		currentFireCount=0;		
		base.OnMouseUp ();
		if(loopSound!=null){
			loopSound.Stop();
			loopSound=null;
		}
	}
	
	protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
	{
		CheckAmmoEnergy(muzzlePosition);
		if (isFiring)
		{	
			// A timer paused by release restarts here, so growth begins with the first shot of
			// each press.
			if(beamLengthTimer.isPaused()){
				beamLengthTimer.reset();                
            } 
            toolRenderer.Fire();		
            currentFireCount++;
			// With 3 shots per charge, shots 3, 6 and 9 each add a charge.
			if(currentFireCount>=firesPerCharge){
				//increment my charges
				if(charges<maxCharges){
					charges++;				     
				}
				currentFireCount=0;
			}   
			
			if(loopSound==null){
				loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(singleLoop), muzzlePosition);
				if(loopSound!=null)
					loopSound.Volume=0;
			}
						
			// reset my last shot time								
			lastShotTime = gc.system.Time;
			if (owner != null)
			{
				Entity[] hitEntity = new Entity[1];
				Vector2 vector = Vector2.zero;
				Vector2 end = Vector2.zero;
				Point p = new Point();
				vector = muzzleForward;
				// Length grows linearly with the timer ratio: at 0.5 between 12 and 32 it is 22,
				// and once the timer expires the full maximum is used.
				float beamLength = projectileRange;
				end = vector * maxProjectileRange;
				if(!beamLengthTimer.expired()){
					beamLength = projectileRange+(maxProjectileRange-projectileRange)*beamLengthTimer.ratio();						
					end = vector * beamLength;
				}
				// A target inside the short span around the muzzle is damaged directly, without
				// the raycast.
				if (!IsWeaponAreaClear(muzzlePosition-(muzzleForward*toolRenderer.muzzle.x),muzzlePosition+muzzleForward, ref hitEntity))
				{
					if (hitEntity[0] != null && !hitEntity[0]._killed && hitEntity[0].health > 0)
					{
						for (int i = 0; i < DamageByType.Length; i++ )
						{
							if (DamageByType[i] == 0)
							{
								continue;
							}
							// Each damage type deals the rolled base plus charges ×
							// damagePerCharge, truncated: a roll of 10 with 4 charges at 2.5 gives
							// 20.
							DamageEntity(muzzlePosition-(muzzleForward*toolRenderer.muzzle.x), hitEntity[0], (DamageType)i, (int)(GetDamageRange(this.DamageByType[i], (int)this.stats.damageRange, false)+charges*damagePerCharge), DamageInfo.None, true);
						}
					}
				}
				else
				{
					// Otherwise the beam stops at the first tile that blocks lasers. beamLength
					// becomes the hit distance, that tile takes a hit, and entities are searched
					// only along the shortened ray.
					if (owner.currentWorld.collisionMap.raycastTest(muzzlePosition.x,muzzlePosition.y, end.x, end.y,
						true,
						new CollisionTest(owner.EOSWorld.IsLaserWeaponBlocked), out beamLength, out p))
					{
						this.HitTile(muzzlePosition, p);
					}
					vector = vector * beamLength;
					owner.currentWorld.raycastEntities(muzzlePosition.x,muzzlePosition.y, vector.x, vector.y,null, ref hitEntity);

					if (hitEntity[0] != null)
					{
						end = end * (Vector2.Distance(muzzlePosition,hitEntity[0].pos) / beamLength);
						if (hitEntity[0].health > 0)
						{
							for (int i = 0; i < DamageByType.Length; i++)
							{
								if (DamageByType[i] == 0)
								{
									continue;
								}
								DamageEntity(muzzlePosition, hitEntity[0], (DamageType)i, (int)(GetDamageRange(DamageByType[i], (int)this.stats.damageRange, false)+charges*damagePerCharge), DamageInfo.None, true);
							}
						}
					}
					else
					{
						// With no entity on the ray, a placeable at the hit point whose faction ID
						// is not 1 takes each type's base amount plus the charge bonus, with no
						// damage roll.
						Placeable placeable = owner.EOSWorld.placeableLayer.GetPlaceable(p.GetHash());

						if ((placeable != null) && (placeable.GetFactionID() != 1))
						{
							for (int i = 0; i < DamageByType.Length; i++)
							{
								if (DamageByType[i] == 0)
								{
									continue;
								}
								placeable.receiveDamage((DamageType)i, DamageByType[i]+(int)(charges*damagePerCharge), owner, true);
							}
						}

					}
				}
			}
		}
		else
		{
			// With isFiring false, the charges clear, a player owner reloads and the loop stops.
			currentFireCount=0;
			charges=0;
			if(owner.entityTypeID == (byte)EntityType.Player){
				((PlayerEntity)owner).Reload();
			}
			if(loopSound!=null){
				loopSound.Stop();
				loopSound=null;
			}
		}
	}
	
	public override void OnDraw()
	{
		base.OnDraw();
		if(laserSteps==null)
			return;
		// The charge count picks the laser to show, clamped to the last one: 10 charges with a
		// maximum of 10 uses index 9.
		int c = Mathf.FloorToInt(charges);
		if(c >= maxCharges) c= maxCharges-1;
		
		Vector2 muzzle = GetMuzzlePosition();
		if(loopSound!=null){
			loopSound.Position = muzzle;
			// Pitch runs from 0.8 to 1.2 with the charge fraction, plus up to 0.04 for progress
			// toward the next charge: 5 of 10 charges, 1 shot in, half a fire interval and 3 shots
			// per charge give 0.8 + 0.2 + 0.02 = 1.02.
			float pitchFactor = 0.8f+(0.4f*(charges/maxCharges));
			if(charges<maxCharges)
				pitchFactor+=(0.04f*(((float)currentFireCount+fireTime.ratio())/(float)firesPerCharge));	
			loopSound.Pitch = pitchFactor;
			loopSound.Volume = .5f+((charges/maxCharges)*.5f);
		}
		//hide all lasers
		for(int i=0;i<maxCharges;i++){
			if(laserSteps[i]==null)continue;
			laserSteps[i].SetVisible(false);
			laserSteps[i].ToggleLightOn(false);				
		}
				
        if (gc.system.Time - lastShotTime < stats.fireRate*2f)
        {
			if(!IsWeaponAreaClear(owner.GetWeaponPivot()+owner.GetMuzzleForward(),owner.GetMuzzlePosition()+owner.GetMuzzleForward())){				
				return;
			}
			Vector2 vector = Vector2.zero;
			Vector2 end = Vector2.zero;
			Point p = new Point();
			vector = GetMuzzleForward();
			float beamLength = maxProjectileRange;	
			if(!beamLengthTimer.expired())
				beamLength = projectileRange+(maxProjectileRange-projectileRange)*beamLengthTimer.ratio();						
			end = vector * beamLength;
            if (owner.currentWorld.collisionMap.raycastTest(muzzle.x, muzzle.y, end.x, end.y, 
				true,
				new CollisionTest(owner.EOSWorld.IsLaserWeaponBlocked), out beamLength, out p))
            {
                //columnTest returns a hit position which may be a fraction off the line origin+(line direction*resultLength), we will use the result length to calculate the correct end value so we don't see an offset on the laser beam
				end = vector *  beamLength;
            }
			
			if(laserSteps[c]!=null){
	            laserSteps[c].SetPosition(muzzle.x, muzzle.y, muzzle.x+end.x,muzzle.y+ end.y);
				laserSteps[c].SetVisible(true);
				// The light is created on first use and only toggled afterwards.
				if(laserSteps[c].CoreLaserLight!=null)
					laserSteps[c].ToggleLightOn(true);	
				else{
					laserSteps[c].ActivateLight((EdgeDynamicWorld)owner.currentWorld, 1f, 3f); 
					laserSteps[c].ToggleLightOn(true);	
				}	
            }
        }
	}
		
	public override void OnUnequip ()
	{
		if(laserSteps!=null){
			for(int i=0;i<maxCharges;i++){
				if(laserSteps[i]==null)continue;
				laserSteps[i].DeactivateLight((EdgeDynamicWorld)owner.currentWorld);
				Laser.Remove(laserSteps[i]);				
			}
		}
		if(loopSound!=null){
			loopSound.Stop();
			loopSound=null;
		}
		base.OnUnequip ();
	}
}

public class RayExtensions
{

}
