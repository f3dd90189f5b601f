/*
 * Drives a hovering vehicle with an optional mining turret. init loads VehicleData. If a turret
 * sprite path is configured, it also builds the turret effect, its two mount positions and the
 * beam tool data. Each update fires the turret first, then measures ground distance by raycasts.
 * Out of energy and more than 1 unit up, the vehicle falls. Otherwise it floats with zero gravity,
 * four-way input and braking. Energy drain, a periodic status effect on nearby players and engine
 * sound pitch follow. FireWeapon aims at the rider's target, cuts the beam at the first blocking
 * tile, damages creatures for the local rider, and positions a laser.
 */
using UnityEngine;

[FactoryAttribute("Vehicle", "Hoverdefense")]
public class Hoverdefense : ScriptedEntityBehaviour
{
    /// <summary>
    /// Minimum 0.1 s between damage passes.
    /// </summary>
    private Timer fireTimer = new Timer(0.1);
    private Point tile = new Point();
    private string effectGUID;
    /// <summary>
    /// Created in init with 5 s between status effect pulses.
    /// </summary>
    private Timer effectTimer;
    /// <summary>
    /// Length of each downward ground ray.
    /// </summary>
    private float hoverDistance = 3.5f;
    private SoundInstance runSound;
    private SoundInstance crushSound;
    private SoundInstance deepSound;
    private SoundInstance steamSound;
    private SoundInstance endSound;

    private float runSoundPitch;
    private float runSoundVolume;
    private Vehicle vehicle;

    private VehicleData vData;
	#region outposts_variables

	private AnimationEffect miningTurret;
	
	private float pivotX;
	/// <summary>
	/// Turret mount offsets for normal and flipped facing, chosen each FireWeapon call.
	/// </summary>
	private Vector2 turretPos = Vector2.zero; 
	private Vector2 turretPosFlipped = Vector2.zero; 
	private float beamLength = 12f;
    private ToolPickData laserPickData;
	private Laser laser;
	
	private SoundData _soundData;
	private bool hit;
	private float distance;
	private Point lastTilePoint = new Point(0,0);
	private bool wasLeftDown;
	private float digSpeed = 5f;
	private double damageRemainder;
	private double radiusRemainder;
	private TileData[] terrainHash;
    private TileData tiledata;
    private double lastDigTime;
    private ParticleEmitterData tilehitParticleData;
    /// <summary>
    /// Loaded lazily from VehicleData.damage on the first FireWeapon call. A value of 0 means not
    /// loaded yet.
    /// </summary>
    private int baseDamage;

	#endregion

    public override void init()
    {
        
		vehicle = (this.scriptedEntity as Vehicle);
        // Background layer uses a 320×192 sheet, frames 0 to 6 at 0.066 s each. It sits 5 and 3
        // units past the vehicle offset.
        vehicle.backgroundLayer = new AnimationEffect(vehicle.offset.x + 5f, vehicle.offset.y + 3f, f.S.A.jn(-1639549301), 320, 192, 0.066f, new int[]{ 0, 1, 2, 3, 4, 5, 6 }, true);
        vehicle.isMechanical = true;
		vehicle.fallingDamageModifier = 0;
        vData = ((VehicleData)vehicle.data);
        scriptedEntity.friction = vData.vehicleFriction;
        scriptedEntity.maxVel = vData.vehicleMaxVel;
        scriptedEntity.maxHealth = vData.maxHealth;
        scriptedEntity.maxEnergy = vData.maxEnergy;
        // Unlike the hoverbike, health and energy start full here.
        scriptedEntity.health = vData.maxHealth;
        scriptedEntity.energy = vData.maxEnergy;
        scriptedEntity.gravityFactor = vData.gravityFactor;
        // Defaults to empty when the key is missing. An empty GUID disables the periodic status
        // effect.
        this.scriptedEntity.data.customData.getString(f.S.A.jn(-1639540518), out effectGUID, string.Empty);
        effectTimer = new Timer(5.0);
		
        string miningTurretPath = vData.GetCustomString(f.S.A.jn(-1639530252));
        // The turret exists only when a sprite path is configured. A null miningTurret makes
        // update skip FireWeapon.
        if (miningTurretPath != string.Empty)
        {
            miningTurret = new AnimationEffect(1f, 2.5f, miningTurretPath, 64, 32, 0f, new int[]{ 0 }, true);
			
			pivotX = vData.GetCustomFloat(f.S.A.jn(-1639530269));
			miningTurret.pivot = new Vector2(pivotX, 0f);
			scriptedEntity.effects.addEffect(EffectDepth.Last, miningTurret);
			
			// get turret postion
			this.turretPos = vData.GetCustomVector2(f.S.A.jn(-1639530274));
			this.turretPosFlipped = vData.GetCustomVector2(f.S.A.jn(-1639530290));
			
			// get beam length
			this.beamLength = vData.GetCustomFloat(f.S.A.jn(-1639530183));
            // A missing or zero length falls back to 12.
            if (this.beamLength == 0f)
                beamLength = 12f;
			
			// get mining beam
			var beamName = vData.GetCustomString(f.S.A.jn(-1639530218));
            // Falls back to a default beam tool name when none is configured.
            if (beamName == string.Empty)
                beamName = f.S.A.jn(-1639530215);
            this.laserPickData = EGame.i.getDatabase().getTangible<ToolPickData>(beamName);
            // Only turret vehicles set nearEntityRange to 5.
            this.vehicle.nearEntityRange = 5;
        }
    }

