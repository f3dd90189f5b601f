//============================================
// spawning
//============================================
public enum SpawnFrequency
{
	/// <summary>
	/// Implicit values: Common is 0, Uncommon 1, Rare 2.
	/// </summary>
	Common,
	Uncommon,
	Rare
}
