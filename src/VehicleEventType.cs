using UnityEngine;


//============================================
// vehicle events
//============================================
public enum VehicleEventType
{
	/// <summary>
	/// Mount is 0 and the default; ReceivedHeal is 6.
	/// </summary>
	Mount,
	Unmount,
	MountPassenger,
	UnmountPassenger,
	Swap,
	SwapBack, // back to player control
	ReceivedHeal
}
