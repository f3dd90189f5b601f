/// <summary>
/// Links a covered tile to its formation's anchor point and its part index.
/// </summary>
public class FormationTile
{
	public Point placeablePoint;
	public int index;
}
