/*
 * Runs a hovering vehicle that can carry a mining turret. init copies the vehicle's stats from its
 * data. If a turret sprite is configured, init also builds the turret and loads its laser pick
 * data; without one, miningTurret stays null and update skips mining and pickup. Each frame,
 * update runs mining and item gathering first, then hover physics, energy drain, a timed
 * status-effect aura and shaping of the loop sound. MiningUpdate aims the beam, turns elapsed time
 * into whole points of tile damage, and keeps four laser visuals and the looping sounds in step
 * with the fire input. OnActivated starts or stops the engine sounds, and onKill releases every
 * sound and laser this object holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behaviour registered with the factory under the "Vehicle" and "Hoverminer" keys. The same
/// instance keeps the mining state, sounds and lasers across frames.
/// </summary>
[Factory("Vehicle", "Hoverminer")]
public class Hoverminer : ScriptedEntityBehaviour {
	/// <summary>
	/// Status effect id read from custom data in init. When it stays empty, update never applies
	/// the aura.
	/// </summary>
	private string effectGUID;

	/// <summary>
	/// Length of each downward ground ray in update. It bounds how far below the vehicle ground can
	/// be detected.
	/// </summary>
	private float hoverDistance = 3.5f;

	/// <summary>
	/// Five-second interval between status-effect pulses. update resets it each time it fires.
	/// </summary>
	private Timer effectTimer;

	private SoundInstance runSound;

	/// <summary>
	/// Base pitch and volume of the loop sound, captured when it starts. update scales from these
	/// values so its changes never compound across frames.
	/// </summary>
	private float runSoundPitch;

	private float runSoundVolume;

	private Vehicle vehicle;

	private VehicleData vData;

	private AnimationEffect miningTurret;

	/// <summary>
	/// Turret offsets for the unflipped and flipped sprite. MiningUpdate picks one each frame from
	/// the animation's flipX.
	/// </summary>
	private Vector2 turretPos = Vector2.zero;

	private Vector2 turretPosFlipped = Vector2.zero;

	/// <summary>
	/// Horizontal pivot of the turret sprite. Twice its absolute value is how far along the aim
	/// direction the beam starts, so the beam clears the barrel.
	/// </summary>
	private float pivotX;

	private ToolPickData laserPickData;

	/// <summary>
	/// Beam reach. MiningUpdate resets it to 12 every frame, then shortens it to the ray hit
	/// distance.
	/// </summary>
	private float beamLength = 12f;

	/// <summary>
	/// Four laser visuals: an "on" and an "off" beam for each of the foreground and background
	/// layers. MiningUpdate makes at most one of them visible at a time.
	/// </summary>
	private Laser fgLaserOff;

	private Laser bgLaserOff;

	private Laser fgLaserOn;

	private Laser bgLaserOn;

	private SoundInstance crushSound;

	private SoundInstance deepSound;

	private SoundInstance steamSound;

	private SoundInstance endSound;

	private SoundData _soundData;

	/// <summary>
	/// True when this frame's beam ends on a tile it can dig. It is passed to every laser's end-hit
	/// display.
	/// </summary>
	private bool hit = false;

	private float distance;

	private Point tile = default(Point);

	/// <summary>
	/// Last tile the beam damaged. A change of target clears both damage accumulators, so leftover
	/// fractions never spill onto a new tile.
	/// </summary>
	private Point lastTilePoint = new Point(0, 0);

	private float digSpeed = 5f;

	/// <summary>
	/// Fire state from the previous MiningUpdate. Comparing it with the current state detects the
	/// release, which plays the end sound once.
	/// </summary>
	private bool wasLeftDown = false;

	/// <summary>
	/// Fractional damage banked for the centre tile and for the neighbour pattern. Only whole
	/// points are applied, and the fraction is kept for the next frame.
	/// </summary>
	private double damageRemainder = 0d;

	private double radiusRemainder = 0d;

	/// <summary>
	/// Lookup from terrain type index to tile data. SetupHash rebuilds it before every debris
	/// lookup.
	/// </summary>
	private TileData[] terrainHash;

	private TileData tiledata;

	/// <summary>
	/// Game time of the last damage accumulation. The elapsed time since then sets how much damage
	/// is added.
	/// </summary>
	private double lastDigTime;

	private ParticleEmitterData tilehitParticleData;

    public override void init()
    {
        this.vehicle = (this.scriptedEntity as Vehicle);
        // Background animation drawn at a fixed offset from the vehicle, cycling through the seven
        // frame indices 0 to 6.
        this.vehicle.backgroundLayer = new AnimationEffect(this.vehicle.offset.x + 5f, this.vehicle.offset.y + 3f, f.S.A.jn(-1639549301), 320, 192, 0.066f, new int[]
        {
            0,
            1,
            2,
            3,
            4,
            5,
            6
        }, true);
        this.vehicle.isMechanical = true;
        // Falling damage modifier of zero stops hard landings from hurting the vehicle.
        this.vehicle.fallingDamageModifier = 0f;
        this.vData = (VehicleData)this.vehicle.data;
        this.vehicle.friction = this.vData.vehicleFriction;
        this.vehicle.maxVel = this.vData.vehicleMaxVel;
        this.vehicle.maxHealth = this.vData.maxHealth;
        this.vehicle.maxEnergy = this.vData.maxEnergy;
        // Health and energy start full, at the data maximums.
        this.vehicle.health = this.vData.maxHealth;
        this.vehicle.energy = this.vData.maxEnergy;
        this.vehicle.gravityFactor = this.vData.gravityFactor;
        // If the key is missing, the default leaves effectGUID empty, which turns off the aura
        // pulse in update.
        this.vehicle.data.customData.getString(f.S.A.jn(-1639540518), out this.effectGUID, string.Empty);
        this.effectTimer = new Timer(5.0);
        string customString = this.vData.GetCustomString(f.S.A.jn(-1639530252));
        // A turret is built only when a sprite is configured. Every other turret field keeps its
        // default otherwise.
        if (customString != string.Empty)
        {
            this.miningTurret = new AnimationEffect(1f, 2.5f, customString, 96, 32, 0f, new int[1], true);
            this.pivotX = this.vData.GetCustomFloat(f.S.A.jn(-1639530269));
            // Rotation pivot is set horizontally only, so the turret swings around a point on its
            // own centre line.
            this.miningTurret.pivot = new Vector2(this.pivotX, 0f);
            this.scriptedEntity.effects.addEffect(EffectDepth.Last, this.miningTurret);
            this.turretPos = this.vData.GetCustomVector2(f.S.A.jn(-1639530274));
            this.turretPosFlipped = this.vData.GetCustomVector2(f.S.A.jn(-1639530290));
            this.beamLength = this.vData.GetCustomFloat(f.S.A.jn(-1639530183));
            // A missing or zero beam length falls back to 12.
            if (this.beamLength == 0f)
            {
                this.beamLength = 12f;
            }
            string text = this.vData.GetCustomString(f.S.A.jn(-1639530218));
            // An empty laser pick key falls back to a fixed default key, so laserPickData is
            // always looked up when a turret exists.
            if (text == string.Empty)
            {
                text = f.S.A.jn(-1639530215);
            }
            this.laserPickData = EGame.i.getDatabase().getTangible<ToolPickData>(text);
            // Sets the radius used to fill vehicle.nearEntities, which GatherItems scans for
            // items.
            this.vehicle.nearEntityRange = 5f;
        }
    }

    public override void update()
    {
        // Mining and pickup run before the physics below. They read the fire input and rider, and
        // they do not depend on this frame's motion.
        if (this.miningTurret != null)
        {
            this.MiningUpdate();
            this.GatherItems();
        }
        Point hitTile;
        float hitDistance = 0f;
        float groundDistance = 100f;
        // Casts one downward ray per horizontal tile of the vehicle, from its bottom edge, and
        // keeps the shortest hit. With no hit, groundDistance keeps its start value of 100, which
        // exceeds both the 1 and 10 thresholds below.
        for (int i = 0; i < this.vehicle.size.x; i++)
        {
            if (this.vehicle.EOSWorld.collisionMap.raycastCollision(this.vehicle.pos.x + (float)i, this.vehicle.pos.y + (float)this.vehicle.size.y, 0f, this.hoverDistance, out hitDistance, out hitTile, CollisionType.None) && groundDistance > hitDistance)
            {
                groundDistance = hitDistance;
            }
        }
        // With no energy and more than one unit above ground, the vehicle drops: gravity is
        // restored, vertical friction is cleared and vertical speed is raised to 100. With energy
        // left or ground close, it hovers without gravity and the stored vehicle friction and
        // speed limits are restored.
        if (this.vehicle.energy == 0 && groundDistance > 1f)
        {
            this.vehicle.gravityFactor = 1f;
            this.vehicle.friction.y = 0f;
            this.vehicle.maxVel.y = 100f;
        }
        else
        {
            this.vehicle.gravityFactor = 0f;
            this.vehicle.friction = this.vehicle.vehicleFriction;
            this.vehicle.maxVel = this.vehicle.vehicleMaxVel;
            // Acceleration is rebuilt from zero each frame. Only held movement keys from a mounted
            // rider push the vehicle; negative y is the direction moveUp pushes.
            this.vehicle.accel.x = 0f;
            this.vehicle.accel.y = 0f;
            if (this.vehicle.mountedPlayer != null)
            {
                if (this.vehicle.moveLeft)
                {
                    this.vehicle.accel.x -= this.vehicle.vehicleAccel.x;
                }
                if (this.vehicle.moveRight)
                {
                    this.vehicle.accel.x += this.vehicle.vehicleAccel.x;
                }
                if (this.vehicle.moveUp)
                {
                    this.vehicle.accel.y -= this.vehicle.vehicleAccel.y;
                }
                if (this.vehicle.moveDown)
                {
                    this.vehicle.accel.y += this.vehicle.vehicleAccel.y;
                }
            }
            // Without horizontal input, the vehicle brakes at twice its acceleration while |vel.x|
            // exceeds 1. For example, vel.x = 3 gives accel.x = -2 × vehicleAccel.x, and at or
            // below 1 it just drifts on friction.
            if (this.vehicle.accel.x == 0f)
            {
                if (this.vehicle.vel.x > 1f)
                {
                    this.vehicle.accel.x -= this.vehicle.vehicleAccel.x * 2f;
                }
                else if (this.vehicle.vel.x < -1f)
                {
                    this.vehicle.accel.x += this.vehicle.vehicleAccel.x * 2f;
                }
            }
        }
        // Drain is rebuilt each frame. It adds a running cost for any horizontal motion and
        // another for rising faster than 90% of max vertical speed (e.g. vel.y < -9 when the max
        // is 10). A jetpack cost is added when ground is more than 10 away or was not detected at
        // all.
        this.vehicle.currentEnergyDrain = 0;
        if (this.vehicle.vel.x != 0f)
        {
            this.vehicle.currentEnergyDrain += this.vehicle.runningFuelCost;
        }
        if (this.vehicle.vel.y < this.vehicle.vehicleMaxVel.y * -0.9f)
        {
            this.vehicle.currentEnergyDrain += this.vehicle.runningFuelCost;
        }
        if (groundDistance > 10f)
        {
            this.vehicle.currentEnergyDrain += this.vehicle.jetPackFuelCost;
        }
        // Standing is cleared every frame because a hovering vehicle never rests on ground.
        this.vehicle.standing = false;
        if (this.effectTimer.expired() && this.effectGUID != string.Empty)
        {
            this.effectTimer.reset();
            // Each pulse applies the status effect to every player among the entities returned
            // within 15 units, using a buffer of 16 slots.
            Entity[] entities = new Entity[16];
            int entitiesInRange = this.vehicle.currentWorld.getEntitiesInRange(this.vehicle.pos, 15f, null, ref entities);
            for (int j = 0; j < entitiesInRange; j++)
            {
                if (entities[j].entityTypeID == EntityType.Player)
                {
                    ((PlayerEntity)entities[j]).statusEffects.ApplyEffect(this.effectGUID, this.vehicle, null);
                }
            }
        }
        // When idle, the running loop plays at 75% of base pitch and 50% of base volume. The
        // return only skips the end of the method.
        if (this.vehicle.accel == Vector2.zero)
        {
            if (this.runSound != null)
            {
                this.runSound.Pitch = this.runSoundPitch * 0.75f;
                this.runSound.Volume = this.runSoundVolume * 0.5f;
                return;
            }
        }
        else if (this.runSound != null)
        {
            this.runSound.Position = this.vehicle.pos;
            // Pitch rises with the larger speed axis relative to the larger limit axis. For
            // example, vel (3, -6) and maxVel (10, 12) give 6 / 12 = 0.5, so pitch is 1.5× base at
            // full base volume.
            float speedRatio = Mathf.Max(Mathf.Abs(this.vehicle.vel.x), Mathf.Abs(this.vehicle.vel.y)) / Mathf.Max(Mathf.Abs(this.vehicle.maxVel.x), Mathf.Abs(this.vehicle.maxVel.y));
            this.runSound.Pitch = this.runSoundPitch + this.runSoundPitch * speedRatio;
            this.runSound.Volume = this.runSoundVolume;
        }
    }

    public override void OnActivated(PlayerEntity activator)
    {
        // With a rider present, activation stops and clears the loop and plays the end sound if
        // one is set. With no rider, it starts the loop once and plays the start sound.
        if (this.vehicle.mountedPlayer != null)
        {
            if (this.runSound != null)
            {
                this.runSound.Stop();
                this.runSound = null;
            }
            if (this.vData.endSound != string.Empty)
            {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(this.vData.endSound), this.vehicle.pos);
                return;
            }
        }
        else
        {
            if (this.runSound == null && this.vData.loopSound != string.Empty)
            {
                this.runSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(this.vData.loopSound), this.vehicle.pos);
                this.runSound.loop = true;
                // Captures the sound's own pitch and volume as the base values that update scales
                // from.
                this.runSoundPitch = this.runSound.Pitch;
                this.runSoundVolume = this.runSound.Volume;
            }
            if (this.vData.startSound != string.Empty)
            {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)this.vehicle.data).startSound), this.vehicle.pos);
            }
        }
    }

    /// <summary>
    /// Stops every sound this object owns and removes each laser it created from its laser manager.
    /// </summary>
    public override void onKill()
    {
        if (this.runSound != null)
        {
            this.runSound.Stop();
            this.runSound = null;
        }
        this.StopMiningSounds();
        if (this.fgLaserOn != null)
        {
            Laser.Remove(this.fgLaserOn);
        }
        if (this.bgLaserOn != null)
        {
            Laser.Remove(this.bgLaserOn);
        }
        if (this.fgLaserOff != null)
        {
            Laser.Remove(this.fgLaserOff);
        }
        if (this.bgLaserOff != null)
        {
            Laser.Remove(this.bgLaserOff);
        }
    }

    /// <summary>
    /// Stops and clears the three mining loops. Clearing them lets MiningUpdate start fresh
    /// instances the next time fire is held.
    /// </summary>
    private void StopMiningSounds()
    {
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
    }

    private void MiningUpdate()
    {
        // Moves the turret to the flipped or unflipped offset so it stays attached when the sprite
        // mirrors.
        if (this.vehicle.currentAnim.flipX)
        {
            this.miningTurret.pos = this.turretPosFlipped;
        }
        else
        {
            this.miningTurret.pos = this.turretPos;
        }
        // With no rider, all lasers are hidden and mining sounds stopped. The turret still follows
        // the sprite flip above.
        if (this.vehicle.mountedPlayer == null)
        {
            if (this.fgLaserOn != null)
            {
                this.fgLaserOn.SetVisible(false);
            }
            if (this.bgLaserOn != null)
            {
                this.bgLaserOn.SetVisible(false);
            }
            if (this.fgLaserOff != null)
            {
                this.fgLaserOff.SetVisible(false);
            }
            if (this.bgLaserOff != null)
            {
                this.bgLaserOff.SetVisible(false);
            }
            this.StopMiningSounds();
            return;
        }
        // If the rider has no world, or that world forbids tile removal, the method returns before
        // aiming. Lasers keep their last state.
        if (this.vehicle.mountedPlayer.EOSWorld == null)
        {
            return;
        }
        if (!this.vehicle.mountedPlayer.EOSWorld.allowTileRemove)
        {
            return;
        }
        Vector2 direction = (this.vehicle.mountedPlayer.GetTargetPosition() - (this.scriptedEntity.pos + this.miningTurret.pos)).normalized;
        // Atan2 gives the aim angle in radians, converted to degrees for the turret sprite.
        this.miningTurret.angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        this.beamLength = 12f;
        // The beam starts |pivotX × 2| units along the aim from the turret position. beamEnd here
        // is only the offset passed to the ray test; after the tests it is replaced by the
        // absolute end point.
        Vector2 beamStart = this.vehicle.pos + this.miningTurret.pos + direction * Mathf.Abs(this.pivotX * 2f);
        Vector2 beamEnd = direction * this.beamLength;
        this.hit = false;
        // Foreground: one ray against laser-blocking tiles, and any hit both shortens the beam and
        // marks it as hitting.
        if (this.vehicle.foregroundMode)
        {
            if (this.vehicle.mountedPlayer.EOSWorld.collisionMap.raycastTest(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y, true, new CollisionTest(this.vehicle.mountedPlayer.EOSWorld.IsLaserPickBlocked), out this.distance, out this.tile))
            {
                this.beamLength = this.distance;
                this.hit = true;
            }
        }
        else
        {
            float blockedDistance = 0f;
            float digDistance = 0f;
            bool blocked = false;
            bool digHit = false;
            // Background: one ray finds blockers and a second finds diggable tiles. The dig hit
            // wins only if it is non-zero and nearer than the blocker, e.g. dig at 5 and block at
            // 8 gives length 5 with hit true. Otherwise a blocker only shortens the beam, with hit
            // false. Both calls write this.tile, so the dig ray's value is the one left.
            blocked = this.vehicle.mountedPlayer.EOSWorld.collisionMap.raycastTest(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y, true, new CollisionTest(this.vehicle.mountedPlayer.EOSWorld.IsLaserPickBlocked), out blockedDistance, out this.tile);
            digHit = this.vehicle.mountedPlayer.EOSWorld.collisionMap.raycastTest(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y, false, new CollisionTest(this.vehicle.mountedPlayer.EOSWorld.CanDig), out digDistance, out this.tile);
            if (digHit && blockedDistance > digDistance && digDistance != 0f)
            {
                this.beamLength = digDistance;
                this.hit = true;
            }
            else if (blocked)
            {
                this.beamLength = blockedDistance;
            }
        }
        beamEnd = beamStart + direction * this.beamLength;
        // The int cast truncates each coordinate toward zero, e.g. (10.7, 4.2) selects tile (10,
        // 4).
        Point target = new Point((int)beamEnd.x, (int)beamEnd.y);
        // The deep loop starts once when fire is held. It stops on release, and the release frame
        // plays a one-shot end sound because wasLeftDown was still true.
        if (this.vehicle.fire)
        {
            if (this.deepSound == null)
            {
                this._soundData = EGame.i.getDatabase().getTangible<SoundData>(this.laserPickData.deepSound);
                this.deepSound = gc.system.sound.Play(this._soundData, this.vehicle.pos);
                this.deepSound.loop = true;
            }
        }
        else
        {
            if (this.deepSound != null)
            {
                this.deepSound.Stop();
                this.deepSound = null;
            }
            if (this.wasLeftDown)
            {
                this._soundData = EGame.i.getDatabase().getTangible<SoundData>(this.laserPickData.endSound);
                this.endSound = gc.system.sound.Play(this._soundData, this.vehicle.pos);
                this.endSound.loop = false;
            }
        }
        this.wasLeftDown = this.vehicle.fire;
        // Damage happens only while fire is held and neither target coordinate is zero.
        if (this.vehicle.fire && target.x != 0 && target.y != 0)
        {
            if (target.x != this.lastTilePoint.x || target.y != this.lastTilePoint.y)
            {
                this.lastTilePoint = target;
                this.damageRemainder = 0.0;
                this.radiusRemainder = 0.0;
            }
            // Crush and steam loops start together at the beam end. Both are cleared together
            // later, so checking crushSound covers both.
            if (this.crushSound == null)
            {
                this._soundData = EGame.i.getDatabase().getTangible<SoundData>(this.laserPickData.crushSound);
                this.crushSound = gc.system.sound.Play(this._soundData, beamEnd);
                this.crushSound.loop = true;
                this._soundData = EGame.i.getDatabase().getTangible<SoundData>(this.laserPickData.steamSound);
                this.steamSound = gc.system.sound.Play(this._soundData, beamEnd);
                this.steamSound.loop = true;
            }
            // Terrain is read from the layer the vehicle works in. It selects both dig speed and
            // debris.
            TerrainType terrainType;
            if (this.vehicle.foregroundMode)
            {
                terrainType = this.vehicle.mountedPlayer.EOSWorld.GetForeground(target.x, target.y);
            }
            else
            {
                terrainType = this.vehicle.mountedPlayer.EOSWorld.GetBackground(target.x, target.y);
            }
            // Damage and XP are applied only when the rider is the local player. Debris particles
            // below run for any rider.
            if (this.vehicle.mountedPlayer == EGame.i.getLocalPlayer())
            {
                if (this.vehicle.foregroundMode)
                {
                    this.digSpeed = this.GetDigSpeed(true, terrainType);
                }
                else
                {
                    this.digSpeed = this.GetDigSpeed(false, terrainType);
                }
                float damageFactor = 1f;
                // Damage added is 100 / digSpeed per second of elapsed time. For example, digSpeed
                // 5 and 0.1 s add 2.0; with a pattern modifier of 0.5, 1.0 is added to the radius
                // amount.
                this.damageRemainder += 100.0 * (double)damageFactor / (double)this.digSpeed * (gc.system.Time - this.lastDigTime);
                this.radiusRemainder += 100.0 * (double)damageFactor * (double)this.laserPickData.patternModifier / (double)this.digSpeed * (gc.system.Time - this.lastDigTime);
                this.lastDigTime = gc.system.Time;
                int earnedXP = 0;
                int tileXP = 0;
                // Only whole points are applied, and the fraction carries over. For example, 2.4
                // deals 2 points and leaves 0.4. XP is read before damage, while the tile type
                // still exists, and counts only when DoDamageTile returns true.
                if (this.damageRemainder > 1.0)
                {
                    tileXP = this.GetScienceXP(this.vehicle.foregroundMode, target.x, target.y);
                    if (this.vehicle.mountedPlayer.EOSWorld.DoDamageTile(this.vehicle.foregroundMode, TileDamageType.Heat, true, (int)Math.Floor(this.damageRemainder), target.x, target.y, true, true))
                    {
                        SteamAPI.CSteamAchievements_ProgressStat(f.S.A.jn(-1639549238));
                        earnedXP += tileXP;
                    }
                    this.damageRemainder -= Math.Floor(this.damageRemainder);
                }
                // Neighbour damage needs a whole point banked, a diggable centre tile and no
                // placeable block on it. Tiles locked by predefined events are skipped.
                if (this.radiusRemainder > 1.0 && this.vehicle.mountedPlayer.EOSWorld.CanDig(this.vehicle.foregroundMode, target.x, target.y) && !this.vehicle.mountedPlayer.EOSWorld.HasPlaceableBlock(target.x, target.y))
                {
                    switch (this.laserPickData.beamPattern)
                    {
                        // Pattern 1 hits the four orthogonal neighbours, where exactly one offset
                        // is zero.
                        case 1:
                            for (int i = -1; i < 2; i++)
                            {
                                for (int j = -1; j < 2; j++)
                                {
                                    if (i != 0 || j != 0)
                                    {
                                        if (i == 0 || j == 0)
                                        {
                                            if (!this.vehicle.mountedPlayer.EOSWorld.IsPredefinedEventLocked(target.x + i, target.y + j))
                                            {
                                                tileXP = this.GetScienceXP(this.vehicle.foregroundMode, target.x + i, target.y + j);
                                                if (this.vehicle.mountedPlayer.EOSWorld.DoDamageTile(this.vehicle.foregroundMode, TileDamageType.Heat, true, (int)Math.Floor(this.radiusRemainder), target.x + i, target.y + j, true, false))
                                                {
                                                    SteamAPI.CSteamAchievements_ProgressStat(f.S.A.jn(-1639549238));
                                                    earnedXP += tileXP;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        // Pattern 2 hits all eight surrounding tiles. Any other pattern value
                        // damages no neighbours, but the whole part is still removed below.
                        case 2:
                            for (int k = -1; k < 2; k++)
                            {
                                for (int l = -1; l < 2; l++)
                                {
                                    if (k != 0 || l != 0)
                                    {
                                        if (!this.vehicle.mountedPlayer.EOSWorld.IsPredefinedEventLocked(target.x + k, target.y + l))
                                        {
                                            tileXP = this.GetScienceXP(this.vehicle.foregroundMode, target.x + k, target.y + l);
                                            if (this.vehicle.mountedPlayer.EOSWorld.DoDamageTile(this.vehicle.foregroundMode, TileDamageType.Heat, true, (int)Math.Floor(this.radiusRemainder), target.x + k, target.y + l, true, false))
                                            {
                                                SteamAPI.CSteamAchievements_ProgressStat(f.S.A.jn(-1639549238));
                                                earnedXP += tileXP;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                    this.radiusRemainder -= Math.Floor(this.radiusRemainder);
                }
                // XP from the centre and neighbours is summed and added in one call.
                if (earnedXP > 0)
                {
                    this.vehicle.mountedPlayer.Stats.AddScienceXP(earnedXP);
                }
            }
            // Debris particles spawn at the target whenever the tile can take heat damage, using
            // the particle of the tile data that matches the terrain type.
            if (this.vehicle.mountedPlayer.EOSWorld.CanDamageTile(this.vehicle.foregroundMode, TileDamageType.Heat, target.x, target.y))
            {
                string terrainDebris = this.GetTerrainDebris(terrainType);
                if (terrainDebris != null)
                {
                    this.tiledata = EGame.i.getDatabase().getTangible<TileData>(terrainDebris);
                    this.tilehitParticleData = EGame.i.getDatabase().getTangible<ParticleEmitterData>(f.S.A.jn(-1639549127));
                    this.vehicle.mountedPlayer.currentWorld.overParticleManager.SpawnParticals(1, 1f, this.tiledata.tileParticle, new Vector2((float)target.x, (float)target.y), new Vector2(2f, 2f), this.tilehitParticleData);
                }
            }
        }
        else
        {
            // When fire is released or the target is zero, the crush and steam loops stop. Centre
            // damage and the timer reset, so holding fire again does not add the idle time as
            // damage.
            if (this.crushSound != null)
            {
                this.crushSound.Stop();
                this.crushSound = null;
                this.steamSound.Stop();
                this.steamSound = null;
            }
            this.damageRemainder = 0.0;
            this.lastDigTime = gc.system.Time;
        }
        // The loops that are still running follow the beam end each frame.
        if (this.crushSound != null)
        {
            this.crushSound.Position = beamEnd;
        }
        if (this.steamSound != null)
        {
            this.steamSound.Position = beamEnd;
        }
        if (this.deepSound != null)
        {
            this.deepSound.Position = beamEnd;
        }
        // Stops all mining loops whenever fire is not held, including the deep loop.
        if (!this.vehicle.fire)
        {
            target.x = 0;
            target.y = 0;
            this.StopMiningSounds();
        }
        if (this.vehicle.mountedPlayer != null)
        {
            // Each laser is created once, the first time a rider is present, and is then reused
            // every frame.
            if (this.fgLaserOn == null)
            {
                this.fgLaserOn = this.vehicle.mountedPlayer.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(f.S.A.jn(-1639549158)));
            }
            if (this.bgLaserOn == null)
            {
                this.bgLaserOn = this.vehicle.mountedPlayer.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(f.S.A.jn(-1639549158)));
            }
            if (this.fgLaserOff == null)
            {
                this.fgLaserOff = this.vehicle.mountedPlayer.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(f.S.A.jn(-1639549058)));
            }
            if (this.bgLaserOff == null)
            {
                this.bgLaserOff = this.vehicle.mountedPlayer.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(f.S.A.jn(-1639549102)));
            }
            // All four lasers share one geometry. Visibility picks exactly one: the on or off
            // beam, by fire state, on the foreground or background layer, by mode.
            if (this.fgLaserOn != null)
            {
                this.fgLaserOn.SetPosition(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y);
                this.fgLaserOn.SetEndHit(this.hit);
                this.fgLaserOn.SetVisible(this.vehicle.fire && this.vehicle.foregroundMode);
            }
            if (this.bgLaserOn != null)
            {
                this.bgLaserOn.SetPosition(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y);
                this.bgLaserOn.SetEndHit(this.hit);
                this.bgLaserOn.SetVisible(this.vehicle.fire && !this.vehicle.foregroundMode);
            }
            if (this.fgLaserOff != null)
            {
                this.fgLaserOff.SetPosition(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y);
                this.fgLaserOff.SetEndHit(this.hit);
                this.fgLaserOff.SetVisible(!this.vehicle.fire && this.vehicle.foregroundMode);
            }
            if (this.bgLaserOff != null)
            {
                this.bgLaserOff.SetPosition(beamStart.x, beamStart.y, beamEnd.x, beamEnd.y);
                this.bgLaserOff.SetEndHit(this.hit);
                this.bgLaserOff.SetVisible(!this.vehicle.fire && !this.vehicle.foregroundMode);
            }
        }
    }

    /// <summary>
    /// Returns the laser pick's dig speed field for the terrain type and layer. It divides the
    /// damage rate, so higher values dig slower. Types with no matching case return backStructural
    /// on either layer.
    /// </summary>
    private float GetDigSpeed(bool foregroundMode, TerrainType type)
    {
        if (foregroundMode)
        {
            switch (type)
            {
                case TerrainType.Dirt:
                    return this.laserPickData.foreDirt;
                case TerrainType.Rock:
                    return this.laserPickData.foreRock;
                case TerrainType.Mud:
                    return this.laserPickData.foreMud;
                case TerrainType.Clay:
                    return this.laserPickData.foreClay;
                case TerrainType.Aluminum:
                    return this.laserPickData.foreAluminum;
                case TerrainType.Titanium:
                    return this.laserPickData.foreTitanium;
                case TerrainType.Uranium:
                    return this.laserPickData.foreUranium;
                case TerrainType.Radium:
                    return this.laserPickData.foreRadium;
                case TerrainType.Promethium:
                    return this.laserPickData.forePromethium;
                case TerrainType.Ice:
                    return this.laserPickData.foreIce;
                case TerrainType.DarkMatter:
                    return this.laserPickData.foreDarkMatter;
                case TerrainType.Biomass:
                    return this.laserPickData.foreBiomass;
                case TerrainType.StructureDirt:
                    return this.laserPickData.foreStructDirt;
                case TerrainType.StructureClay:
                    return this.laserPickData.foreStructClay;
                case TerrainType.StructureMud:
                    return this.laserPickData.foreStructMud;
                case TerrainType.StructureRock:
                    return this.laserPickData.foreStructRock;
                case TerrainType.StructureIce:
                    return this.laserPickData.foreStructIce;
                case TerrainType.StructureAluminum:
                    return this.laserPickData.foreStructAluminum;
                case TerrainType.StructureTitanium:
                    return this.laserPickData.foreStructTitanium;
                case TerrainType.StructureUranium:
                    return this.laserPickData.foreStructUranium;
                case TerrainType.StructurePromethium:
                    return this.laserPickData.foreStructPromethium;
                case TerrainType.StructureRadium:
                    return this.laserPickData.foreStructRadium;
                case TerrainType.StructureDarkMatter:
                    return this.laserPickData.foreStructDarkMatter;
                case TerrainType.StructureBiomass:
                    return this.laserPickData.foreStructBiomass;
                case TerrainType.ArtificalAutomation:
                    return this.laserPickData.forStructArtificalAutomation;
                case TerrainType.ArtificalEgyptian:
                    return this.laserPickData.foreStructArtificalEgyptian;
                case TerrainType.ArtificalFantic:
                    return this.laserPickData.foreStructArtificalFantic;
                case TerrainType.ArtificalHeadHunter:
                    return this.laserPickData.foreStructArtificalHeadHunter;
                case TerrainType.StructureHeadHunterBamboo:
                    return this.laserPickData.foreStructHeadHunterBamboo;
                case TerrainType.StructureHeadHunterDetail:
                    return this.laserPickData.foreStructHeadHunterDetail;
                case TerrainType.StructureHeadHunterGlyph:
                    return this.laserPickData.foreStructHeadHunterGlyph;
                case TerrainType.StructureHeadHunterTech:
                    return this.laserPickData.foreStructHeadHunterTech;
                case TerrainType.StructureHeadHunterTile:
                    return this.laserPickData.foreStructHeadHunterTile;
                case TerrainType.StructureHeadHunterWindow:
                    return this.laserPickData.foreStructHeadHunterWindow;
                case TerrainType.StructurePenguinHeat:
                    return this.laserPickData.foreStructPenguinHeat;
                case TerrainType.StructurePenguinIceBlock:
                    return this.laserPickData.foreStructPenguinIceBlock;
                case TerrainType.StructurePenguinOrWhite:
                    return this.laserPickData.foreStructPenguinOrwhite;
                case TerrainType.StructurePenguinPipeline:
                    return this.laserPickData.foreStructPenguinPipeline;
                case TerrainType.StructurePenguinTech:
                    return this.laserPickData.foreStructPenguinTech;
                case TerrainType.StructurePenguinWindow:
                    return this.laserPickData.foreStructPenguinWindow;
                case TerrainType.StructureCandyCane:
                    return this.laserPickData.foreStructCandyCane;
                case TerrainType.StructureAutomotopiaCleanWhite:
                    return this.laserPickData.foreStructAutomotopiaCleanWhite;
                case TerrainType.StructureAutomotopiaCooler:
                    return this.laserPickData.foreStructAutomotopiaCooler;
                case TerrainType.StructureAutomotopiaCordWall:
                    return this.laserPickData.foreStructAutomotopiaCordWall;
                case TerrainType.StructureAutomotopiaPowerBeam:
                    return this.laserPickData.foreStructAutomotopiaPowerBeam;
                case TerrainType.StructureAutomotopiaWindowBeam:
                    return this.laserPickData.foreStructAutomotopiaWindowBeam;
                case TerrainType.StructureAutomotopiaWindowGrate:
                    return this.laserPickData.foreStructAutomotopiaWindowGrate;
                case TerrainType.PrimalCrimvine:
                    return this.laserPickData.forePrimalCrimVine;
                case TerrainType.PrimalPod:
                    return this.laserPickData.forePrimalPod;
                case TerrainType.PrimalVine:
                    return this.laserPickData.forePrimalVine;
                case TerrainType.Lab:
                    return this.laserPickData.foreStructLab;
                case TerrainType.LabWindow:
                    return this.laserPickData.foreStructLabWindow;
                case TerrainType.LivingWindow:
                    return this.laserPickData.foreStructLivingWindow;
                case TerrainType.NestCrab:
                    return this.laserPickData.foreNestCrab;
                case TerrainType.NestJelly:
                    return this.laserPickData.foreNestJelly;
                case TerrainType.NestRaptor:
                    return this.laserPickData.foreNestRaptor;
                case TerrainType.NestZombie:
                    return this.laserPickData.foreNestZombie;
                case TerrainType.TerraformPipe:
                    return this.laserPickData.foreStructTerraformPipe;
                case TerrainType.TerraformWindow:
                    return this.laserPickData.foreStructTerraformWindow;
                case TerrainType.TerraformZag:
                    return this.laserPickData.foreStructTerraformZag;
                case TerrainType.ArkPlatform:
                    return this.laserPickData.foreStructArkPlatform;
            }
            return this.laserPickData.backStructural;
        }
        switch (type)
        {
            case TerrainType.Dirt:
                return this.laserPickData.backDirt;
            case TerrainType.Rock:
                return this.laserPickData.backRock;
            case TerrainType.Mud:
                return this.laserPickData.backMud;
            case TerrainType.Clay:
                return this.laserPickData.backClay;
            case TerrainType.Aluminum:
                return this.laserPickData.backAluminum;
            case TerrainType.Titanium:
                return this.laserPickData.backTitanium;
            case TerrainType.Uranium:
                return this.laserPickData.backUranium;
            case TerrainType.Radium:
                return this.laserPickData.backRadium;
            case TerrainType.Promethium:
                return this.laserPickData.backPromethium;
            case TerrainType.Ice:
                return this.laserPickData.backIce;
            case TerrainType.DarkMatter:
                return this.laserPickData.backDarkMatter;
            case TerrainType.Biomass:
                return this.laserPickData.backBiomass;
            case TerrainType.StructureDirt:
                return this.laserPickData.backStructDirt;
            case TerrainType.StructureClay:
                return this.laserPickData.backStructClay;
            case TerrainType.StructureMud:
                return this.laserPickData.backStructMud;
            case TerrainType.StructureRock:
                return this.laserPickData.backStructRock;
            case TerrainType.StructureIce:
                return this.laserPickData.backStructIce;
            case TerrainType.StructureAluminum:
                return this.laserPickData.backStructAluminum;
            case TerrainType.StructureTitanium:
                return this.laserPickData.backStructTitanium;
            case TerrainType.StructureUranium:
                return this.laserPickData.backStructUranium;
            case TerrainType.StructurePromethium:
                return this.laserPickData.backStructPromethium;
            case TerrainType.StructureRadium:
                return this.laserPickData.backStructRadium;
            case TerrainType.StructureDarkMatter:
                return this.laserPickData.backStructDarkMatter;
            case TerrainType.StructureBiomass:
                return this.laserPickData.backStructBiomass;
            case TerrainType.ArtificalAutomation:
                return this.laserPickData.backStructArtificalAutomation;
            case TerrainType.ArtificalEgyptian:
                return this.laserPickData.backStructArtificalEgyptian;
            case TerrainType.ArtificalFantic:
                return this.laserPickData.backStructArtificalFantic;
            case TerrainType.ArtificalHeadHunter:
                return this.laserPickData.backStructArtificalHeadHunter;
            case TerrainType.StructureHeadHunterBamboo:
                return this.laserPickData.backStructHeadHunterBamboo;
            case TerrainType.StructureHeadHunterDetail:
                return this.laserPickData.backStructHeadHunterDetail;
            case TerrainType.StructureHeadHunterGlyph:
                return this.laserPickData.backStructHeadHunterGlyph;
            case TerrainType.StructureHeadHunterTech:
                return this.laserPickData.backStructHeadHunterTech;
            case TerrainType.StructureHeadHunterTile:
                return this.laserPickData.backStructHeadHunterTile;
            case TerrainType.StructureHeadHunterWindow:
                return this.laserPickData.backStructHeadHunterWindow;
            case TerrainType.StructurePenguinHeat:
                return this.laserPickData.backStructPenguinHeat;
            case TerrainType.StructurePenguinIceBlock:
                return this.laserPickData.backStructPenguinIceBlock;
            case TerrainType.StructurePenguinOrWhite:
                return this.laserPickData.backStructPenguinOrwhite;
            case TerrainType.StructurePenguinPipeline:
                return this.laserPickData.backStructPenguinPipeline;
            case TerrainType.StructurePenguinTech:
                return this.laserPickData.backStructPenguinTech;
            case TerrainType.StructurePenguinWindow:
                return this.laserPickData.backStructPenguinWindow;
            case TerrainType.StructureCandyCane:
                return this.laserPickData.backStructCandyCane;
            case TerrainType.StructureAutomotopiaCleanWhite:
                return this.laserPickData.backStructAutomotopiaCleanWhite;
            case TerrainType.StructureAutomotopiaCooler:
                return this.laserPickData.backStructAutomotopiaCooler;
            case TerrainType.StructureAutomotopiaCordWall:
                return this.laserPickData.backStructAutomotopiaCordWall;
            case TerrainType.StructureAutomotopiaPowerBeam:
                return this.laserPickData.backStructAutomotopiaPowerBeam;
            case TerrainType.StructureAutomotopiaWindowBeam:
                return this.laserPickData.backStructAutomotopiaWindowBeam;
            case TerrainType.StructureAutomotopiaWindowGrate:
                return this.laserPickData.backStructAutomotopiaWindowGrate;
            case TerrainType.PrimalCrimvine:
                return this.laserPickData.backPrimalCrimVine;
            case TerrainType.PrimalPod:
                return this.laserPickData.backPrimalPod;
            case TerrainType.PrimalVine:
                return this.laserPickData.backPrimalVine;
            case TerrainType.Lab:
                return this.laserPickData.backStructLab;
            case TerrainType.LabWindow:
                return this.laserPickData.backStructLabWindow;
            case TerrainType.LivingWindow:
                return this.laserPickData.backStructLivingWindow;
            case TerrainType.NestCrab:
                return this.laserPickData.backNestCrab;
            case TerrainType.NestJelly:
                return this.laserPickData.backNestJelly;
            case TerrainType.NestRaptor:
                return this.laserPickData.backNestRaptor;
            case TerrainType.NestZombie:
                return this.laserPickData.backNestZombie;
            case TerrainType.TerraformPipe:
                return this.laserPickData.backStructTerraformPipe;
            case TerrainType.TerraformWindow:
                return this.laserPickData.backStructTerraformWindow;
            case TerrainType.TerraformZag:
                return this.laserPickData.backStructTerraformZag;
            case TerrainType.ArkPlatform:
                return this.laserPickData.backStructArkPlatform;
        }
        return this.laserPickData.backStructural;
    }

    /// <summary>
    /// Returns the science XP constant for the terrain at a tile on the chosen layer, read before
    /// that tile is damaged. Types without a case, such as the artificial, Automotopia, primal,
    /// lab, nest and terraform ones, give 0.
    /// </summary>
    private int GetScienceXP(bool foregroundMode, int targetX, int targetY)
    {
        TerrainType terrainType;
        if (foregroundMode)
        {
            terrainType = this.vehicle.mountedPlayer.EOSWorld.GetForeground(targetX, targetY);
        }
        else
        {
            terrainType = this.vehicle.mountedPlayer.EOSWorld.GetBackground(targetX, targetY);
        }
        switch (terrainType)
        {
            case TerrainType.Dirt:
                return ScienceXP.SCIENCE_PER_DIRT;
            case TerrainType.Rock:
                return ScienceXP.SCIENCE_PER_ROCK;
            case TerrainType.Mud:
                return ScienceXP.SCIENCE_PER_MUD;
            case TerrainType.Clay:
                return ScienceXP.SCIENCE_PER_CLAY;
            case TerrainType.Ice:
                return ScienceXP.SCIENCE_PER_ICE;
            case TerrainType.Biomass:
                return ScienceXP.SCIENCE_PER_BIOMASS;
            case TerrainType.Aluminum:
                return ScienceXP.SCIENCE_PER_ALUMINUM;
            case TerrainType.Uranium:
                return ScienceXP.SCIENCE_PER_URANIUM;
            case TerrainType.Titanium:
                return ScienceXP.SCIENCE_PER_TITANIUM;
            case TerrainType.Radium:
                return ScienceXP.SCIENCE_PER_RADIUM;
            case TerrainType.DarkMatter:
                return ScienceXP.SCIENCE_PER_DARKMATTER;
            case TerrainType.Promethium:
                return ScienceXP.SCIENCE_PER_PROMETHIUM;
            case TerrainType.StructureDirt:
                return ScienceXP.SCIENCE_PER_STRUCTUREDIRT;
            case TerrainType.StructureRock:
                return ScienceXP.SCIENCE_PER_STRUCTUREROCK;
            case TerrainType.StructureMud:
                return ScienceXP.SCIENCE_PER_STRUCTUREMUD;
            case TerrainType.StructureClay:
                return ScienceXP.SCIENCE_PER_STRUCTURECLAY;
            case TerrainType.StructureIce:
                return ScienceXP.SCIENCE_PER_STRUCTUREICE;
            case TerrainType.StructureBiomass:
                return ScienceXP.SCIENCE_PER_STRUCTUREBIOMASS;
            case TerrainType.StructureAluminum:
                return ScienceXP.SCIENCE_PER_STRUCTUREALUMINUM;
            case TerrainType.StructureUranium:
                return ScienceXP.SCIENCE_PER_STRUCTUREURANIUM;
            case TerrainType.StructureTitanium:
                return ScienceXP.SCIENCE_PER_STRUCTURETITANIUM;
            case TerrainType.StructureRadium:
                return ScienceXP.SCIENCE_PER_STRUCTURERADIUM;
            case TerrainType.StructureDarkMatter:
                return ScienceXP.SCIENCE_PER_STRUCTUREDARKMATTER;
            case TerrainType.StructurePromethium:
                return ScienceXP.SCIENCE_PER_STRUCTUREPROMETHIUM;
            case TerrainType.StructureHeadHunterBamboo:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERBAMBOO;
            case TerrainType.StructureHeadHunterDetail:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERDETAIL;
            case TerrainType.StructureHeadHunterGlyph:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERGLYPH;
            case TerrainType.StructureHeadHunterTech:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERTECH;
            case TerrainType.StructureHeadHunterTile:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERTILE;
            case TerrainType.StructureHeadHunterWindow:
                return ScienceXP.SCIENCE_PER_STRUCTUREHEADHUNTERWINDOW;
            case TerrainType.StructurePenguinHeat:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINHEAT;
            case TerrainType.StructurePenguinIceBlock:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINICEBLOCK;
            case TerrainType.StructurePenguinOrWhite:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINORWHITE;
            case TerrainType.StructurePenguinPipeline:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINPIPELINE;
            case TerrainType.StructurePenguinTech:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINTECH;
            case TerrainType.StructurePenguinWindow:
                return ScienceXP.SCIENCE_PER_STRUCTUREPENGUINWINDOW;
        }
        return 0;
    }

    /// <summary>
    /// Fills a 76-slot array indexed by each tile data's tileType. Every tileType must be below 76.
    /// When two entries share a type, the later one in the list wins.
    /// </summary>
    private void SetupHash()
	{
		this.terrainHash = new TileData[76];
		List<TileData> tangibles = EGame.i.getDatabase().getTangibles<TileData>();
		foreach (TileData current in tangibles)
		{
			this.terrainHash[(int)current.tileType] = current;
		}
	}

	/// <summary>
	/// Returns the guid of the tile data registered for this terrain type, or null when none
	/// exists. The caller then skips spawning particles.
	/// </summary>
	private string GetTerrainDebris(TerrainType type)
	{
		this.SetupHash();
		if (this.terrainHash[(int)type] == null)
		{
			return null;
		}
		return this.terrainHash[(int)type].guid;
	}

	/// <summary>
	/// Scans nearEntities and stops at the first null slot. It grabs at most one world item per
	/// call, the first one the rider's container can receive.
	/// </summary>
	public void GatherItems()
	{
		if (this.vehicle.mountedPlayer == null)
		{
			return;
		}
		Entity[] nearEntities = this.vehicle.nearEntities;
		Entity[] array = nearEntities;
		for (int i = 0; i < array.Length; i++)
		{
			Entity entity = array[i];
			if (entity == null)
			{
				return;
			}
			if (entity.entityTypeID == EntityType.WorldItem)
			{
				WorldItem worldItem = (WorldItem)entity;
				if (this.vehicle.mountedPlayer.Container.CanReceive(worldItem.item))
				{
					worldItem.Grabbing(this.vehicle.mountedPlayer);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Editor gizmos show the beam: a red sphere at the beam start and a green sphere at a fixed
	/// 12-unit reach, both of radius 1. The ray-shortened length is not used.
	/// </summary>
	public override void drawGizmos()
	{
		if (this.vehicle.mountedPlayer == null)
		{
			return;
		}
		Vector2 normalized = (this.vehicle.mountedPlayer.GetTargetPosition() - (this.vehicle.pos + this.miningTurret.pos)).normalized;
		Vector2 beamStart = this.vehicle.pos + this.miningTurret.pos + normalized * Mathf.Abs(this.pivotX * 2f);
		Vector2 beamEnd = this.vehicle.pos + this.miningTurret.pos + normalized * 12f;
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(beamStart, 1f);
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(beamEnd, 1f);
	}

	/// <summary>
	/// Sets both offsets to the same value, so flipping the sprite no longer moves the turret.
	/// </summary>
	public void SetTurret(Vector2 newPos)
	{
		this.turretPos = newPos;
		this.turretPosFlipped = newPos;
	}
}
