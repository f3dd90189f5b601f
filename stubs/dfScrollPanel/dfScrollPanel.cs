// Stand-in for Daikon Forge GUI's dfScrollPanel widget: LevelEngine only holds a field of this type.
public class dfScrollPanel
{
}
