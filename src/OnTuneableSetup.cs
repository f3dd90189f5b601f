/// <summary>
/// Callback receiving a tuneable during setup.
/// </summary>
public delegate void OnTuneableSetup(Tuneable tuneable);
