/*
 * A hover vehicle behaviour. Init copies friction, speed limits, health and energy from the
 * VehicleData and reads an optional effect id. Each update creates a point light once a world
 * exists, kills the vehicle at zero energy and raycasts down across its width for ground distance.
 * It then either lets the vehicle fall or applies hover physics with rider input and braking. It
 * also rebuilds the frame's energy drain, periodically applies the effect to nearby players and
 * shapes the looping engine sound. OnActivated starts that sound when no player is mounted and
 * stops it when one is, and onKill releases the sound and light.
 */
using UnityEngine;

[Factory("Vehicle", "JellyVehicle")]
public class JellyVehicle : ScriptedEntityBehaviour
{
    private string effectGUID;
    private Timer effectTimer;
    private float hoverDistance = 3.5f;
    private DynamicPointLight light;

    private SoundInstance runSound;
    private float runSoundPitch;
    private float runSoundVolume;
    private Vehicle vehicle;
    private VehicleData vData;

    public override void init()
    {
        // The behaviour requires a Vehicle entity; the "as" cast yields null otherwise and the
        // next line would throw.
        vehicle = scriptedEntity as Vehicle;
        vehicle.isMechanical = true;
        vehicle.isPlayerInFront = true;
        vehicle.fallingDamageModifier = 0f;
        vData = (VehicleData) vehicle.data;
        scriptedEntity.friction = vData.vehicleFriction;
        scriptedEntity.maxVel = vData.vehicleMaxVel;
        scriptedEntity.maxHealth = vData.maxHealth;
        scriptedEntity.maxEnergy = vData.maxEnergy;
        scriptedEntity.health = vData.maxHealth;
        scriptedEntity.energy = vData.maxEnergy;
        scriptedEntity.gravityFactor = vData.gravityFactor;
        // An empty effectGUID, the fallback, turns off the periodic player effect in update.
        scriptedEntity.data.customData.getString("effectGUID", out effectGUID, string.Empty);
        effectTimer = new Timer(5f);
    }

