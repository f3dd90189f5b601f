/// <summary>
/// Two-segment arm. The elbow is found by turning the bicep off the reach line by π × (distance /
/// full length), capped at π. The forearm then aims from the elbow at the reach point at fixed
/// length, so the tip reaches it only when the geometry allows.
/// </summary>
public class JointedArm
{
    private UnityEngine.Vector2 shoulderPoint;
    private float bLength;
    private float fLength;

    private UnityEngine.Vector2 bicepVec;
    private UnityEngine.Vector2 forearmVec;

    private UnityEngine.Vector2 reachPoint;

    private bool lefty;

    public JointedArm(float bicepLength, float forearmLength, bool lefty)
    {
        this.lefty = lefty;
        this.bLength = bicepLength;
        this.fLength = forearmLength;
    }

    public void Calculate(UnityEngine.Vector2 shoulderPoint, UnityEngine.Vector2 reachPoint)
    {
        this.shoulderPoint = shoulderPoint;

        // distance between the shoulder and reach points
        UnityEngine.Vector2 dist = shoulderPoint - reachPoint;
        // dist runs from the reach point to the shoulder. At full extension, adding π turns the
        // bicep to point straight at the reach point.
        float distMag = dist.magnitude;

        // max distance the arm can reach
        float fullLength = bLength + fLength;

        // angle coefficient
        float coeff = UnityEngine.Mathf.PI;
        // The sign picks the bend side. Lefty and righty flip on opposite height comparisons, so
        // each arm bends to its own side.
        if (lefty)
        {
            if (shoulderPoint.y < reachPoint.y)
                coeff = -coeff;
        }
        else
        {
            if (shoulderPoint.y > reachPoint.y)
                coeff = -coeff;
        }

        // With bLength 3, fLength 2 and distance 2.5, fracCoeff is 0.5π, so the bicep sits 90° off
        // the reach-to-shoulder direction.
        float fracCoeff = 0;

        // full extension
        if (distMag > fullLength)
            fracCoeff = coeff;
        else
            fracCoeff = (distMag / fullLength) * coeff;

        // atan2 gives us the angle of the offset between the shoulder and reach points
        float relAngle = UnityEngine.Mathf.Atan2(dist.y, dist.x);

        // unit direction of the bicep, rotated away from the offset angle
        UnityEngine.Vector2 offVec = new UnityEngine.Vector2(UnityEngine.Mathf.Cos(fracCoeff + relAngle),
            UnityEngine.Mathf.Sin(fracCoeff + relAngle));

        // vector for the bicep
        this.bicepVec = offVec * bLength;
        UnityEngine.Vector2 shoulderHinge = this.bicepVec + shoulderPoint;
        // Unity returns zero when normalizing a near-zero vector. If the elbow lands on the reach
        // point, the forearm has no length.
        UnityEngine.Vector2 forearmRelVector = (reachPoint - shoulderHinge).normalized;

        // forearm vector = forearmRelVec normalized, times the length
        this.forearmVec = forearmRelVector * fLength;

        // save our reach point for drawing purposes
        this.reachPoint = reachPoint;
    }

    public UnityEngine.Vector2 GetBicepPosition()
    {
        return shoulderPoint + bicepVec;
    }

    public UnityEngine.Vector2 GetBicepVector()
    {
        return bicepVec;
    }

    /// <summary>
    /// Angles are radians from Atan2, in −π..π.
    /// </summary>
    public float GetBicepAngle()
    {
        return UnityEngine.Mathf.Atan2(bicepVec.y, bicepVec.x);
    }

    public UnityEngine.Vector2 GetForearmPosition()
    {
        return shoulderPoint + bicepVec + forearmVec;
    }

    public UnityEngine.Vector2 GetForearmVector()
    {
        return forearmVec;
    }

    public float GetForearmAngle()
    {
        return UnityEngine.Mathf.Atan2(forearmVec.y, forearmVec.x);
    }

    /// <summary>
    /// Draws the state from the last Calculate. Each point is drawn as a radius-1 sphere at z 0.
    /// </summary>
    public void OnDrawGizmos()
    {
        // shoulder
        UnityEngine.Gizmos.color = UnityEngine.Color.blue;
        UnityEngine.Gizmos.DrawWireSphere(shoulderPoint, 1.0f);

        // shoulder to elbow
        UnityEngine.Gizmos.DrawLine(shoulderPoint, shoulderPoint + bicepVec);

        // elbow position
        UnityEngine.Gizmos.DrawWireSphere(shoulderPoint + bicepVec, 1.0f);

        // elbow
        UnityEngine.Gizmos.color = UnityEngine.Color.red;
        // elbow to end
        UnityEngine.Gizmos.DrawLine(shoulderPoint + bicepVec, shoulderPoint + bicepVec + forearmVec);

        // end point position
        UnityEngine.Gizmos.DrawWireSphere(shoulderPoint + bicepVec + forearmVec, 1.0f);

        // shoulder to end point
        UnityEngine.Gizmos.color = UnityEngine.Color.magenta;
        // Closes the triangle from the tip back to the shoulder.
        UnityEngine.Gizmos.DrawLine(shoulderPoint + bicepVec + forearmVec, shoulderPoint);


        // reach point
        UnityEngine.Gizmos.color = UnityEngine.Color.green;
        // The requested target. It differs from the tip whenever it is out of reach.
        UnityEngine.Gizmos.DrawWireSphere(reachPoint, 1.0f);
    }
}
