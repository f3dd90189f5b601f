/*
 * Integrates a point mass driven by steering forces. Update divides the steering force by mass,
 * adds it to velocity over the elapsed time, clamps the result to maxSpeed and refreshes heading.
 * It returns the velocity without changing position.
 */
using UnityEngine;

public class Navigator
{
    #region Field

    public Vector2 position;
    public float speed;

    public Vector2 velocity;
    public Vector2 size;
    public Vector2 offset;

    public Vector2 forward;
    public Vector2 side;

    public float mass = 1f;
    public float maxSpeed = 5f;

    public EdgeDynamicWorld world;
    public SteeringBehaviours steering;

    #endregion

    #region Initialization

    public Navigator(EdgeDynamicWorld world, OnSteeringEvent OnSteeringEvent)
    {
        this.world = world;
        steering = new SteeringBehaviours(this, OnSteeringEvent);
    }

    #endregion

    #region Methods

    public Vector2 Update(float elapsed)
    {
        Vector2 steeringForce = steering.Calculate();
        // With a force of (10,0), a mass of 5 and an elapsed time of 0.1, the acceleration is
        // (2,0) and velocity grows by (0.2,0).
        Vector2 acceleration = steeringForce / mass;

        velocity += acceleration * elapsed;
        velocity = Vector2.ClampMagnitude(velocity, maxSpeed);

        // Near-zero velocity leaves forward, side and speed unchanged, so the last heading
        // survives a stop and no zero vector is normalized.
        if (velocity.sqrMagnitude > 1e-6)
        {
            forward = velocity.normalized;
            // side is forward rotated by 90 degrees.
            side = new Vector2(-forward.y, forward.x);
            speed = velocity.magnitude;
        }

        return velocity;
    }

    public void SetConfiguration(SteeringConfiguration config)
    {
        steering.SetConfiguration(config);
    }

    #endregion
}
