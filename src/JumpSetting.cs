using UnityEngine;

/// <summary>
/// Describe the parameters for jumpping.
/// </summary>
public class JumpSetting
{
    //Default max velocity
    public Vector2 maxVel;

    public float jumpPower;
    public float forwardPower;
    public float rocketJumpTime = 1.0f;
    public float rocketBlockTime = 4.0f;

    //set direction manually or use the velocity
    //to calculate the direction
    public float direction;

    private Timer rocketJumpTimer = new Timer(0);    
    private Timer rocketBlockTimer = new Timer(0);

    //Apply the parameters to the entity
    public void set(Entity entity)
    {
        float angle;
        // When direction is zero the side comes from the sign of horizontal velocity. Mathf.Sign
        // returns 1 for zero, so a standing entity is pushed toward positive x.
        if (direction == 0.0f)
            angle = Mathf.Sign(entity.vel.x);
        else
            angle = direction;

        // Both timers restart on every call, so IsJumping and IsBlocked stay true until their own
        // durations run out again.
        rocketJumpTimer.set(rocketJumpTime);
        rocketBlockTimer.set(rocketBlockTime);
        
        entity.maxVel = maxVel;
        // A positive jumpPower gives a negative vertical velocity.
        entity.vel.y = -jumpPower;
        entity.accel.x = forwardPower * angle;
    }

    public bool IsBlocked()
    {
        return !rocketBlockTimer.expired();
    }

    /// <summary>
    /// Check whether the entity is jumping.
    /// </summary>
    /// <returns><c>true</c> if this instance is jumping, else <c>false</c>.</returns>
    public bool IsJumping()
    {
        return !rocketJumpTimer.expired();        
    }
}
