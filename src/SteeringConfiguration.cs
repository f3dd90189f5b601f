/*
 * A mutable settings holder handed to SteeringBehaviours.SetConfiguration. The SteeringData
 * constructor copies only the tunable numbers; the path, the pursuit and evade navigators, the
 * separation list and wanderTarget are left for the caller to set. The empty constructor leaves
 * every power at 0, so Calculate adds nothing until weights are assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class SteeringConfiguration
{
    // Wander
    public float wanderRadius = 1;
    public float wanderDistance = 1;
    public float wanderJitter = 0.5f;

    // Pursuit/Evade
    public Vector2 pursuitOffset = Vector2.zero;

    public float pursuitPower;
    public float evadePower;
    public float wanderPower;
    public float pathPower;
    public float separationPower;

    // Wander
    public Vector2 wanderTarget = Vector2.zero;

    // Follow Path
    public SteeringPath currentPath;

    // Pursuit Navigator
    public Navigator pursuitNav;

    // Evasion Navigator
    public Navigator evadeVehicle;

    /// <summary>
    /// A null or empty list makes Calculate skip separation.
    /// </summary>
    public List<Navigator> separationVehicles;

    public SteeringConfiguration(SteeringData data)
    {
        this.wanderRadius = data.wanderRadius;
        this.wanderDistance = data.wanderDistance;
        this.wanderJitter = data.wanderJitter;
        this.wanderPower = data.wanderPower;

        this.pursuitPower = data.pursuitPower;

        this.pursuitOffset = data.pursuitOffset;
        this.evadePower = data.evadePower;

        this.pathPower = data.pathPower;
        this.separationPower = data.separationPower;
    }
    public SteeringConfiguration() { }
}
