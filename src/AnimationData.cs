/*
 * Holds the inputs that the data-driven Animation constructor reads.
 */
using UnityEngine;

public class AnimationData
{
    public string path;

    public Vector2 animFrames;

    public AnimationInfo info;
}
