using Lidgren.Network;
using UnityEngine;
using Jurassic.Library;

using f = FastString;

public class DamagedTile
{
    public TileDamageType damageType;
    public int health;
    public float lastTick;
}
