/// <summary>
/// Callback receiving a single SteeringEvent.
/// </summary>
public delegate void OnSteeringEvent(SteeringEvent evt);