    public override void update()
    {
        // The light is created here rather than in init because currentWorld may still be null
        // then. The cast requires the world to be an EdgeDynamicWorld.
        if (light == null && scriptedEntity.currentWorld != null)
        {
            light = ((EdgeDynamicWorld) scriptedEntity.currentWorld).nLighting
                .CreatePointLight(scriptedEntity.pos, 5f, 1f);
        }

        var vehicle = scriptedEntity as Vehicle;
        Point pnt;
        var distance = 0f;
        // The value starts at 100, so when no ray hits, the vehicle counts as far from the ground
        // and pays the jetpack cost below.
        var collisionDistance = 100f;

        // kill() does not end this update; the rest of the method still runs this frame.
        if (this.vehicle.energy == 0)
        {
            this.vehicle.kill();
        }

        if (light != null)
        {
            light.Position = vehicle.GetPosition() - vehicle.size;
        }

        // One ray per whole unit of width is cast from the bottom edge (pos.y + size.y, since y
        // grows downward here), and the shortest hit is kept. For example, a width of 3 casts at
        // x, x+1 and x+2.
        for (var i = 0; i < scriptedEntity.size.x; i++)
        {
            if (
                scriptedEntity.currentWorld.collisionMap.raycastCollision(scriptedEntity.pos.x + i,
                    scriptedEntity.pos.y + scriptedEntity.size.y, 0f, hoverDistance, out distance, out pnt) &&
                collisionDistance > distance)
                collisionDistance = distance;
        }

        // The vehicle falls only when it is out of energy and more than 1 unit above ground:
        // gravity comes on, vertical friction is removed and the vertical speed cap rises to 100.
        if (vehicle.energy == 0 && collisionDistance > 1f)
        {
            scriptedEntity.gravityFactor = 1f;
            scriptedEntity.friction.y = 0f;
            scriptedEntity.maxVel.y = 100f;
        }
        else
        {
            // Otherwise it hovers without gravity, with the data's friction and speed limits
            // restored. Acceleration is rebuilt from the rider's input each frame; moving up
            // subtracts from accel.y.
            scriptedEntity.gravityFactor = 0f;
            scriptedEntity.friction = vehicle.vehicleFriction;
            scriptedEntity.maxVel = vehicle.vehicleMaxVel;
            scriptedEntity.accel.x = 0f;
            scriptedEntity.accel.y = 0f;

            if (vehicle.mountedPlayer != null)
            {
                if (vehicle.moveLeft)
                    scriptedEntity.accel.x -= vehicle.vehicleAccel.x;
                if (vehicle.moveRight)
                    scriptedEntity.accel.x += vehicle.vehicleAccel.x;
                if (vehicle.moveUp)
                    scriptedEntity.accel.y -= vehicle.vehicleAccel.y;
                if (vehicle.moveDown)
                    scriptedEntity.accel.y += vehicle.vehicleAccel.y;
            }

            // With no horizontal input, a counter-acceleration of twice vehicleAccel.x brakes the
            // vehicle while |vel.x| > 1. Below that speed, only friction slows it.
            if (scriptedEntity.accel.x == 0)
            {
                if (scriptedEntity.vel.x > 1)
                    scriptedEntity.accel.x -= vehicle.vehicleAccel.x * 2;
                else if (scriptedEntity.vel.x < -1)
                    scriptedEntity.accel.x += vehicle.vehicleAccel.x * 2f;
            }
        }

        // The drain is rebuilt from zero each frame. Horizontal motion adds one running cost, and
        // so does climbing faster than 90% of vehicleMaxVel.y; with a max of 10, that means vel.y
        // below -9. Ground more than 10 units away adds the jetpack cost.
        vehicle.currentEnergyDrain = 0;

        if (scriptedEntity.vel.x != 0)
            vehicle.currentEnergyDrain += vehicle.runningFuelCost;

        if (scriptedEntity.vel.y < vehicle.vehicleMaxVel.y * -0.9f)
            vehicle.currentEnergyDrain += vehicle.runningFuelCost;

        if (collisionDistance > 10f)
            vehicle.currentEnergyDrain += vehicle.jetPackFuelCost;

        vehicle.standing = false;

        // Every 5 seconds, if an effect id is set, the effect is applied to each Player among the
        // entities found within 15 units. The buffer has 16 slots.
        if (effectTimer.expired() && effectGUID != string.Empty)
        {
            effectTimer.reset();

            var list = new Entity[16];
            var count = vehicle.currentWorld.getEntitiesInRange(vehicle.pos, 15, null, ref list);
            for (var i = 0; i < count; i++)
            {
                if (list[i].entityTypeID == EntityType.Player)
                    ((PlayerEntity) list[i]).statusEffects.ApplyEffect(effectGUID, vehicle, null);
            }
        }
        // With no acceleration, the loop idles at 75% of its starting pitch and half its starting
        // volume.
        if (scriptedEntity.accel == Vector2.zero)
        {
            if (runSound != null)
            {
                runSound.Pitch = runSoundPitch * 0.75f;
                runSound.Volume = runSoundVolume * .5f;
            }
        }
        else
        {
            if (runSound != null)
            {
                runSound.Position = scriptedEntity.pos;
                // sc divides the larger velocity component by the larger max-velocity component.
                // For example, vel (3, 1) with maxVel (6, 10) gives 3 / 10 = 0.3, so the pitch
                // becomes 1.3 times its base.
                var sc = Mathf.Max(Mathf.Abs(scriptedEntity.vel.x), Mathf.Abs(scriptedEntity.vel.y)) /
                         Mathf.Max(Mathf.Abs(scriptedEntity.maxVel.x), Mathf.Abs(scriptedEntity.maxVel.y));
                runSound.Pitch = runSoundPitch + runSoundPitch * sc;
                runSound.Volume = runSoundVolume;
            }
        }
    }

    public override void OnActivated(PlayerEntity activator)
    {
        // With a player mounted, this stops the loop and plays the end sound. Otherwise it starts
        // the loop once and plays the start sound.
        if (vehicle.mountedPlayer != null)
        {
            if (runSound != null)
            {
                runSound.Stop();
                runSound = null;
            }

            if (vData.endSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.endSound),
                    scriptedEntity.pos);
        }
        else
        {
            if (runSound == null && vData.loopSound != string.Empty)
            {
                runSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound),
                    scriptedEntity.pos);
                runSound.loop = true;
                // The loop's initial pitch and volume become the baseline that update scales from.
                runSoundPitch = runSound.Pitch;
                runSoundVolume = runSound.Volume;
            }

            if (vData.startSound != string.Empty)
                gc.system.sound.Play(
                    EGame.i.getDatabase().getTangible<SoundData>(((VehicleData) vehicle.data).startSound),
                    scriptedEntity.pos);
        }
    }

    public override void onKill()
    {
        if (runSound != null)
        {
            runSound.Stop();
            runSound = null;
        }

        if (light != null)
        {
            ((EdgeDynamicWorld) scriptedEntity.currentWorld).nLighting.RemoveLightSource(light);
            light = null;
        }
    }
}
