/// <summary>
/// One of Omegatron's bunkers: the tagged placeables it powers (lights, hatches, platform source)
/// </summary>
public class OmegaBunker
{
    public Placeable[] outterLights;
    public Placeable upperHatch;
    public Placeable lowerHatch;
    public Placeable platformPower;
}
