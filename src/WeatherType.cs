/*
 * Three weather kinds; None is 0, the default.
 */
using UnityEngine;


//============================================
// weather types
//============================================
public enum WeatherType
{
	None,
	Rain,
	Snow
}
