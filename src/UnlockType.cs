/*
 * Four unlock kinds, numbered from TechUpgrade at 0 through Item at 3.
 */
using UnityEngine;


public enum UnlockType
{
	TechUpgrade,
	Research,
	Schematic,
	Item,
}
