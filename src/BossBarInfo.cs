/// <summary>
/// Struct pairing a boss name with its current and maximum health.
/// </summary>
public struct BossBarInfo
{
	public string name;

	public int currentHealth;

	public int maxHealth;
}
