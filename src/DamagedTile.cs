/*
 * Holds a tile's damage kind, remaining health and last tick time.
 */
using Lidgren.Network;
using UnityEngine;
using Jurassic.Library;


public class DamagedTile
{
    public TileDamageType damageType;
    public int health;
    public float lastTick;
}
