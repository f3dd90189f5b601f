/// <summary>
/// Scripted-entity settings that also carry the humanoid owning the holopet.
/// </summary>
public class HolopetSettings : ScriptedEntitySettings { 
	public Humanoid owner;
}
