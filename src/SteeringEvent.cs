public enum SteeringEvent
{
	/// <summary>
	/// Only member, so Arrived is also the default value 0.
	/// </summary>
	Arrived //Fire this event when an AI has entered the target radius of its path
}
