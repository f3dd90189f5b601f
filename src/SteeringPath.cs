/*
 * Tracks progress along a list of waypoints for FollowPath; the index runs from 0 up to Count,
 * where Count means finished and CurrentWaypoint keeps returning the last point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SteeringPath
{
    private int currentWaypoint;
    public float waypointArrivalDistanceSq;

    private List<Vector2> waypoints = new List<Vector2>();

    public SteeringPath(float waypointArrivalDistance, List<Vector2> waypoints)
    {
        // Squared so that FollowPath can compare it with sqrMagnitude without a square root; e.g.
        // 2 becomes 4.
        this.waypointArrivalDistanceSq = waypointArrivalDistance * waypointArrivalDistance;
        this.waypoints = waypoints;
    }

    public void SetNextWaypoint()
    {
        // With three waypoints the index goes 0, 1, 2, 3 and then stays at 3.
        currentWaypoint = Mathf.Clamp(currentWaypoint + 1, 0, waypoints.Count);
    }

    public bool Finished()
    {
        return waypoints.Count == currentWaypoint;
    }

    public Vector2 CurrentWaypoint()
    {
        // The list must hold at least one waypoint for either return to index it.
        if (currentWaypoint == waypoints.Count)
            return waypoints[waypoints.Count-1];

        return waypoints[currentWaypoint];
    }
}