    public override void update()
    {
        // Aiming and firing run before movement, so they use last frame's position.
        if (this.miningTurret != null)
        {
				FireWeapon();
        }
        // Stays 100 when no ray hits within hoverDistance.
        float closestDistance = 100f;
        float hitDistance = 0f;
        Point hitPoint;
        for (int i = 0; i < vehicle.size.x; i++)
        {
            if (vehicle.EOSWorld.collisionMap.raycastCollision(vehicle.pos.x + i, vehicle.pos.y + vehicle.size.y, 0f, hoverDistance, out hitDistance, out hitPoint, CollisionType.None))
            {
                if (closestDistance > hitDistance)
                {
                    closestDistance = hitDistance;
                }
            }
        }
		// Out of energy and more than 1 unit above ground (or no ground found), the vehicle falls.
		// Gravity is 1, vertical friction is removed and fall speed is capped at 100.
		if (vehicle.energy == 0 && closestDistance > 1)
		{
			vehicle.gravityFactor = 1f;
			vehicle.friction.y = 0;
			vehicle.maxVel.y = 100;
		}
		else
		{
			// Hover limits are reapplied every frame, so the falling overrides end as soon as
			// energy returns or the ground is close.
			vehicle.gravityFactor = 0f;
			vehicle.friction = vehicle.vehicleFriction;
			vehicle.maxVel = vehicle.vehicleMaxVel;

			vehicle.accel.x = 0f;
			vehicle.accel.y = 0f;
			if (vehicle.mountedPlayer != null)
			{
			    if (vehicle.moveLeft)
			    {
			        vehicle.accel.x -= vehicle.vehicleAccel.x;
			    }
			    if (vehicle.moveRight)
			    {
			        vehicle.accel.x += vehicle.vehicleAccel.x;
			    }
			    if (vehicle.moveUp)
			    {
			        vehicle.accel.y -= vehicle.vehicleAccel.y;
			    }
			    if (vehicle.moveDown)
			    {
			        vehicle.accel.y += vehicle.vehicleAccel.y;
			    }
			}
			
			// With no horizontal input, the vehicle brakes at twice its acceleration while |vel.x|
			// > 1. Example: vel.x = 3 gives accel.x = -2·vehicleAccel.x. Between -1 and 1 it just
			// drifts.
			if (vehicle.accel.x == 0)
			{
				if (vehicle.vel.x > 1)
				{
					vehicle.accel.x -= vehicle.vehicleAccel.x * 2;
				}
				else if (vehicle.vel.x < -1)
				{
					vehicle.accel.x += vehicle.vehicleAccel.x * 2;
				}
			}
		

		}

		// Drain is built from zero each frame. Moving horizontally adds the running cost. Climbing
		// faster than 90% of the vertical max (vel.y below -0.9·max) adds it again. A
		// closestDistance over 10, which with 3.5-unit rays means the 100 no-hit value, adds the
		// jet pack cost.
		vehicle.currentEnergyDrain = 0;
		if (vehicle.vel.x != 0f)
		{
			vehicle.currentEnergyDrain = vehicle.currentEnergyDrain + vehicle.runningFuelCost;
		}
		if (vehicle.vel.y < vehicle.vehicleMaxVel.y * -0.9f)
		{
			vehicle.currentEnergyDrain = vehicle.currentEnergyDrain + vehicle.runningFuelCost;
		}
		if (closestDistance > 10f)
		{
			vehicle.currentEnergyDrain = vehicle.currentEnergyDrain + vehicle.jetPackFuelCost;
		}

		// Forced false every frame. Ground contact here is judged only by the raycasts.
		vehicle.standing = false;
        // Every 5 s, applies the effect to players within 15 units. The entity buffer holds 16
        // entries, and only the first numEnts are read.
        if (effectTimer.expired() && effectGUID != string.Empty)
        {
            effectTimer.reset();
			Entity[] tmpEnts = new Entity[16];
			int numEnts = vehicle.currentWorld.getEntitiesInRange(vehicle.pos, 15f, null, ref tmpEnts);
			for(int i = 0; i < numEnts; i++)
			{
                if (tmpEnts[i].entityTypeID == EntityType.Player)
                    ((PlayerEntity)tmpEnts[i]).statusEffects.ApplyEffect(effectGUID, vehicle);
			}
        }



        // The engine loop idles at 75% pitch and half volume. While accelerating, pitch rises by
        // the larger velocity component over the larger max-velocity component. Example: 10/20
        // gives 1.5 times the baseline.
        if (scriptedEntity.accel == Vector2.zero)
        {
            if (runSound != null)
            {
                runSound.Pitch = runSoundPitch * 0.75f;
                runSound.Volume = runSoundVolume * 0.5f;
            }
        }
        else
        {
            if (runSound != null)
            {
                runSound.Position = scriptedEntity.pos;
                var percentageSpeed = Mathf.Max(Mathf.Abs(scriptedEntity.vel.x), Mathf.Abs(scriptedEntity.vel.y)) / Mathf.Max(Mathf.Abs(scriptedEntity.maxVel.x), Mathf.Abs(scriptedEntity.maxVel.y));
                runSound.Pitch = runSoundPitch + runSoundPitch * percentageSpeed;
                runSound.Volume = runSoundVolume;
            }
        }
    }

