/*
 * Three pressure levels; None is 0 and therefore the default value.
 */
using UnityEngine;

	public enum PressureState
	{
		None,
		Low,
		Full
	}
