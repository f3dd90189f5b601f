/// <summary>
/// Struct carrying an id, text content with color, bold and italic styling, a lifetime, and both
/// world and screen coordinates.
/// </summary>
public struct BurstTextInfo
{
	public int id;

	public string content;

	public string color;

	public bool bold;

	public bool italic;

	public float lifeTime;

	public float worldX;

	public float worldY;

	public float screenX;

	public float screenY;
}
