/*
 * Damage kinds from None at 0 through Repairing at 4; Count, last, equals 5.
 */
using UnityEngine;


public enum TileDamageType
{
    None,
    Heat,
    Blast,
    PermaBlast,
	Repairing,

    Count
}
