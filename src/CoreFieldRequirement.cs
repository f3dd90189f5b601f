/// <summary>
/// Struct pairing a stat ID string with a required integer value.
/// </summary>
public struct CoreFieldRequirement
{
	public string statID;

	public int statValue;
}
