/// <summary>
/// A placeable registered under its own factory name that adds nothing to MatterRecombiner.
/// </summary>
[Factory("Placeables", "TrainingMatterRecombiner")]
public class TrainingMatterRecombiner : MatterRecombiner
{
}
