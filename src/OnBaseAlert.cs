/// <summary>
/// Callback receiving an alert type and its integer x,y position.
/// </summary>
public delegate void OnBaseAlert(BaseAlertType alertType, int x, int y);
