using UnityEngine;

public enum AmmoType : byte
{
    Phase, //RED
    Bullet, //YELLOW
    Shell, //Blue
    Rocket,
    Canister,
    ECell,

    /// <summary>
    /// Count equals the number of ammo types; keep it last.
    /// </summary>
    Count,
}
