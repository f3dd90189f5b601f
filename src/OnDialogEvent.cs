/// <summary>
/// Callback receiving the index of the pressed dialog button.
/// </summary>
public delegate void OnDialogEvent(int buttonIndex);
