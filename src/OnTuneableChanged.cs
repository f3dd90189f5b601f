/// <summary>
/// Callback receiving a tuneable and the changed name.
/// </summary>
public delegate void OnTuneableChanged(Tuneable tuneable, string name);
