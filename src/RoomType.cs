/*
 * Six room kinds, numbered from Entry at 0 to Exit at 5.
 */
using UnityEngine;

public enum RoomType
{
	Entry,
	Room,
	Gate,
	Lever,
	End,
	Exit
}
