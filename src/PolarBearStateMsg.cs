/*
 * Byte-backed states with explicit values ATTACKING 0, DOUBLEDMG 1 and NOTATTACKING 2.
 */
using UnityEngine;


	public enum PolarBearStateMsg : byte
	{
		ATTACKING = 0,
		DOUBLEDMG = 1,
		NOTATTACKING = 2
	}
