/*
 * Asset that holds build metadata, loaded from Resources as "OutputSettings" into the static
 * settings field. Load must run before Tangibles is used, because the property reads settings
 * directly.
 */
using UnityEngine;

public class BuildSettings : ScriptableObject
{

    public int versionNumber = 0;
    public string displayVersion = string.Empty;

    public string productPath = string.Empty;
    public string payloadTitle = string.Empty;
    public string pathToConsole = string.Empty;
    public string timeCreated = string.Empty;
    

    [HideInInspector]
    public string[] tangibles = { };

    public static BuildSettings settings = null;
    public static void Load()
    {
        settings = Resources.Load("OutputSettings", typeof(BuildSettings)) as BuildSettings;
    }

    public static string[] Tangibles
    {

        get
        {
            return settings.tangibles;
        }
        set
        {
            settings.tangibles = value;
        }
    }
}
