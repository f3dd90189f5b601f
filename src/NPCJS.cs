/*
 * Exposes the current conversation partner to the Jurassic JavaScript engine. Each static function
 * reads GlobalHook.currentConverser, casts it to NPC (the flag functions also accept a Creature)
 * and forwards the call to that entity. With no converser, or a converser of another type, the
 * functions return false or null, or do nothing. Script flags are stored in the entity's
 * customData under names prefixed with NPCJS_FLAG_.
 */
using UnityEngine;
using LibNoise;
using Jurassic;
using Jurassic.Library;

public class NPCJS : ObjectInstance
{
    #region functions

    public NPCJS(ScriptEngine engine)
        : base(engine)
    {
        // PopulateFunctions, inherited from ObjectInstance, registers the JSFunction-marked static
        // methods below on this object, so scripts call them by their Name values.
        PopulateFunctions();
    }

    /// <summary>
    /// True only when the converser exists and is an NPC; a Creature converser gives false,
    /// although the flag functions accept one.
    /// </summary>
    [JSFunction(Name= "IsConverser")]
    public static bool IsConverser()
    {
        if (GlobalHook.currentConverser == null)
            return false;

        NPC npc = GlobalHook.currentConverser as NPC;

        if (npc == null)
            return false;
        return true;
    }


    /// <summary>
    /// Returns null both when there is no NPC converser and when the NPC's own GetState returns
    /// null.
    /// </summary>
    [JSFunction(Name = "GetState")]
    public static string GetState()
    {
        if (GlobalHook.currentConverser == null)
            return null;

        NPC npc = GlobalHook.currentConverser as NPC;

        if (npc == null)
            return null;

        return npc.GetState();
    }


    /// <summary>
    /// Returns the NPC's own result for the requested state name, or false when no NPC is
    /// conversing.
    /// </summary>
    [JSFunction(Name = "SetState")]
    public static bool SetState(string state)
    {
        if (GlobalHook.currentConverser == null)
            return false;

        NPC npc = GlobalHook.currentConverser as NPC;

        if (npc == null)
            return false;
        Debug.Log("NPCJS::SetState::" + state);
        return npc.SetState(state);
    }

    /// <summary>
    /// An NPC is tried before a Creature, and the prefixed key is looked up in customData directly.
    /// Example: HasFlag("met") checks for the key NPCJS_FLAG_met.
    /// </summary>
    [JSFunction(Name = "HasFlag")]
    public static bool HasFlag(string flag)
    {
        if (GlobalHook.currentConverser == null)
            return false;

        NPC npc = GlobalHook.currentConverser as NPC;

        if (npc != null)
            return npc.customData._data.ContainsKey("NPCJS_FLAG_" + flag);

        Creature creature = GlobalHook.currentConverser as Creature;

        if (creature != null)
            return creature.customData._data.ContainsKey("NPCJS_FLAG_" + flag);

        return false;
    }


    /// <summary>
    /// An NPC sets the flag through its own SetFlag; a creature sets it through its script cast to
    /// BaseCreature, rather than by writing customData directly.
    /// </summary>
    [JSFunction(Name = "SetFlag")]
    public static void SetFlag(string flag)
    {
        if (GlobalHook.currentConverser == null)
            return;

        NPC npc = GlobalHook.currentConverser as NPC;

        if (npc != null)
        {
            npc.SetFlag("NPCJS_FLAG_" + flag, true);
            return;
        }

        Creature creature = GlobalHook.currentConverser as Creature;

        if (creature != null)
            ((BaseCreature)creature.script).SetFlag("NPCJS_FLAG_" + flag, true);

    }


    /// <summary>
    /// Mirrors SetFlag, passing false for the same prefixed key.
    /// </summary>
    [JSFunction(Name = "UnsetFlag")]
    public static void UnsetFlag(string flag)
    {
        if (GlobalHook.currentConverser == null)
            return;

        NPC npc = GlobalHook.currentConverser as NPC;

        if (npc != null)
        {
            npc.SetFlag("NPCJS_FLAG_" + flag, false);
            return;
        }

        Creature creature = GlobalHook.currentConverser as Creature;

        if (creature != null)
            ((BaseCreature)creature.script).SetFlag("NPCJS_FLAG_" + flag, false);
    }

    /// <summary>
    /// Needs both an NPC converser and a current player; the option string and that player are
    /// handed to the NPC.
    /// </summary>
    [JSFunction(Name = "ActivateSpecial")]
    public static void ActivateSpecial(string option)
    {
        if (GlobalHook.currentConverser == null)
            return;

        NPC npc = GlobalHook.currentConverser as NPC;

        if (npc == null)
            return;

        PlayerEntity player = GlobalHook.currentPlayer;

        if (player == null)
            return;

        Debug.Log("NPCJS::ActivateSpecial::" + option + "::PLayerName::" + player.name);
        npc.ActivateSpecial(option, player);
    }
    #endregion
}
