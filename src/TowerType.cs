/*
 * Tower kinds; None is 0, the default, followed by Projectile through Slow.
 */
using UnityEngine;


public enum TowerType
{
	None,
	Projectile,
	Beam,
	AOE,
	Slow
}
