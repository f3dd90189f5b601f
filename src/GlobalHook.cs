/*
 * Registers the script-facing player, npc and world wrappers as globals in a Jurassic script
 * engine, each built with that engine. It also holds static fields for the current player and
 * converser.
 */
using UnityEngine;
using Jurassic;
using Jurassic.Library;

public class GlobalHook
{
    /// <summary>
    /// Shared static state, so every script engine set up here sees the same current player and
    /// converser.
    /// </summary>
    public static PlayerEntity currentPlayer;
    public static IConverser currentConverser;

    public static void Setup(Jurassic.ScriptEngine javaEngine)
    {
        javaEngine.SetGlobalValue("player", new PlayerJS(javaEngine));
        javaEngine.SetGlobalValue("npc", new NPCJS(javaEngine));
        javaEngine.SetGlobalValue("world", new WorldJS(javaEngine));
    }
}
