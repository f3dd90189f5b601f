/// <summary>
/// Byte-backed entity messages; the member EntityMessage shares its type's name and has value 1.
/// </summary>
public enum EntityMessage : byte
{
	Check,
	EntityMessage,
	ReceiveDamage,
	ReceiveHeal,
	DrainEnergy,
	ChargeEnergy
}
