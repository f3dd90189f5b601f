/*
 * Drives a hoverboard vehicle with four-way input. It decides for itself whether the board is
 * standing: one ray is cast down from the bottom edge per unit of width, up to hoverDistance. A
 * hit within 2 units counts as standing. Jump on the ground adds upward velocity. In the air it
 * starts a jet pack that runs while jump is held and charges remain. Charges are kept in this
 * class's own field, not on the vehicle, and are refilled or spent once per second.
 */
using UnityEngine;

[FactoryAttribute("Vehicle", "Hoverboard")]
public class Hoverboard : ScriptedEntityBehaviour
{
    private float hoverDistance = 2f;
    /// <summary>
    /// One charge tick per second.
    /// </summary>
    private Timer jetPackTimer = new Timer(1);
    private AnimationEffect background;
    /// <summary>
    /// Local charge count, filled from the vehicle's maxJetPackCharges in init. The vehicle's own
    /// jetPackCharges field is not used here.
    /// </summary>
    private int jetPackCharges;
    private bool jetPackOn;
	

	
	
    public override void init()
    {
        var vehicle = this.scriptedEntity as Vehicle;


        vehicle.isMechanical = true;
        jetPackCharges = vehicle.maxJetPackCharges;

        scriptedEntity.gravityFactor = 1f;
        scriptedEntity.friction = vehicle.vehicleFriction;
        scriptedEntity.maxVel = vehicle.vehicleMaxVel;
    }

    public override void update()
    {
        var vehicle = this.scriptedEntity as Vehicle;

        if (vehicle.energy > 0)
        {
            scriptedEntity.accel.x = 0;
            scriptedEntity.accel.y = 0;


            if (vehicle.moveLeft)
            {
                scriptedEntity.accel.x -= vehicle.vehicleAccel.x;

            }
            if (vehicle.moveRight)
            {
                scriptedEntity.accel.x += vehicle.vehicleAccel.x;
            }
            if (vehicle.moveUp)
            {
                scriptedEntity.accel.y -= vehicle.vehicleAccel.y;

            }
            if (vehicle.moveDown)
            {
                scriptedEntity.accel.y += vehicle.vehicleAccel.y;
            }
            if (scriptedEntity.accel.x == 0 && scriptedEntity.vel.y == 0 || (scriptedEntity.accel.x > 0 && scriptedEntity.vel.x < 0 || scriptedEntity.accel.x < 0 && scriptedEntity.vel.x > 0))
            {

                scriptedEntity.vel.x = 0;
            }


        }
        Point hitPoint;
        float hitDistance = 0f;
        // 100 marks "no hit". Rays are only hoverDistance (2) long, so any real hit gives a
        // smaller value. Example: size.x = 3 casts rays at pos.x, pos.x+1 and pos.x+2.
        float closestDistance = 100f;

        for (int i = 0; i < scriptedEntity.size.x; i++)
        {
            if (scriptedEntity.EOSWorld.collisionMap.raycastCollision(scriptedEntity.pos.x + i, scriptedEntity.pos.y + scriptedEntity.size.y, 0f, this.hoverDistance, out hitDistance, out hitPoint, CollisionType.None))
            {
                bool isCloser = closestDistance > hitDistance;
                if (isCloser)
                {
                    closestDistance = hitDistance;
                }
            }
        }
        // With no hit, 100 > 2, so the board counts as airborne.
        bool nearGround = closestDistance <= 2f;
        if (nearGround)
        {
            vehicle.standing = true;
        }
        else
        {
            vehicle.standing = false;
        }
        if (vehicle.jumpPressed)
        {
            if (vehicle.standing)
            {
                scriptedEntity.vel.y = scriptedEntity.vel.y - vehicle.jumpAccel;
            }
            else
            {
                jetPackOn = true;
            }
        }
        if (jetPackOn)
        {
            // The jet pack stops once jump is released or the local charges are gone.
            if (!vehicle.jumpAction || jetPackCharges == 0)
            {
                jetPackOn = false;
            }
        }

        // Reset every frame, then built up from the running cost and the jet pack cost.
        vehicle.currentEnergyDrain = 0;
        if (scriptedEntity.vel.x != 0)
            vehicle.currentEnergyDrain = vehicle.currentEnergyDrain + vehicle.runningFuelCost;

        if (jetPackOn && jetPackCharges > 0)
        {
            scriptedEntity.accel.y = scriptedEntity.accel.y - vehicle.jetPackAccel;
            vehicle.currentEnergyDrain = vehicle.currentEnergyDrain + vehicle.jetPackFuelCost;
        }



        // Each second, standing regains one charge up to the maximum, and an active jet pack
        // spends one.
        if (jetPackTimer.expired())
        {
            jetPackTimer.reset();

            if (vehicle.standing && jetPackCharges < vehicle.maxJetPackCharges)
                jetPackCharges++;

            if (jetPackOn && jetPackCharges > 0)
                jetPackCharges--;
        }


    }
	



}
