/*
 * Four trap kinds, numbered from BearTrap at 0 through EnergyDrain at 3.
 */
using UnityEngine;


public enum TrapType
{
	BearTrap,
	Spawner,
	TurretSingle,
    EnergyDrain
}
