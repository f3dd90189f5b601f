/// <summary>
/// Grapple states from Off through Extending and Pulling to Retracting.
/// </summary>
public enum GrapplingStates
{
	Off,
	Extending,
	Pulling,
	Retracting
}
