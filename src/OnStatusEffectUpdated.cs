/// <summary>
/// Callback receiving a status effect update kind and the effect.
/// </summary>
public delegate void OnStatusEffectUpdated(StatusEffectUpdateEvent evt, StatusEffect effect);
