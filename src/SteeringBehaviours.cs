/*
 * Computes a 2D steering force for one Navigator by summing weighted behaviours: wander, pursuit,
 * evasion, separation and path following. SetConfiguration copies the weights, wander settings,
 * targets and path from a SteeringConfiguration. Calculate adds a behaviour only when its weight
 * is non-zero and its target exists. Most behaviours return desired velocity minus the vehicle's
 * current velocity. FollowPath advances the path and, at its end, clears it and reports
 * SteeringEvent.Arrived through the callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SteeringBehaviours
{
    private Navigator vehicle;

    private float pursuitPower;
    private float evadePower;
    private float wanderPower;
    private float pathPower;
    private float separationPower;

    // Pursuit/Evade
    private Vector2 pursuitOffset = Vector2.zero;

    // Wander
    private float wanderRadius = 1;
    private float wanderDistance = 1;
    private float wanderJitter = 0.5f;
    public Vector2 wanderTarget = Vector2.zero;

    // Follow Path
    SteeringPath currentPath;

 
    private Navigator pursuitNav;
    private Navigator evadeNav;
    private List<Navigator> separationNavs;

    private OnSteeringEvent onSteeringEvent;

    /// <summary>
    /// Replaces every setting, including wanderTarget and the path object, so applying a
    /// configuration also resets the wander state.
    /// </summary>
    public void SetConfiguration(SteeringConfiguration config)
    {
        this.wanderRadius = config.wanderRadius;
        this.wanderDistance = config.wanderDistance;
        this.wanderJitter = config.wanderJitter;
        this.wanderPower = config.wanderPower;

        this.pursuitPower = config.pursuitPower;
        this.evadePower = config.evadePower;

        this.pathPower = config.pathPower;
        this.separationPower = config.separationPower;

        this.pursuitOffset = config.pursuitOffset;
        this.wanderTarget = config.wanderTarget;

        this.currentPath = config.currentPath;

        this.pursuitNav = config.pursuitNav;
        this.evadeNav = config.evadeVehicle;
        this.separationNavs = config.separationVehicles;
    }
   public SteeringBehaviours(Navigator vehicle, OnSteeringEvent onSteeringEvent)
    {
        this.vehicle = vehicle;
        this.onSteeringEvent = onSteeringEvent;
    }

    /// <summary>
    /// Static, so every instance draws from the same generator.
    /// </summary>
    private static System.Random random = new System.Random();

    /// <summary>
    /// Each raw force is scaled by its weight and the total is not clamped; e.g. with only
    /// wanderPower 2 set, the result is twice the wander vector.
    /// </summary>
    public Vector2 Calculate()
    {
        Vector2 force = Vector2.zero;

        if (this.wanderPower != 0)
            force += Wander()*this.wanderPower;

        if (this.pursuitNav != null)
        {
            if (this.pursuitPower != 0)
                force += Pursuit(this.pursuitNav) * this.pursuitPower;
        }

        if (this.evadeNav != null)
        {
            if (this.evadePower != 0)
                force += Evade(this.evadeNav) * this.evadePower;
        }

        if (this.separationNavs != null && this.separationNavs.Count != 0)
        {
            if (this.separationPower != 0)
                force += Separation(this.separationNavs) * this.separationPower;
        }

        if (this.currentPath != null && this.pathPower != 0)
            force += FollowPath() * this.pathPower;

        return force;
    }

    public Vector2 Separation(List<Navigator> neighbours)
    {
        Vector2 SteeringForce = Vector2.zero;

        for (int a = 0; a < neighbours.Count; a++)
        {
            // make sure this agent isn't included in the calculations
            if ((neighbours[a] != vehicle))
            {
                // Each neighbour adds a vector of length 1/distance pointing away from it:
                // distance 2 adds 0.5, distance 0.5 adds 2. A neighbour at zero distance is
                // skipped, which avoids dividing by zero.
                Vector2 ToAgent = vehicle.position - neighbours[a].position;

                // Normzlize then devide by the length of ToAgent
                // to force a bigger force away from closer neighbours.
                if (ToAgent.sqrMagnitude > 0)
                    SteeringForce += ToAgent.normalized / ToAgent.magnitude;
            }
        }

        return SteeringForce;
    }

    public Vector2 Seek(Vector2 targetPos)
    {
        // The desired velocity points at the target at maxSpeed; Unity's normalized gives zero
        // when the target is the vehicle's position.
        Vector2 DesiredVelocity = (targetPos - vehicle.position).normalized * vehicle.maxSpeed;
        return (DesiredVelocity - vehicle.velocity);
    }

    public Vector2 Flee(Vector2 targetPos)
    {
        Vector2 DesiredVelocity = (vehicle.position - targetPos).normalized * vehicle.maxSpeed;
        return (DesiredVelocity - vehicle.velocity);
    }

    public Vector2 Arrive(Vector2 targetPos, float deceleration)
    {
        Vector2 ToTarget = targetPos - vehicle.position;

        float dist = ToTarget.magnitude;

        if (dist > 0)
        {
            const float DecelerationTweaker = 0.3f;

            // Speed grows with distance: dist 3 and deceleration 1 give 3 / 0.3 = 10, which is
            // then capped at maxSpeed, so the desired speed falls as the vehicle closes in.
            float speed = dist / (deceleration * DecelerationTweaker);

            speed = Mathf.Min(speed, vehicle.maxSpeed);

            // ToTarget / dist is the unit direction, so the desired velocity has length speed.
            Vector2 DesiredVelocity = ToTarget * speed / dist;

            return (DesiredVelocity - vehicle.velocity);
        }

        return Vector2.zero;
    }

    public Vector2 Pursuit(Navigator evader)
    {
        // The offset shifts the chase point for both the heading test and the prediction.
        Vector2 targetPos = evader.position + pursuitOffset;

        Vector2 ToEvader = targetPos - vehicle.position;
        float RelativeHeading = Vector2.Dot(vehicle.forward, evader.forward);

        if ((Vector2.Dot(ToEvader, vehicle.forward) > 0) &&
          (RelativeHeading < -0.95f))  //acos(0.95)=18 degs
        {
            return Seek(targetPos);
        }

        // The prediction horizon is distance over combined speed: distance 12, maxSpeed 4 and
        // evader speed 2 give 12 / 6 = 2 seconds ahead.
        float LoookAheadTime = ToEvader.magnitude / (vehicle.maxSpeed + evader.speed);

        return Seek(targetPos + evader.velocity * LoookAheadTime);
    }

    public Vector2 Evade(Navigator pursuer)
    {
        Vector2 ToPursuer = pursuer.position - vehicle.position;

        // The same horizon formula as Pursuit, applied to the pursuer's projected position.
        float LookAheadTime = ToPursuer.magnitude / (vehicle.maxSpeed + pursuer.speed);

        return Flee(pursuer.position + pursuer.velocity * LookAheadTime);
    }

    public Vector2 FollowPath()
    {
        if (currentPath == null)
            return Vector2.zero;

        // Reaching the final waypoint ends the path; onSteeringEvent is invoked without a null
        // check, so it must be set.
        if ((currentPath.CurrentWaypoint() - vehicle.position).sqrMagnitude < currentPath.waypointArrivalDistanceSq && currentPath.Finished())
        {
            this.currentPath = null;
            this.onSteeringEvent(SteeringEvent.Arrived);
            return Vector2.zero;
        }

        // Inside the arrival radius of a waypoint that is not the last one, the path moves on by
        // one waypoint.
        if ((currentPath.CurrentWaypoint() - vehicle.position).sqrMagnitude < currentPath.waypointArrivalDistanceSq)
        {
            currentPath.SetNextWaypoint();
        }

        if (!currentPath.Finished())
        {
            return Seek(currentPath.CurrentWaypoint());
        }
        else
        {
            // The last waypoint is approached with Arrive so the vehicle slows down instead of
            // overshooting.
            return Arrive(currentPath.CurrentWaypoint(), 1);
        }
    }

    public Vector2 Wander()
    {
        // Jitters the target on each axis by random.Range(-1f, 1f) scaled by wanderJitter;
        // normalizing and then scaling keeps it on a circle of radius wanderRadius.
        wanderTarget += new Vector2((random.Range(-1f, 1f) * wanderJitter), (random.Range(-1f, 1f) * wanderJitter));

        wanderTarget.Normalize();

        wanderTarget *= wanderRadius;

        Vector2 localTarget = wanderTarget + vehicle.forward * wanderDistance;

        Vector2 worldTarget = localTarget + vehicle.position;

        // Adding and then subtracting the position cancels, so the result equals localTarget.
        return worldTarget - vehicle.position;
    }
}
