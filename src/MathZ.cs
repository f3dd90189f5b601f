using UnityEngine;

public class Mathz 
{
    /// <summary>
    /// Distance to a ray starting at orgin. Points behind the start, and a zero direction, measure
    /// to orgin. Origin (0,0), direction (1,0): point (3,4) gives 4, point (-3,4) gives 5.
    /// </summary>
    public static float DistanceFromRay(Vector2 orgin, Vector2 direction, Vector2 point)
    {
        var l2 = direction.sqrMagnitude;
        if (l2 == 0.0) return (point - orgin).magnitude;
        var t = Vector2.Dot(point - orgin, direction) / l2;
        if (t < 0.0) return (point - orgin).magnitude;
        return (point - (orgin + t * direction)).magnitude;
    }
    /// <summary>
    /// v (0,0), w (2,0), p (3,1): t = 1.5 lies past w, so the result is |p - w| ≈ 1.41.
    /// </summary>
    public static float DistanceFromLine(Vector2 v, Vector2 w, Vector2 p)
    {
        var l2 = (v - w).sqrMagnitude; // i.e. |w-v|^2 -  avoid a sqrt
        if (l2 == 0.0) return (p - v).magnitude;   // v == w case
                                                   // Consider the line extending the segment, parameterized as v + t (w - v).
                                                   // We find projection of point p onto the line. 
                                                   // It falls where t = [(p-v) . (w-v)] / |w-v|^2
        var t = Vector2.Dot(p - v, w - v) / l2;
       
        if (t < 0.0) return (p - v).magnitude;       // Beyond the 'v' end of the segment
        else if (t > 1.0) return (p - w).magnitude;  // Beyond the 'w' end of the segment
        Vector2 projection = v + t * (w - v);  // Projection falls on the segment
        return (p - projection).magnitude;
    }
}