    /// <summary>
    /// If a rider is already set, stops the loop and plays the end sound. Otherwise it starts the
    /// loop (once) and the start sound, and captures the baseline pitch and volume.
    /// </summary>
    public override void OnActivated(PlayerEntity activator)
    {
        if (vehicle.mountedPlayer != null)
        {
            if (runSound != null)
            {
                runSound.Stop();
                runSound = null;
            }
            if (vData.endSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.endSound), vehicle.pos);
        }
        else
        {
            if (runSound == null && vData.loopSound != string.Empty)
            {
                runSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound), vehicle.pos);
                runSound.loop = true;
                runSoundPitch = runSound.Pitch;
                runSoundVolume = runSound.Volume;
            }
            if (vData.startSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)vehicle.data).startSound), vehicle.pos);
        }
    }

    /// <summary>
    /// Stops every held sound and removes the laser from its manager.
    /// </summary>
    public override void onKill()
    {

        if (this.runSound != null)
        {
            this.runSound.Stop();
            this.runSound = null;
        }
        if (this.crushSound != null)
        {
            this.crushSound.Stop();
            this.crushSound = null;
        }
        if (this.steamSound != null)
        {
            this.steamSound.Stop();
            this.steamSound = null;
        }
        if (this.deepSound != null)
        {
            this.deepSound.Stop();
            this.deepSound = null;
        }
        if(this.laser != null)
        {
			Laser.Remove(this.laser);
        }
    }
    #region laser
    /// <summary>
    /// Runs every update while a turret exists.
    /// </summary>
    private void FireWeapon()
    {
        if (this.baseDamage == 0)
        {
            this.baseDamage = ((VehicleData)vehicle.data).damage;
        }

        // The mount position follows facing even with no rider, so the idle turret still flips.
        if (vehicle.currentAnim.flipX)
            miningTurret.pos = turretPosFlipped;
        else
            miningTurret.pos = turretPos;

        // With no rider the laser is hidden. Without a world, or where tile removal is off, it
        // returns early and the laser keeps its last state.
        if (vehicle.mountedPlayer == null)
        {
            if (laser != null)
                laser.SetVisible(false);
            return;
        }
        if(vehicle.mountedPlayer.EOSWorld == null)
        {
            return;
        }
        if(!vehicle.mountedPlayer.EOSWorld.allowTileRemove)
        {
            return;
        }

        // ROTATE
        var targetVector = (vehicle.mountedPlayer.GetTargetPosition() - (scriptedEntity.pos + miningTurret.pos)).normalized;
        // Atan2 gives the aim angle in degrees. Example: aiming at (1,0) gives 0°, and at (0,1)
        // gives 90°.
        miningTurret.angle = Mathf.Atan2(targetVector.y, targetVector.x) * Mathf.Rad2Deg;

        // RANGE CHECK

        beamLength = 12f; // weapon range

        // The ray starts 0.9 units along the aim, past the turret. If a tile blocks it, the beam
        // is cut to the hit distance.
        Vector2 distanceCheckStart = vehicle.pos + miningTurret.pos + targetVector * 0.9f;
        Vector2 distanceCheck = targetVector * beamLength;
        if (vehicle.mountedPlayer.EOSWorld.collisionMap.raycastTest(distanceCheckStart.x, distanceCheckStart.y, distanceCheck.x, distanceCheck.y, true, new CollisionTest(vehicle.mountedPlayer.EOSWorld.IsLaserWeaponBlocked), out this.distance, out this.tile))
        {
            beamLength = this.distance;
            distanceCheck = targetVector * beamLength;
        }


        // Damage is applied only for the local player's rider, while fire is held, at most every
        // 0.1 s. raycastEntities fills up to 10 slots, and the loop stops at the first empty one.
        if (vehicle.fire && this.fireTimer.expired() && vehicle.mountedPlayer == EGame.i.getLocalPlayer())
        {
            this.fireTimer.reset();
            Entity[] targets = new Entity[10];
            vehicle.mountedPlayer.EOSWorld.raycastEntities(distanceCheckStart.x, distanceCheckStart.y, distanceCheck.x, distanceCheck.y, vehicle, ref targets);
            for (int j = 0; j < targets.Length; j++)
            {
                if (targets[j] == null)
                    break;
                if (targets[j].entityTypeID == EntityType.Creature) //creature hit BUT check factions
                {
                    // Creatures in faction 1 are skipped.
                    if (targets[j].factionID == 1) { continue; }
                    // Damage is baseDamage/2 plus Next(0, baseDamage). Example: baseDamage 20
                    // gives 10 to 29 Thermal damage.
                    int damage;
                    // some random variance in damage
                    damage = baseDamage / 2 + vehicle.random.Next(0, baseDamage);
                    ((Creature)targets[j]).receiveDamage(DamageType.Thermal, damage, vehicle.mountedPlayer, DamageInfo.None, true);
                }
            }
        }
        // LASER
		Vector2 beamStart;
        Vector2 beamEnd;
        Vector2 worldPos = vehicle.pos;
        // The beam starts at the same 0.9-unit point and runs for the possibly shortened
        // beamLength.
        beamStart = (worldPos + miningTurret.pos) + targetVector * 0.9f;
        beamEnd = beamStart + targetVector * beamLength;
        if (vehicle.mountedPlayer != null)
        {
            if (laser == null)
            {
                // The laser is created once and then reused each frame until onKill removes it.
                laser = vehicle.mountedPlayer.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(f.S.A.jn(-1639530152)));
            }
            if (laser != null)
            {
                laser.SetPosition(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y);
                laser.SetEndHit(hit);
                // The beam shows only while fire is held and the vehicle is in foreground mode.
                laser.SetVisible(vehicle.fire && vehicle.foregroundMode);
            }
        }
    }


	/// <summary>
	/// Editor aid. Draws a red sphere at a start point set twice the pivot out along the aim, and a
	/// green sphere 12 units out.
	/// </summary>
	public override void drawGizmos()
	{

		if (vehicle.mountedPlayer == null)
			return;
			
		// ROTATE
		var targetVector = (vehicle.mountedPlayer.GetTargetPosition() - (scriptedEntity.pos + miningTurret.pos)).normalized;				
        var distanceCheckStart = vehicle.pos + miningTurret.pos + targetVector * Mathf.Abs(pivotX * 2);
        var distanceCheck = vehicle.pos + miningTurret.pos + targetVector * 12;

		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(distanceCheckStart, 1);
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(distanceCheck, 1);
	}
    #endregion
	
    /// <summary>
    /// Sets both mount positions to the same point, so flipping no longer moves the turret.
    /// </summary>
    public void SetTurret(Vector2 newPos)
    {
        turretPos = newPos;
        turretPosFlipped = newPos;
    }


}
