/*
 * Drives a hovering lifter vehicle using the same hover model as the turret vehicle, but without
 * any weapon. init builds the background animation, fills health and energy from VehicleData, and
 * reads an optional status effect GUID. update raycasts down from each unit of width to find the
 * nearest ground. It falls when out of energy and more than 1 unit up. Otherwise it floats with
 * four-way input and braking. It then sets energy drain, pulses the status effect to nearby
 * players and scales the engine loop. OnActivated starts or stops that loop, and onKill stops it.
 */
using UnityEngine;

[FactoryAttribute("Vehicle", "Hoverlifter")]
public class Hoverlifter : ScriptedEntityBehaviour
{
    /// <summary>
    /// Length of each downward ground ray.
    /// </summary>
    private float hoverDistance = 3.5f;
    private string effectGUID;
    /// <summary>
    /// Created in init with 5 s between status effect pulses.
    /// </summary>
    private Timer effectTimer;
    private SoundInstance runSound;
    private float runSoundPitch;
    private float runSoundVolume;
    /// <summary>
    /// Cached in init. update also casts the same entity again as veh, and the two are used
    /// interchangeably.
    /// </summary>
    private Vehicle vehicle;
    private VehicleData vData;

    public override void init()
    {

        (this.scriptedEntity as Vehicle).backgroundLayer = new AnimationEffect(scriptedEntity.offset.x + 5f, scriptedEntity.offset.y + 3f, f.S.A.jn(-1639549301), 320, 192, 0.066f, new int[]{
            0,
            1,
            2,
            3,
            4,
            5,
            6
        }, true);

        vehicle = (this.scriptedEntity as Vehicle);
        vehicle.isMechanical = true;
        vehicle.fallingDamageModifier = 0;

        vData = ((VehicleData)vehicle.data);
        scriptedEntity.friction = vData.vehicleFriction;
        scriptedEntity.maxVel = vData.vehicleMaxVel;
        scriptedEntity.maxHealth = vData.maxHealth;
        scriptedEntity.maxEnergy = vData.maxEnergy;
        scriptedEntity.health = vData.maxHealth;
        scriptedEntity.energy = vData.maxEnergy;
        scriptedEntity.gravityFactor = vData.gravityFactor;
        // An empty value disables the periodic status effect.
        this.effectGUID = this.scriptedEntity.data.GetCustomString(f.S.A.jn(-1639549219));
        this.effectTimer = new Timer(5.0);
    }

