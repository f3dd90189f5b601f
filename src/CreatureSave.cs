using UnityEngine;

/// <summary>
/// Keeps a creature's data and health even after the live reference below is cleared.
/// </summary>
public class CreatureSave
{
    public CreatureData creatureData;
    public int currentHealth;
    public Creature creature; // when creatures are dead, this variable is cleared
    public bool dead;
}
