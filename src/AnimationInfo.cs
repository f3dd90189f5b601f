/// <summary>
/// Describes one clip: its tile sequence, timing value and whether it repeats.
/// </summary>
public class AnimationInfo
{
    public string name;

    public int[] frames;

    public float fps;

    public bool loop;
}
