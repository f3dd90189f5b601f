/*
 * Drives a mounted creature vehicle that moves by hopping. Each update clears acceleration,
 * applies left or right input while energy remains, and pins the vehicle in place on the ground.
 * It hops automatically after 0.33 units of standing while a direction is held, or jumps higher on
 * the jump input. The vehicle is killed when energy runs out, and energy drains only while
 * vertical velocity is nonzero. init copies limits from VehicleData, and the sound hooks play that
 * data's optional sounds.
 */
using System.Linq;
using UnityEngine;

[Factory("Vehicle", "DennisVehicle")]
public class DennisVehicle : ScriptedEntityBehaviour
{
    float playerYOffset;
    Timer littleJumpTimer = new Timer(0.33);
    double lastStandingTime;
    VehicleData vData;

    public override void init()
    {
        Vehicle vehicle = scriptedEntity as Vehicle;

        vehicle.isMechanical = false;
        vehicle.isPlayerInFront = true;
        vehicle.mountedPlayerBounce = 15.151515f;
        vehicle.jetPackCharges = vehicle.maxJetPackCharges;
        vehicle.fallingDamageModifier = 0f;

        vData = (VehicleData)vehicle.data;
        scriptedEntity.friction = vData.vehicleFriction;
        scriptedEntity.maxVel = vData.vehicleMaxVel;
        scriptedEntity.maxHealth = vData.maxHealth;
        scriptedEntity.maxEnergy = vData.maxEnergy;
        playerYOffset = vData.pilotOffset.y;
        scriptedEntity.gravityFactor = vData.gravityFactor;
    }

    public override void update()
    {
        Vehicle node = scriptedEntity as Vehicle;
        string forceAnim = "Idle";

        scriptedEntity.accel.x = 0;
        scriptedEntity.accel.y = 0;

        if (node.energy > 0)
        {
            if (node.mountedPlayer != null)
            {
                if (node.moveLeft)
                    scriptedEntity.accel.x -= node.vehicleAccel.x;

                if (node.moveRight)
                    scriptedEntity.accel.x += node.vehicleAccel.x;
            }

            // Horizontal velocity is zeroed on the ground with no input, or when input opposes the
            // current motion, which gives an instant reversal.
            if ((scriptedEntity.accel.x == 0 && scriptedEntity.vel.y == 0)
                || (scriptedEntity.accel.x > 0 && scriptedEntity.vel.x < 0)
                || (scriptedEntity.accel.x < 0 && scriptedEntity.vel.x > 0))
                scriptedEntity.vel.x = 0;
        }
        else
        {
            node.kill();
        }

        if (node.standing)
        {
            // The landing sound plays only if the vehicle was last standing more than 0.5 units
            // ago, so short hops stay quiet.
            if (gc.system.Time - lastStandingTime > 0.5 && vData.landSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.landSound), scriptedEntity.pos);

            // While resting on the ground the horizontal cap is zero, so the vehicle only moves
            // sideways during hops.
            if (scriptedEntity.vel.y == 0)
                scriptedEntity.maxVel.x = 0;

            // A held direction triggers a small hop once littleJumpTimer has run, and the jump
            // input uses the larger jetPackAccel. Both restore the horizontal cap first.
            if (node.jumpPressed || (littleJumpTimer.expired() && (node.moveLeft || node.moveRight)))
            {
                node.maxVel.x = vData.vehicleMaxVel.x;

                if (node.standing)
                {
                    if (node.jumpPressed)
                        scriptedEntity.vel.y = -node.jetPackAccel;
                    else
                        scriptedEntity.vel.y = -node.jumpAccel;

                    if (vData.jumpSound != string.Empty)
                        gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.jumpSound), scriptedEntity.pos);
                }
            }

            lastStandingTime = gc.system.Time;
        }
        else
        {
            forceAnim = "DennisInAir";
            // Resetting the timer in the air makes the 0.33 count start from the landing.
            littleJumpTimer.reset();
            scriptedEntity.maxVel.x = vData.vehicleMaxVel.x;
        }

        // SetAnimation may reset facing, so flipX is saved and restored.
        bool flipX = node.currentAnim.flipX;
        node.SetAnimation(forceAnim);
        node.currentAnim.flipX = flipX;

        node.currentEnergyDrain = 0;
        // Energy drains only while vertical velocity is nonzero, which means during hops and
        // falls.
        if (scriptedEntity.vel.y != 0)
        {
            node.currentEnergyDrain += node.runningFuelCost;
        }
    }

    public override void onKill()
    {
        if (vData.deathSound != string.Empty)
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.deathSound), scriptedEntity.pos);
        base.onKill();
    }

    public override void receiveDamage(DamageType damageType, int amount, Entity from)
    {
        // Next(0, 4) < 1 passes only for a result of 0, which limits how often the impact sound
        // plays.
        if (vData.impactSound != string.Empty)
            if (scriptedEntity.random.Next(0, 4) < 1)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.impactSound), scriptedEntity.pos);
        base.receiveDamage(damageType, amount, from);
    }
}
