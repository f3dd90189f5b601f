/*
 * A Unity ScriptableObject holding resource rules; its static Setup does nothing and getConfig
 * returns null for any name.
 */
using UnityEngine;

public class WorldGenerationConfigs : ScriptableObject
{
    private static Object[] configs;
    private static string[] names;

    public ResourceRule[] rules;

    public static void Setup()
    {
    }

    public static WorldGenerationConfigs getConfig(string name)
    {
        return null;
    }
}
