/// <summary>
/// Callback receiving a ready dungeon's ushort ID.
/// </summary>
public delegate void OnDungeonReady(ushort dungeonID);
