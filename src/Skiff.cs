/// <summary>
/// The skiff a SkiffPad flies in and out of a dungeon: the pad sets its position, animation and sounds, so it neither falls, collides nor roams
/// </summary>
[Factory("Creatures", "Skiff")]
public class Skiff : BaseCreature
{
    public override void BaseCreature_OnInit()
    {
        scriptedEntity.ignoreGravity = true;
        scriptedEntity.ignoreTerrain = true;
        scriptedEntity.ignoreDamage = true;
    }
}
