/// <summary>
/// Contract returning a placeable UID as int and an entity net ID as ushort.
/// </summary>
public interface IConverser
{
	int getPlaceableUID();

	ushort getEntityNetID();
}
