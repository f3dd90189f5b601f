using UnityEngine;

public class CurvedValueRange
{
    AnimationCurve curve;
    Vector2 range;

    public CurvedValueRange (AnimationCurve curve, Vector2 range)
    {
        this.curve = curve;
        this.range = range;
    }
    public CurvedValueRange (Keyframe[] frames, Vector2 range)
    {
        this.curve = new AnimationCurve(frames);
        this.range = range;
    }

    //Sample is a 0-1 value that is sucked into the 'curve' value
    // and spits out a value in the given range
    public float Evaulate (float sample)
    {
        // Maps the curve output onto range, e.g. range (10, 20) with a curve output of 0.5 gives
        // 15; outputs outside 0-1 land outside the range.
        return range.x + curve.Evaluate(sample) * (range.y - range.x);
    }
}
