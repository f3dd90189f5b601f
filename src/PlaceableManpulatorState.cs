/*
 * Three manipulator states; Idle is 0, so it is the default of an unassigned field.
 */
using UnityEngine;

public enum PlaceableManpulatorState
{
	Idle,
	Arrow,
	Timer
}
