/*
 * Three wave timings, First, Half and Finale, numbered 0 to 2; the System import is not used.
 */
using System;

public enum CreatureWaveTime
{
	First,
	Half,
	Finale
}
