/*
 * message types
 */
public enum WorldNetMessage : byte
{
	/// <summary>
	/// Byte-backed, from Day at 0 and Night at 1 through ResetPlaceables at 5.
	/// </summary>
	Day,
	Night,
	PlaySound,
	SetCustomSky,
	SetSkyMove,
	ResetPlaceables
}
