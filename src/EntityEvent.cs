/// <summary>
/// Twelve lowercase entity event names, from init (0) to murdered (11).
/// </summary>
public enum EntityEvent
{
	init,
	update,
	draw,
	kill,
	receiveDamage,
	receiveHeal,
	drainEnergy,
	chargeEnergy,
	collideTerrain,
	check,
	collideWith,
	murdered
}