    public override void update()
    {
        Vehicle veh = this.scriptedEntity as Vehicle;
        float closestDistance = 100f;
        float hitDistance = 0f;
        Point hitPoint;
        // One ray per unit of width, cast down from the bottom edge. closestDistance stays 100 if
        // nothing is hit.
        for (int i = 0; i < this.scriptedEntity.size.x; i++)
        {
            if (this.scriptedEntity.EOSWorld.collisionMap.raycastCollision(this.scriptedEntity.pos.x + i, this.scriptedEntity.pos.y + this.scriptedEntity.size.y, 0f, this.hoverDistance, out hitDistance, out hitPoint, CollisionType.None))
            {
                if (closestDistance > hitDistance)
                {
                    closestDistance = hitDistance;
                }
            }
        }

        // Out of energy and more than 1 unit up (or no ground found), the lifter falls. Gravity is
        // 1, vertical friction is removed and fall speed is capped at 100.
        if (veh.energy == 0 && closestDistance > 1)
        {
            this.scriptedEntity.gravityFactor = 1f;
            this.scriptedEntity.friction.y = 0;
            this.scriptedEntity.maxVel.y = 100;
        }
        else
        {
            // Hover settings are restored each frame from the vehicle's own friction and max
            // velocity.
            this.scriptedEntity.gravityFactor = 0f;
            this.scriptedEntity.friction = this.vehicle.vehicleFriction;
            this.scriptedEntity.maxVel = this.vehicle.vehicleMaxVel;

            this.scriptedEntity.accel.x = 0f;
            this.scriptedEntity.accel.y = 0f;
            if (veh.mountedPlayer != null)
            {
                if (veh.moveLeft)
                {
                    this.scriptedEntity.accel.x -= veh.vehicleAccel.x;
                }
                if (veh.moveRight)
                {
                    this.scriptedEntity.accel.x += veh.vehicleAccel.x;
                }
                if (veh.moveUp)
                {
                    this.scriptedEntity.accel.y -= veh.vehicleAccel.y;
                }
                if (veh.moveDown)
                {
                    this.scriptedEntity.accel.y += veh.vehicleAccel.y;
                }
            }

            // Without horizontal input, the lifter brakes at double acceleration while |vel.x| >
            // 1. Example: vel.x = -4 gives accel.x = +2·vehicleAccel.x.
            if (this.scriptedEntity.accel.x == 0)
            {
                if (this.scriptedEntity.vel.x > 1)
                {
                    this.scriptedEntity.accel.x -= veh.vehicleAccel.x * 2;
                }
                else if (this.scriptedEntity.vel.x < -1)
                {
                    this.scriptedEntity.accel.x += veh.vehicleAccel.x * 2;
                }
            }


        }

        // Drain starts from zero each frame. It adds the running cost for horizontal motion and
        // again for fast climbing (vel.y below -0.9·max). It adds the jet pack cost when no ground
        // lies within reach.
        veh.currentEnergyDrain = 0;
        if (this.scriptedEntity.vel.x != 0f)
        {
            veh.currentEnergyDrain = veh.currentEnergyDrain + veh.runningFuelCost;
        }
        if (this.scriptedEntity.vel.y < veh.vehicleMaxVel.y * -0.9f)
        {
            veh.currentEnergyDrain = veh.currentEnergyDrain + veh.runningFuelCost;
        }
        if (closestDistance > 10f)
        {
            veh.currentEnergyDrain = veh.currentEnergyDrain + veh.jetPackFuelCost;
        }

        // Cleared every frame. Ground contact is judged only by the raycasts above.
        veh.standing = false;
        // Every 5 s, applies the effect to each player within 15 units. At most 16 entities are
        // gathered.
        if (this.effectTimer.expired() && this.effectGUID != string.Empty)
        {
            this.effectTimer.reset();
            Entity[] tmpEnts = new Entity[16];
            int numEnts = veh.currentWorld.getEntitiesInRange(veh.pos, 15f, null, ref tmpEnts);
            for (int i = 0; i < numEnts; i++)
            {
                if (tmpEnts[i].entityTypeID == EntityType.Player)
                    ((PlayerEntity)tmpEnts[i]).statusEffects.ApplyEffect(this.effectGUID, veh);
            }
        }

        // The engine loop idles at 75% pitch and half volume. While accelerating, pitch grows with
        // the larger velocity component over the larger max-velocity component.
        if (this.scriptedEntity.accel == Vector2.zero)
        {
            if (this.runSound != null)
            {
                this.runSound.Pitch = this.runSoundPitch * 0.75f;
                this.runSound.Volume = this.runSoundVolume * 0.5f;
            }
        }
        else
        {
            if (this.runSound != null)
            {
                this.runSound.Position = this.scriptedEntity.pos;
                var percentageSpeed = Mathf.Max(Mathf.Abs(this.scriptedEntity.vel.x), Mathf.Abs(this.scriptedEntity.vel.y)) / Mathf.Max(Mathf.Abs(this.scriptedEntity.maxVel.x), Mathf.Abs(this.scriptedEntity.maxVel.y));
                this.runSound.Pitch = this.runSoundPitch + this.runSoundPitch * percentageSpeed;
                this.runSound.Volume = this.runSoundVolume;
            }
        }
    }

    /// <summary>
    /// If a rider is already set, stops the loop and plays the end sound. Otherwise it starts the
    /// loop once, records the baseline pitch and volume, and plays the start sound.
    /// </summary>
    public override void OnActivated(PlayerEntity activator)
    {
        if (this.vehicle.mountedPlayer != null)
        {
            if (this.runSound != null)
            {
                this.runSound.Stop();
                this.runSound = null;
            }

            if (vData.endSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.endSound), this.scriptedEntity.pos);
        }
        else
        {
            if (this.runSound == null && vData.loopSound != string.Empty)
            {
                this.runSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(this.vData.loopSound), this.scriptedEntity.pos);
                this.runSound.loop = true;
                this.runSoundPitch = this.runSound.Pitch;
                this.runSoundVolume = this.runSound.Volume;
            }
            if (vData.startSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)this.vehicle.data).startSound), this.scriptedEntity.pos);
        }
    }

    /// <summary>
    /// Stops the engine loop so it does not outlive the vehicle.
    /// </summary>
    public override void onKill()
    {
        if (this.runSound != null)
        {
            this.runSound.Stop();
            this.runSound = null;
        }
    }
}
