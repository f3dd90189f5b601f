/// <summary>
/// Callback receiving the whole upgrade set and the single changed upgrade.
/// </summary>
public delegate void OnPlayerUpgradeEvent(UpgradeSet upgrades, PlayerUpgrade changed);
