/// <summary>
/// Callback receiving an ammo type with its new amount and new maximum.
/// </summary>
public delegate void OnAmmoChange(AmmoType type, int newAmount, int newMax);
