/// <summary>
/// Byte-backed thread slots with explicit values 0 to 15; Count is 16, one past the last.
/// </summary>
public enum Threads : byte
{
	Main = 0,
	Loader = 1,
	World = 2,
	SaveLoad = 3,
	Spawns = 4,
	Lighting = 5,
	FollowLight = 6,
	Worker1 = 7,
	Worker2 = 8,
	Worker3 = 9,
	Worker4 = 10,
	Worker5 = 11,
	PIOS = 12,
	PIOSUI = 13,
	Liquids = 14,
	GENERATION = 15,

	// --------------------------
	Count = 16
}
