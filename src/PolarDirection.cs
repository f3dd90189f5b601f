/*
 * Flags enum of four direction bits; for example North | East gives 3, and None is 0.
 */
using System;
using UnityEngine;
[Flags]
public enum PolarDirection : byte
{
	North = 1,
	East = 2,
	South = 4,
	West = 8,
	None = 0,
}
