/// <summary>
/// Pairs a name, a position and a ushort type with the settings an entity is built from.
/// </summary>
public class EntityData {
	public string name;
	public float x;
	public float y;
	public ushort type;
	
	public EntitySettings settings;
}
