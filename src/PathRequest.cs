/// <summary>
/// A World plus ushort x and y coordinates, each ranging from 0 to 65535.
/// </summary>
public struct PathRequest
{
	public ushort x;
	public ushort y;
	public World world;
}
