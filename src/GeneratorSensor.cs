/*
 * Holds one spawn sensor's position, range and flags, plus the spawn data it bought from a
 * purchase table. spawned is a list of flags parallel to spawners: index i tracks whether
 * spawners[i] has spawned.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneratorSensor
{
    public Vector2 position;
    public float range;
    public bool active;
    public bool cave;
    public bool top;

    /// <summary>
    /// Built with 0 as its constructor argument; BuySpawners draws from it.
    /// </summary>
    public PurchaseTable<SpawnData> purchaseSpawners = new PurchaseTable<SpawnData>(0);
    public List<SpawnData> spawners;
    public List<bool> spawned;
    public double lastPull;
    public bool generating;

    static System.Random random = new System.Random();

    public void BuySpawners(int buyingPower, int maxBuys)
    {
        // Replaces any earlier purchase and rebuilds spawned, so the flags always match the new
        // list.
        spawners = purchaseSpawners.Buy(buyingPower, maxBuys, true);
        // The constructor argument only sets capacity, so the loop below must add one false flag
        // per spawner.
        spawned = new List<bool>(spawners.Count);

        for (int i = 0; i < spawners.Count; i++)
            spawned.Add(false);
    }
}
