/// <summary>
/// Settings bundle whose data and script ScriptedEntity.LoadSettings copies onto the entity before
/// initialising the script.
/// </summary>
public class ScriptedEntitySettings : EntitySettings
{

    public TangibleData data;
    public ScriptedEntityBehaviour script;

}
